/*
 * Fetches the session's share list, including published files, and turns the indexed RETURN_*
 * reply into ShareListDetail objects. Unlike most requests here, the whole parse happens inside
 * EndRequestToServer, with no GetValueFromServer override. The result reaches ActionCallback as a
 * new FuncResult when a callback is set.
 */
using TALRORO.Common.Util;
using TALRORO.WindowsPhoneDataEntities.MOD;
using System;
using System.Collections.Generic;

namespace TALRORO.APILibrary.API
{
    /// <summary>
    /// 檔案作業-分享清單
    /// </summary>
    internal class APIGetShareListDetail : APIBase<List<ShareListDetail>>
    {
        private string mParentpath;
        public APIGetShareListDetail(string parentpath)
        {
            mParentpath = parentpath;
        }

        #region 实现基类方法

        /// <summary>
        /// 发送请求 
        /// </summary>
        public override void SendRequestToServer()
        {
            string url = GetUrlWithSessionID(APIURLsPool.API_GetShareListDetail, false);
            // Publish entries are asked for by adding IncludePublishFile=true to the session URL.
            url += "&IncludePublishFile=true";
            BeginSendRequest(url, "");
        }

        /// <summary>
        /// 请求返回
        /// </summary>
        /// <param name="fRet"></param>
        protected override void EndRequestToServer(FuncResult<bool> fRet)
        {
            FuncResult<List<ShareListDetail>> fres = new FuncResult<List<ShareListDetail>>();
            List<ShareListDetail> listShareDetail = null;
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
                        // A reply of three or fewer entries is read as having no shares. Result is
                        // true and ObjValue is null rather than an empty list, so callers must
                        // check for null.
                        if (mapResults.Count <= 3) {
                            fres.Result = true;
                            fres.ObjValue = null;
                        }
                        else { 
                        int iNum = 0;
                        // RETURN_SHAREID_NUM is the highest suffix, and the loop reads 0 through
                        // iNum inclusive. When the key is missing, iNum stays 0 and only the
                        // unsuffixed share is read.
                        string strKey = "RETURN_SHAREID_NUM";
                        if (mapResults.ContainsKey(strKey))
                        {
                            iNum = StringUtil.StrToInt(mapResults[strKey], 0);
                        }
                        string strTail = "";//首尾相接的字串，根據數量判斷該為空還是_xx
                        string strPtext = "RETURN_";
                             listShareDetail = new List<ShareListDetail>();
                        for (int i = 0; i <= iNum; i++)
                        {
                            if (i == 0)
                            {
                                strTail = "";
                            }
                            else
                            {
                                strTail = "_" + i.ToString();
                            }
                            // Every field is read with the indexer and there is no try block here.
                            // Any exception raised while reading a field therefore leaves the
                            // method before ActionCallback runs, and no partial list is returned.
                            ShareListDetail sld = new ShareListDetail();
                            sld.ShareID = StringUtil.StrToLong(mapResults[strPtext + "SHAREID" + strTail], 0);
                            sld.ShareName = mapResults[strPtext + "SHARENAME" + strTail];
                            sld.ShareDescr = mapResults[strPtext + "SHAREDESCR" + strTail];
                            sld.SharePassword = mapResults[strPtext + "SHAREPASSWORD" + strTail];
                            sld.Visitnum = StringUtil.StrToInt(mapResults[strPtext + "VISITNUM" + strTail], 0);
                            // Dates here use StrToDate, not the UTC parser used by the search and
                            // lock requests.
                            sld.createTime = StringUtil.StrToDate(mapResults[strPtext + "CREATETIME" + strTail]);
                            sld.modifyTime = StringUtil.StrToDate(mapResults[strPtext + "MODIFYTIME" + strTail]);
                            sld.toUsers = mapResults[strPtext + "USERS" + strTail];
                            sld.catID = StringUtil.StrToInt(mapResults[strPtext + "CATID" + strTail], 0);
                            sld.subCatID = StringUtil.StrToInt(mapResults[strPtext + "SUBCATID" + strTail], 0);
                            sld.priceperfile = StringUtil.StrToDouble(mapResults[strPtext + "PRICEPERFILE" + strTail], 0);
                            sld.searchAble = mapResults[strPtext + "SEARCHABLE" + strTail];
                            sld.ObjID = StringUtil.StrToLong(mapResults[strPtext + "OBJID" + strTail], 0);
                            sld.ObjType = StringUtil.StrToInt(mapResults[strPtext + "OBJTYPEID" + strTail], 0);
                            sld.permissionID = StringUtil.StrToInt(mapResults[strPtext + "PERMISSIONID" + strTail], 0);
                            sld.accessTimes = StringUtil.StrToLong(mapResults[strPtext + "ACCESSTIMES" + strTail], 0);
                            sld.ObjPath = mapResults[strPtext + "OBJPATH" + strTail];
                                // One trailing backslash is removed from any path: \Docs\ becomes
                                // \Docs, and a lone \ becomes an empty string.
                                if (sld.ObjPath.EndsWith("\\"))
                                {
                                    sld.ObjPath = sld.ObjPath.Substring(0, sld.ObjPath.Length - 1);
                                }
                            sld.ShareStatus = mapResults[strPtext + "SHARESTATUS" + strTail];
                            sld.ShareChgNotification = StringUtil.StrToLong(mapResults[strPtext + "SHARECHGNOTIFICATION" + strTail], 0);
                            sld.Filters = mapResults[strPtext + "FILTERS" + strTail];
                            sld.ReShare = StringUtil.StrToLong(mapResults[strPtext + "RESHARE" + strTail], 0);
                            sld.CreatorID = StringUtil.StrToLong(mapResults[strPtext + "CREATORID" + strTail], 0);
                            sld.CustomerID = StringUtil.StrToLong(mapResults[strPtext + "CUSTOMERID" + strTail], 0);
                            sld.DisableComment = mapResults[strPtext + "DISABLECOMMENT" + strTail];
                            sld.ExpirationDate = mapResults[strPtext + "EXPIRATIONDATE" + strTail];
                                listShareDetail.Add(sld);
                        }
                        // Result and the list are set only after every index has been parsed.
                        fres.Result = true;
                        fres.ObjValue = listShareDetail;
                    }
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
                // A transport failure passes fRet's message through without its status.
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
