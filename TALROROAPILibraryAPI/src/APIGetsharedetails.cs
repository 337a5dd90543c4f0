/*
 * Fetches the settings of a single share by its numeric ID and returns them as a Sharedetails
 * object. The ID is appended as ShareID. On status "0", EndRequestToServer reads the flat RETURN_*
 * keys itself and hands a new FuncResult to ActionCallback when one is set.
 */
using TALRORO.Common.Util;
using TALRORO.WindowsPhoneDataEntities.MOD;

namespace TALRORO.APILibrary.API
{
    /// <summary>
    /// 檔案作業 - 取得單次分享檔案詳情
    /// </summary>
    internal class APIGetsharedetails : APIBase<Sharedetails>
    {
        private long mshareID;
        public APIGetsharedetails(long shareID)
        {
            mshareID = shareID;
        }

        #region 实现基类方法

        /// <summary>
        /// 发送请求 
        /// </summary>
        public override void SendRequestToServer()
        {
            // The ID is a long converted with ToString, so it goes into the URL without escaping.
            string url = GetUrlWithSessionID(APIURLsPool.API_Getsharedetails, false);
            string temp = mshareID.ToString();
            url = url + "&ShareID=" + temp;
            BeginSendRequest(url, "");
        }

        /// <summary>
        /// 请求返回
        /// </summary>
        /// <param name="fRet"></param>
        protected override void EndRequestToServer(FuncResult<bool> fRet)
        {
            FuncResult<Sharedetails> fres = new FuncResult<Sharedetails>();
            if (fRet.Result)
            {
                string strStatus = "";
                if (mapResults.TryGetValue("RETURN_STATUS", out strStatus))
                {
                    fres.status = int.Parse(strStatus);
                    fRet.status = int.Parse(strStatus);
                    if (strStatus != "0")
                    {
                        fRet.Result = false;
                        fRet.Description = DictUtil.GetResource("API.NotLogOn");
                    }
                    else
                    {
                        // Most fields, including IDs such as CatID and FolderID, are kept as raw
                        // strings from the reply. Only the price and permission ID are parsed to
                        // long, with 0 as the fallback argument, and the notification flag to
                        // bool, with false as the fallback.
                        Sharedetails sd = new Sharedetails();
                        sd.ShareName = mapResults["RETURN_SHARENAME"];
                        sd.ShareDescr = mapResults["RETURN_SHAREDESCR"];
                        sd.SharePassword = mapResults["RETURN_SHAREPASSWORD"];
                        sd.Searchable = mapResults["RETURN_SEARCHABLE"];
                        sd.Users = mapResults["RETURN_USERS"];
                        sd.CatID = mapResults["RETURN_CATID"];
                        sd.SubCatID = mapResults["RETURN_SUBCATID"];
                        sd.PricePerFile = StringUtil.StrToLong(mapResults["RETURN_PRICEPERFILE"], 0);
                        sd.FolderID = mapResults["RETURN_FOLDERID"];
                        sd.PermissionID = StringUtil.StrToLong(mapResults["RETURN_PERMISSIONID"], 0);
                        sd.isShareToAllMembers = mapResults["RETURN_ISSHARETOALLMEMBER"];
                        sd.FolderPath = mapResults["RETURN_FOLDERPATH"];
                        sd.SendChgNotification = StringUtil.StrToBool(mapResults["RETURN_SHARECHGNOTIFICATION"], false);
                        sd.Enablecomment = mapResults["RETURN_ENANBLECOMMENTS"];
                        fres.Result = true;
                        fres.ObjValue = sd;
                    }
                }
                else
                {
                    fres.Result = false;
                    fres.Description = DictUtil.GetResource("API.Error");
                }
            }
            else
            {
                // A transport failure keeps fRet's message but not its status.
                fres.Result = false;
                fres.Description = fRet.Description;
            }
            if (ActionCallback != null)
            {
                ActionCallback.Invoke(fres);
            }
        }


        #endregion
    }
}
