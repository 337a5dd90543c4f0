/*
 * Lists the drop-box folders under a parent path and tags each one with a caller-supplied customer
 * ID. SendRequestToServer appends the URI-escaped parentPath to the session URL.
 * EndRequestToServer maps the transport result and RETURN_STATUS into a fresh list-typed
 * FuncResult, and on status zero GetValueFromServer reads the indexed RETURN_DROPBOX* fields into
 * DropBoxPathInfo entries. The callback receives that new result; fRet only gets the status copied
 * onto it.
 */
using TALRORO.Common;
using System;
using System.Collections.Generic;
using TALRORO.WindowsPhoneDataEntities.MOD;
using TALRORO.Common.Util;

namespace TALRORO.APILibrary.API
{
    public  class APIGetDropBoxPathList: APIBase<List<DropBoxPathInfo>>
    {
        /// <summary>
        /// Sent to the server as parentPath; it is not stored on the returned entries.
        /// </summary>
        private string folderPath;
        /// <summary>
        /// Not sent to the server; it is only stamped onto each parsed entry as CusID.
        /// </summary>
        private long _customerID;

        public APIGetDropBoxPathList(string parentPath, long custID)
        {
            folderPath = parentPath;
            _customerID = custID;
        }

        public override void SendRequestToServer()
        {
            string surl = GetBaseUrlWithSessionID(APIURLsPool.API_GetDropBoxPathList);
            var sX = string.Format("parentPath={0}", Uri.EscapeDataString(folderPath));

            BeginSendRequest(surl + "&" + sX, "");
        }
        protected override void EndRequestToServer(FuncResult<bool> fRet)
        {
            var fres = new FuncResult<List<DropBoxPathInfo>>();
            if (fRet.Result)
            {
                string resV = "";
                if (this.mapResults.TryGetValue("RETURN_STATUS", out resV))
                {
                    fres.status = int.Parse(resV);
                    fRet.status = int.Parse(resV);
                    // Status 1 gets the not-logged-on text. Any other non-zero code leaves
                    // Description unset while Result is false.
                    if (resV != "0")
                    {
                        fres.Result = false;
                        if (resV == "1")
                        {
                            fres.Description = DictUtil.GetResource("API.NotLogOn");
                        }             
                    }
                    else
                    {
                        GetValueFromServer(fres);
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
                // list result.
                fres.Description = fRet.Description;
                fres.Result = false;
            }
            // ActionCallback is invoked on every path, success or failure.
            if (ActionCallback != null)
                ActionCallback(fres);
        }
        protected override void GetValueFromServer(FuncResult<List<DropBoxPathInfo>> fres)
        {
            base.GetValueFromServer(fres);

            int iNumOfResult = 0;

            // If the count key is absent the count stays 0, and the loop below still checks the
            // unsuffixed first entry.
            string sKey = "RETURN_DROPBOXPATH_NUM";
            if (this.mapResults.ContainsKey(sKey))
                iNumOfResult = StringUtil.StrToInt(this.mapResults[sKey]); ;
            string sIndex = "";
            List<DropBoxPathInfo> lst = new List<DropBoxPathInfo>();
            // The first entry has no key suffix and later ones use _1 to _N, so the loop is
            // inclusive and runs N+1 times. For example, RETURN_DROPBOXPATH_NUM = 2 reads
            // RETURN_DROPBOXPATH, RETURN_DROPBOXPATH_1 and RETURN_DROPBOXPATH_2. An index with no
            // path key is skipped.
            for (int i = 0; i <= iNumOfResult; i++)
            {
                if (i == 0)
                {
                    sIndex = "";
                }
                else
                {
                    sIndex = "_" + i.ToString();
                }
                string strOutVar;
                if (this.mapResults.TryGetValue("RETURN_DROPBOXPATH" + sIndex, out strOutVar)) //dropbox路径
                {
                    var dinfo = new DropBoxPathInfo();

                    try
                    {
                        // A trailing backslash is trimmed unless the whole value is one backslash
                        // or two backslashes. For example, Docs\Photos\ becomes Docs\Photos, while
                        // a lone \ is kept as it is.
                        if (strOutVar != "\\" && strOutVar != @"\\" && strOutVar.EndsWith(@"\"))
                        {
                            dinfo.DropBoxPath = strOutVar.Remove(strOutVar.Length - 1);
                        }
                        else
                        {
                            dinfo.DropBoxPath = strOutVar;
                        }
                        dinfo.DropBoxID = this.mapResults["RETURN_DROPBOXID" + sIndex];

                        dinfo.DropBoxName = this.mapResults["RETURN_DROPBOXNAME" + sIndex];
                        dinfo.DropBoxCaption = this.mapResults["RETURN_DROPBOXCAPTION" + sIndex];
                        dinfo.DropBoxDescription = this.mapResults["RETURN_DROPBOXDESCRIPTION" + sIndex];
                        dinfo.DropBoxCreateTime = StringUtil.UTCStringFullToDate(this.mapResults["RETURN_DROPBOXCREATETIME" + sIndex]);
                        dinfo.DropBoxModifyTime = StringUtil.UTCStringFullToDate(this.mapResults["RETURN_DROPBOXMODIFYTIME" + sIndex]);
                        dinfo.DropBoxSubFoldersCount = StringUtil.StrToInt(this.mapResults["RETURN_DROPBOXSUBFOLDERSCOUNT" + sIndex]);
                        dinfo.DrobBoxSubFilesCount = StringUtil.StrToInt(this.mapResults["RETURN_DROPBOXSUBFILESCOUNT" + sIndex]);
                        // The password is never taken from the response; it is always set to
                        // empty.
                        dinfo.DrobBoxPassword = "";
                        dinfo.DrobBoxIsNotify = StringUtil.StrToBool(this.mapResults["RETURN_DROPBOXISNOTIFY" + sIndex]);
                        dinfo.DropBoxIsEmail = StringUtil.StrToBool(this.mapResults["RETURN_DROPBOXISNOTIFYEMAIL" + sIndex]);
                        dinfo.DropBoxFolderSize = StringUtil.StrToLong(this.mapResults["RETURN_DROPBOXFOLDERSIZE" + sIndex]);
                        dinfo.DropBoxURL = this.mapResults["RETURN_DROPBOPURL" + sIndex];
                        dinfo.CusID = _customerID;
                        
                    }
                    catch(Exception ex)
                    {
                        LogUtil.LogError(ex);
                    }
                    finally
                    {
                        lst.Add(dinfo);
                    }
                }

            }
            // When no path keys match, ObjValue is an empty list, not null.
            fres.ObjValue = lst;
        }
    }
}
