/*
 * Fetches metadata for one file by path and builds an ObjItemBase from it. SendRequestToServer
 * appends the URI-escaped filePath to the session URL. EndRequestToServer turns a non-zero
 * RETURN_STATUS into a localized message, or on zero fills the object and hands it to
 * ActionCallback. The requested path, not a server field, becomes ObjPath.
 */
using TALRORO.Common;
using TALRORO.Common.Util;
using TALRORO.WindowsPhoneDataEntities.MOD;
using System;

namespace TALRORO.APILibrary.API
{
    public class APIGetFileDetail : APIBase<ObjItemBase>
    {
        private string FilePath; 
        public APIGetFileDetail(string Path)
        {
            FilePath = Path; 
        }

        public override void SendRequestToServer()
        {
            string surl = GetBaseUrlWithSessionID(APIURLsPool.API_GetFileDetail);
            var sX = string.Format("filePath={0}", Uri.EscapeDataString(FilePath));
             
            BeginSendRequest(surl + "&" + sX, "");
        }

        protected override void EndRequestToServer(FuncResult<bool> fRet)
        {
            var fres = new FuncResult<ObjItemBase>();
            if (fRet.Result)
            {
                string resV = "";
                if (this.mapResults.TryGetValue("RETURN_STATUS", out resV))
                {
                    fres.status = int.Parse(resV);
                    fRet.status = int.Parse(resV);
                    // Codes 1, 2, 4 and 5 each map to their own message. Any other non-zero code
                    // leaves Description unset while Result is false.
                    if (resV != "0")
                    {
                        fres.Result = false;
                        if (resV == "1")
                        {
                            fres.Description = DictUtil.GetResource("API.NotLogOn");
                        }
                        else if (resV == "2")
                        {
                            fres.Description = DictUtil.GetResource("API.File_NotFind");
                        }
                        else if (resV == "4")
                        {
                            fres.Description = DictUtil.GetResource("API.File_Denied");
                        }
                        else if (resV == "5")
                        {
                            fres.Description = DictUtil.GetResource("API.File_LoadFailed");
                        }  
                    }
                    else
                    {
                        // Every field here is read with the indexer and no try block, so each key
                        // must be present for the callback below to be reached.
                        var obj = new ObjItemBase();

                        obj.ObjID = StringUtil.StrToLong(mapResults["RETURN_FILEID"], 0);
                        obj.CustomerID = StringUtil.StrToLong(mapResults["RETURN_CUSTOMERID"], 0);
                        // Uid is copied from the customer ID in the response rather than from the
                        // signed-in customer.
                        obj.Uid = obj.CustomerID;
                        obj.ObjName = mapResults["RETURN_FILENAME"];
                        obj.ObjCaption = mapResults["RETURN_FILECAPTION"];
                        obj.ObjDescr = mapResults["RETURN_FILEDESCR"];
                        // Create and modify times are parsed and then converted to local time.
                        obj.CreateTime = StringUtil.StrToDate(mapResults["RETURN_CREATETIME"]).ToLocalTime();
                        obj.ModifyTime = StringUtil.StrToDate(mapResults["RETURN_MODIFYTIME"]).ToLocalTime();
                        obj.ObjSize = StringUtil.StrToLong(mapResults["RETURN_FILESIZE"], 0);
                        obj.ObjPath = FilePath;
                        // ParentID is the string hash of the parent folder path, derived the same
                        // way as in the folder-detail and folder-list requests.
                        obj.ParentID = FileSystemUtil.GetParnetFolderPath(FilePath).GetHashCode();
                        // ObjType is fixed at 1 for this request, where the folder-detail request
                        // sets 0.
                        obj.ObjType = 1;
                        obj.PhotoWidth = StringUtil.StrToLong(mapResults["RETURN_PHOTOWIDTH"], 0);
                        obj.PhotoHeight = StringUtil.StrToLong(mapResults["RETURN_PHOTOHEIGHT"], 0);
                        obj.CreatorID = StringUtil.StrToLong(mapResults["RETURN_CREATORID"], 0);
                        obj.Md5Code = mapResults["RETURN_MD5CODE"];
                        obj.Permission = StringUtil.StrToDouble(mapResults["RETURN_PERMISSION"], 0);
                        fres.Result = true;
                        fres.ObjValue = obj;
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
                fres.Description = fRet.Description;
                fres.Result = false;
            }
            // The callback runs on every path that reaches here, including a transport failure,
            // whose description is copied over unchanged.
            ActionCallback?.Invoke(fres);
        }


    }


}
