/*
 * Fetches metadata for one folder by path and builds an ObjItemBase with ObjType 0.
 * SendRequestToServer appends the URI-escaped folderPath to the session URL. EndRequestToServer
 * maps a non-zero RETURN_STATUS to a localized message, or on zero reads the RETURN_FOLDER* fields
 * along with subfolder and subfile counts. The new result is passed to ActionCallback on every
 * path.
 */
using TALRORO.Common;
using TALRORO.Common.Util;
using TALRORO.WindowsPhoneDataEntities.MOD;
using System;

namespace TALRORO.APILibrary.API
{
    public class APIGetFolderDetail : APIBase<ObjItemBase>
    {
        /// <summary>
        /// This path is both sent to the server and copied into ObjPath, and its parent folder's
        /// path hash becomes ParentID.
        /// </summary>
        private string FolderPath; 
        public APIGetFolderDetail(string Path)
        {
            FolderPath = Path; 
        }

        public override void SendRequestToServer()
        {
            string surl = GetBaseUrlWithSessionID(APIURLsPool.API_GetFolderDetail);
            var sX = string.Format("folderPath={0}", Uri.EscapeDataString(FolderPath));
             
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
                    // Codes 1, 2, 4, 5 and 7 each map to their own message. Any other non-zero
                    // code leaves Description unset while Result is false.
                    if (resV != "0")
                    {
                        fres.Result = false;
                        if (resV == "1")
                        {
                            fres.Description = DictUtil.GetResource("API.NotLogOn");
                        }
                        else if (resV == "2")
                        {
                            fres.Description = DictUtil.GetResource("API.Folder_NotFind");
                        }
                        else if (resV == "4")
                        {
                            fres.Description = DictUtil.GetResource("API.Folder_Denied");
                        }
                        else if (resV == "5")
                        {
                            fres.Description = DictUtil.GetResource("API.Folder_LoadFailed");
                        }
                        else if (resV == "7")
                        {
                            fres.Description = DictUtil.GetResource("API.Folder_NullInfo");
                        }  
                    }
                    else
                    {
                        // Every field is read with the indexer and no try block, so each key must
                        // be present for the callback to run.
                        var obj = new ObjItemBase();

                        obj.ObjID = StringUtil.StrToLong(mapResults["RETURN_FOLDERID"], 0);
                        obj.CustomerID = StringUtil.StrToLong(mapResults["RETURN_CUSTOMERID"], 0);
                        obj.Uid = obj.CustomerID;
                        obj.ObjName = mapResults["RETURN_FOLDERNAME"];
                        obj.ObjCaption = mapResults["RETURN_FOLDERCAPTION"];
                        obj.ObjDescr = mapResults["RETURN_FOLDERDESCR"];
                        // The detail times are converted to local time, whereas the list request
                        // stores its parsed UTC times as they are.
                        obj.CreateTime = StringUtil.StrToDate(mapResults["RETURN_CREATETIME"]).ToLocalTime();
                        obj.ModifyTime = StringUtil.StrToDate(mapResults["RETURN_MODIFYTIME"]).ToLocalTime();
                        obj.ObjSize = StringUtil.StrToLong(mapResults["RETURN_FOLDERSIZE"], 0);
                        // ParentID is the hash of the parent folder path string, the same
                        // derivation the file-detail and folder-list requests use.
                        obj.ParentID = FileSystemUtil.GetParnetFolderPath(FolderPath).GetHashCode();
                        obj.ObjPath = FolderPath;
                        obj.ObjType = 0; 
                        obj.CreatorID = StringUtil.StrToLong(mapResults["RETURN_CREATORID"], 0);
                        obj.SubFilesCount = StringUtil.StrToInt(mapResults["RETURN_SUBFILESCOUNT"], 0);
                        obj.SubFolderCount = StringUtil.StrToInt(mapResults["RETURN_SUBFOLDERSCOUNT"], 0);
                       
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
                // On transport failure, the transport's own description is carried over to the
                // result.
                fres.Description = fRet.Description;
                fres.Result = false;
            }
            ActionCallback?.Invoke(fres);
        }


    }


}
