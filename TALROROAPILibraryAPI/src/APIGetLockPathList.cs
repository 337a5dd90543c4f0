/*
 * Asks the server for the locked items under a folder path, optionally recursive, and returns them
 * as a list of LockItemInfo. SendRequestToServer appends the escaped path and the flag to the
 * session URL. EndRequestToServer maps RETURN_STATUS to a result and, only on "0", lets
 * GetValueFromServer read the indexed RETURN_OBJ* keys. In every branch the callback receives a
 * new FuncResult, never the incoming fRet.
 */
using TALRORO.Common;
using TALRORO.Common.Util;
using TALRORO.WindowsPhoneDataEntities.MOD;
using System;
using System.Collections.Generic;
using static TALRORO.Common.Util.LogUtil;

namespace TALRORO.APILibrary.API
{
    public class APIGetLockPathList : APIBase<List<LockItemInfo>>
    {
        private string folderPath;
        private bool isRecursive;
        /// <summary>
        /// isrecursive defaults to true, so a one-argument call sends isRecursive=True.
        /// </summary>
        public APIGetLockPathList(string parentPath, bool isrecursive = true)
        {
            folderPath = parentPath;
            isRecursive = isrecursive;
        }
        public override void SendRequestToServer()
        {
            string method = GetBaseUrlWithSessionID(APIURLsPool.API_GetLockPathList, false);
            // The path is percent-escaped with Uri.EscapeDataString, and C# formats the bool as
            // True or False. The query therefore reads, for example,
            // parentPath=%5CDocs&isRecursive=True.
            string appendPath = $"parentPath={Uri.EscapeDataString(folderPath)}&isRecursive={isRecursive}";
            BeginSendRequest($"{method}&{appendPath}", "");
        }

        /// <summary>
        /// 请求返回
        /// </summary>
        /// <param name="fRet"></param>
        protected override void EndRequestToServer(FuncResult<bool> fRet)
        {
            FuncResult<List<LockItemInfo>> fresult = new FuncResult<List<LockItemInfo>>();
            if (fRet.Result)
            {
                string str = "";
                if (mapResults.TryGetValue("RETURN_STATUS", out str))
                {
                    fresult.status = int.Parse(str);
                    fRet.status = int.Parse(str);
                    // Only known codes get a message: 1 gets the not-logged-on text, 2 gets
                    // "Failed" and 30 gets "No file was Locked". Any other non-zero code leaves
                    // Description unset while Result is false.
                    if (str != "0")
                    {
                        fresult.Result = false;
                        if (str == "1")
                        {
                            fresult.Description = DictUtil.GetResource("API.NotLogOn");
                        }
                        else if (str == "2")
                        {
                            fresult.Description = "Failed";
                        }
                        else if (str == "30")
                        {
                            fresult.Description = "No file was Locked";
                        }
                    }
                    else
                    {
                        GetValueFromServer(fresult);
                    }
                }
                else
                {
                    fresult.Result = false;
                    fresult.Description = DictUtil.GetResource("API.Error");
                }
            }
            else
            {
                // A transport failure keeps fRet's message but not its status.
                fresult.Description = fRet.Description;
                fresult.Result = false;
            }
            if (ActionCallback != null)
            {
                ActionCallback.Invoke(fresult);
            }
        }

        protected override void GetValueFromServer(FuncResult<List<LockItemInfo>> fres)
        {
            base.GetValueFromServer(fres);
            int totalCount = 0;
            string strKey = "RETURN_OBJNAME_NUM";
            // Without RETURN_OBJNAME_NUM, totalCount stays 0 and only the unsuffixed item is
            // checked. The value acts as the highest suffix, since the loop runs 0 through
            // totalCount inclusive.
            if (mapResults.ContainsKey(strKey))
            {
                totalCount = StringUtil.StrToInt(mapResults[strKey], 0);
            }
            string strIndex = "";
            List<LockItemInfo> listItem = new();
            for (int i = 0; i <= totalCount; i++)
            {
                if (i == 0)
                {
                    strIndex = "";
                }
                else
                {
                    strIndex = "_" + i.ToString();
                }
                string strtmp;
                // An index becomes an item only when its RETURN_OBJPATH key exists; other indices
                // are skipped silently.
                if (mapResults.TryGetValue("RETURN_OBJPATH" + strIndex, out strtmp))
                {
                    LockItemInfo locktmp = new();
                    try
                    {
                        locktmp.ObjName = mapResults["RETURN_OBJNAME" + strIndex];
                        locktmp.ObjPath = mapResults["RETURN_OBJPATH" + strIndex];
                        // The server path may or may not already end with the item's name. The
                        // name is appended when it is missing (case ignored), with a backslash
                        // added only if needed. Example: path \Docs or \Docs\ with name a.txt both
                        // give \Docs\a.txt, while \Docs\a.txt is left as is.
                        if (!locktmp.ObjPath.EndsWith(locktmp.ObjName, StringComparison.OrdinalIgnoreCase))
                        {
                            locktmp.ObjPath += (locktmp.ObjPath.EndsWith("\\", StringComparison.OrdinalIgnoreCase) ? "" : "\\") + locktmp.ObjName;
                        }
                        locktmp.ObjOwner = mapResults["RETURN_OBJOWNER" + strIndex];
                        locktmp.ObjLockTime = StringUtil.UTCStringFullToDate(mapResults["RETURN_OBJLOCKTIME" + strIndex]);
                        locktmp.ObjExpirationTime = StringUtil.UTCStringFullToDate(mapResults["RETURN_OBJEXPIREATIONTIME" + strIndex]);
                        locktmp.ObjType = mapResults["RETURN_OBJTYPE" + strIndex];
                        locktmp.ObjLockedBy = mapResults["RETURN_OBJLOCKEDBY" + strIndex];
                        locktmp.ObjOwnerName = mapResults["RETURN_OBJOWNERNAME" + strIndex];
                        locktmp.ObjLockType = mapResults["RETURN_OBJLOCKTYPE" + strIndex];
                        locktmp.ObjLockScope = mapResults["RETURN_OBJLOCKSCROPE" + strIndex];
                    }
                    catch (Exception ep)
                    {
                        LogError(ep);
                    }
                    finally
                    {
                        listItem.Add(locktmp);
                    }
                }

            }
            fres.ObjValue = listItem;
        }
    }
}
