/*
 * Fetches either the cameras and folders under a parent path or the published clips, and turns the
 * numbered reply keys into ObjItem entries for display. The constructor used decides the query:
 * one takes a parent path, page and published flag, the other only switches to clip mode.
 * EndRequestToServer treats an empty status as an empty list and maps error codes to messages. On
 * status 0 it skips blank and parent entries, derives each owner name from the path and sets
 * display flags, then hands the list to ActionCallback.
 */
using System;
using System.Collections.Generic;

using TALRORO.WindowsPhoneDataEntities.MOD;
using TALRORO.Common.Util;

namespace TALRORO.APILibrary.API
{
    public class APIGetCameraShare2Me : APIBase<List<ObjItem>>
    {
        //ParentPath 注意是为了获取自己的Camera List
        private string mParentpath;
        private int pagecount; //0表示1-500 1表示501-1000
        /// <summary>
        /// When true, the request asks for published cameras page by page, and each returned item
        /// gets PublishCameraVisibility set.
        /// </summary>
        private bool getPublishedCameras;
        /// <summary>
        /// Set only by the one-argument constructor; when true, the parent path, page and published
        /// flag are not sent.
        /// </summary>
        bool publishclip;
        public APIGetCameraShare2Me(string parentpath,int page, bool getPublishedCameras = false)
        {
            mParentpath = parentpath;
            pagecount = page;
            this.getPublishedCameras = getPublishedCameras;
        }

        public APIGetCameraShare2Me(bool publishedclip)
        {
            // This constructor leaves mParentpath null and pagecount 0, so only the clip query is
            // built.
            publishclip = publishedclip;
        }

        public override void SendRequestToServer()
        {
            string Url = GetBaseUrlWithSessionID("/api/camera/getcameras.aspx");

            string Urlparam;
            if (publishclip)
            {
                Urlparam = "share=true&publish=clips";
            }
            else
            {
                // Recursive=1 and fetchMethod=0 go with every non-clip request; the parent path is
                // escaped because it holds backslashes.
                Urlparam = string.Format("parentpath={0}&Recursive=1&fetchMethod=0", System.Uri.EscapeDataString(mParentpath));
                if (getPublishedCameras)
                {
                    // Pages hold 500 entries and page is the zero-based pagecount, so page=1 asks
                    // for entries 501 to 1000.
                    Urlparam += string.Format("&publish=true&page={0}&pagesize=500", System.Uri.EscapeDataString(pagecount.ToString()));
                }
            }

            BeginSendRequest(Url + "&" + Urlparam);
        }

        protected override void EndRequestToServer(FuncResult<bool> fRet)
        {
            FuncResult<List<ObjItem>> fres = new FuncResult<List<ObjItem>>();
            List<ObjItem> lstFile = null;

            if (fRet.Result)
            {
                string status = "";
                if (mapResults.TryGetValue("RETURN_STATUS", out status))
                {
                    //status为空表示要展示的文件/文件夹为空
                    if (string.IsNullOrEmpty(status))
                    {
                        // Unlike the error paths, this counts as success, and the list is empty
                        // rather than null.
                        fres.Result = true;
                        lstFile = new List<ObjItem>();
                        fres.ObjValue = lstFile;
                    }
                    else
                    {
                        fres.status = Int32.Parse(status);
                        fRet.status = Int32.Parse(status);
                        if (status != "0")
                        {
                            // Status 1 and 3 get messages; other non-zero codes return Result
                            // false with no description.
                            fres.Result = false;
                            if (status == "1")
                            {
                                fres.Description = DictUtil.GetResource("API.NotLogOn");
                            }
                            else if (status == "3")
                            {
                                fres.Description = DictUtil.GetResource("API.FolderList_NullParent");
                            }
                        }
                        else
                        {
                            // If RETURN_OBJNAME_NUM is absent, objNum stays 0 and only the
                            // unsuffixed record is tried; the loop covers indexes 0 through
                            // objNum.
                            int objNum = 0;
                            string objNumKey = "RETURN_OBJNAME_NUM";
                            if (mapResults.ContainsKey(objNumKey))
                            {
                                objNum = StringUtil.StrToInt(mapResults[objNumKey], 0);
                            }

                            string suffix = "";
                            string prefix = "RETURN_";
                            lstFile = new List<ObjItem>();

                            for (int i = 0; i <= objNum; i++)
                            {
                                if (i == 0)
                                {
                                    suffix = "";
                                }
                                else
                                {
                                    suffix = "_" + i.ToString();
                                }
                                string strPath;
                                // Records with no OBJPATH key or an empty path are skipped, so the
                                // list can hold fewer than objNum + 1 items.
                                if (mapResults.TryGetValue(prefix + "OBJPATH" + suffix, out strPath))
                                {
                                    if (strPath == "")
                                    {
                                        continue;
                                    }
                                    if ((strPath.CompareTo(mParentpath) == 0) || (strPath.CompareTo(mParentpath + "\\") == 0))
                                    {//扣掉父目录记录
                                        continue;
                                    }

                                    ObjItem itemObj = new ObjItem();
                                    itemObj.ObjID = StringUtil.StrToLong(mapResults[prefix + "OBJID" + suffix], 0);
                                    string strValue;
                                    // An item is added only when its OBJNAME key is present;
                                    // otherwise the record is dropped after its ObjID was parsed.
                                    if (mapResults.TryGetValue(prefix + "OBJNAME" + suffix, out strValue))
                                    {
                                        itemObj.ObjName = strValue;
                                        // A single trailing backslash is removed, so folder\cam\
                                        // becomes folder\cam.
                                        itemObj.ObjPath = (strPath.LastIndexOf("\\") == strPath.Length - 1) ? strPath.Remove(strPath.Length - 1) : strPath;
                                        string objPathOmittingBasepath = itemObj.ObjPath.Substring(2);
                                        int endIndexOfUserName = objPathOmittingBasepath.IndexOf('\\', 0, objPathOmittingBasepath.Length);
                                        string userName = objPathOmittingBasepath.Substring(0, endIndexOfUserName);
                                        itemObj.ObjUserName = "By " + userName;
                                        itemObj.ObjType = StringUtil.StrToInt(mapResults[prefix + "OBJTYPE" + suffix], 0);
                                        itemObj.ObjSize = StringUtil.StrToLong(mapResults[prefix + "OBJSIZE" + suffix], 0);
                                        itemObj.SubFilesCount = StringUtil.StrToInt(mapResults[prefix + "SUBFILESCOUNT" + suffix], 0);
                                        itemObj.SubFolderCount = StringUtil.StrToInt(mapResults[prefix + "SUBFOLDERSCOUNT" + suffix], 0);
                                        // Times are parsed and then converted to local time for
                                        // display.
                                        itemObj.ModifyTime = StringUtil.StrToDate(mapResults[prefix + "MODIFYTIME" + suffix]).ToLocalTime();
                                        itemObj.ShareID = StringUtil.StrToLong(mapResults[prefix + "SHAREID" + suffix], 0);
                                        itemObj.Permission = StringUtil.StrToInt(mapResults[prefix + "PERMISSIONID" + suffix], 0);
                                        // A missing hash becomes an empty string; other text
                                        // fields keep whatever the reply holds.
                                        itemObj.Md5Code = mapResults[prefix + "MD5CODE" + suffix] ?? "";

                                        itemObj.CreatorID = StringUtil.StrToLong(mapResults[prefix + "CREATEID" + suffix], 0);
                                        itemObj.CreateTime = StringUtil.StrToDate(mapResults[prefix + "CREATETIME" + suffix]).ToLocalTime();


                                        //新增考虑可能变更摄像头状态 api文档2.17
                                        itemObj.CamStatus = mapResults["RETURN_CAMSTATUS" + suffix];
                                        itemObj.CamLiveViewing = mapResults["RETURN_CAMLIVEVIEWING" + suffix];

                                        itemObj.CameraStatus = mapResults["RETURN_CAMREALSTATUS" + suffix];
                                        //Camera live support
                                        itemObj.IsLocalFilePlayBackSupported= mapResults["RETURN_ISLOCALFILEPLAYBACKSUPPORTED" + suffix];
                                        itemObj.FileFormat = mapResults["RETURN_FILEFORMAT" + suffix];
                                        itemObj.LiveViewURL = mapResults["RETURN_LIVEWIEWURL1" + suffix];
                                        itemObj.FileFormat = mapResults["RETURN_FILEFORMAT"+suffix];
                                        // The two status descriptions are read only when present;
                                        // otherwise they keep their default.
                                        if (mapResults.ContainsKey("RETURN_CAMREALSTATUSSHORTDESCR" + suffix))
                                        {
                                            itemObj.CameraStatusShortDesc = mapResults["RETURN_CAMREALSTATUSSHORTDESCR" + suffix];
                                        }
                                        if (mapResults.ContainsKey("RETURN_CAMREALSTATUSDESCR" + suffix))
                                        {
                                            itemObj.CameraStatusDesc = mapResults["RETURN_CAMREALSTATUSDESCR" + suffix];
                                        }

                                        // For published-camera requests the publish indicator is
                                        // made visible; otherwise it is left unchanged.
                                        if(this.getPublishedCameras)
                                            itemObj.PublishCameraVisibility = true;

                                        // Every item shows its last upload time and hides its
                                        // create time.
                                        itemObj.LastUploadTimeVisibility = true;
                                        itemObj.CreateTimeVisibility = false;

                                        lstFile.Add(itemObj);
                                    }
                                }
                            }
                            fres.Result = true;
                            fres.ObjValue = lstFile;
                        }
                    }
                }
                else
                {
                    fres.Result = false;
                    // A reply without RETURN_STATUS is reported as an unknown server error.
                    fres.Description = DictUtil.GetResource("API.ServerUnknowError");
                }
            }
            else
            {
                // On transport failure the description from fRet is kept.
                fres.Description = fRet.Description;
                fres.Result = false;
            }

            if (ActionCallback != null)
            {
                ActionCallback(fres);
            }
        }
    }
}
