/*
 * Runs a server-side file search from a SearchConditionInfo and returns one page of matches as
 * SearchResultInfo objects. The constructor turns the condition into query values, and
 * SendRequestToServer builds the URL and records the start time. EndRequestToServer logs slow
 * calls, maps RETURN_STATUS and, on "0", lets GetValueFromServer parse the indexed RETURN_* keys.
 * The start-time field is shared by send and end, so the timing is only correct when a send
 * precedes each end.
 */
using TALRORO.APILibrary.MOD;
using TALRORO.Common.Util;
using TALRORO.WindowsPhoneDataEntities.MOD;
using System;
using System.Collections.Generic;
using System.Linq;
using static TALRORO.Common.Util.LogUtil;

namespace TALRORO.APILibrary.API
{
    /// <summary>
    /// 檔案作業 - 取得搜尋結果清單
    /// </summary>
    public class APIGetSearchResultList : APIBase<List<SearchResultInfo>>
    {
        private SearchConditionInfo searchInfo = new SearchConditionInfo();

        private string startDate = "";
        private string endDate = "";

        private string strIncludePath = "";
        private string strIncludeName = "";
        private DateTime dtReqStart = DateTime.Now;
        /// <summary>
        /// Negative size limits are clamped to 0 on the passed-in condition before they reach the
        /// query. When IsFilterTime is false, afterDate and beforeDate are still sent, but empty.
        /// </summary>
        public APIGetSearchResultList(SearchConditionInfo info)
        {
            searchInfo = info;
            if (searchInfo.MinSize < 0)
            {
                searchInfo.MinSize = 0;
            }
            if (searchInfo.MaxSize < 0)
            {
                searchInfo.MaxSize = 0;
            }
            if (searchInfo.IsFilterTime)
            {
                startDate = StringUtil.DateToUTCStringFull(searchInfo.ModifyTimeStart);
                endDate = StringUtil.DateToUTCStringFull(searchInfo.ModifyTimeEnd);
            }
            else
            {
                startDate = "";
                endDate = "";
            }
            strIncludePath = searchInfo.SearchFolderPath;
            strIncludeName = searchInfo.SearchName;
        }

        #region 实现基类方法

        /// <summary>
        /// 发送请求 
        /// </summary>
        public override void SendRequestToServer()
        {
            string url = GetBaseUrlWithSessionID(APIURLsPool.API_SearchFileURL, false);
            // Folder path, name and full-text keywords are escaped, while page, sizes and the
            // already formatted UTC dates are inserted as they are.
            string path1 = $"parentPath={UriUtil.EscapeDataString(strIncludePath)}&objName={UriUtil.EscapeDataString(strIncludeName)}&fullTextKeywords={UriUtil.EscapeDataString(searchInfo.StrSearchContext)}" +
                $"&page={searchInfo.Page}&pageSize={searchInfo.PageSize}&afterDate={startDate}&beforeDate={endDate}&minSize={searchInfo.MinSize}&maxSize={searchInfo.MaxSize}";
            url += $"&{path1}";
            // Reset at send time so EndRequestToServer measures only this request.
            dtReqStart = DateTime.Now;
            BeginSendRequest(url, "");
        }

        /// <summary>
        /// 请求返回
        /// </summary>
        /// <param name="fRet"></param>
        protected override void EndRequestToServer(FuncResult<bool> fRet)
        {
            var sp = DateTime.Now.Subtract(dtReqStart);
            // Only calls longer than five seconds are perf-logged, with the elapsed milliseconds.
            if (sp.TotalSeconds > 5)
            {
                LogPerf($@"API-APIGetSearchResultList - path={searchInfo.SearchFolderPath}, searchName={strIncludeName}, cost={sp.TotalMilliseconds}ms");
            }
            FuncResult<List<SearchResultInfo>> fres = new FuncResult<List<SearchResultInfo>>();
            if (fRet.Result)
            {
                string strStatus = "";
                if (mapResults.TryGetValue("RETURN_STATUS", out strStatus))
                {
                    fres.status = int.Parse(strStatus);
                    fRet.status = int.Parse(strStatus);
                    // Status 1 gets the not-logged-on text and status 3 the file-not-found text.
                    // Any other non-zero status leaves Description unset.
                    if (strStatus != "0")
                    {
                        fres.Result = false;
                        if (strStatus == "1")
                        {
                            fres.Description = DictUtil.GetResource("API.NotLogOn");
                        }
                        else if (strStatus == "3")
                        {
                            fres.Description = DictUtil.GetResource("API.FileNotExist");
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
                    fres.Description = DictUtil.GetResource("API.ServerUnknowError");
                }
            }
            else
            {
                // A transport failure always reports the generic network message, dropping fRet's
                // own description and status.
                fres.Description = DictUtil.GetResource("API.Network.Error");
                fres.Result = false;
            }
            if (ActionCallback != null)
            {
                ActionCallback.Invoke(fres);
            }
        }

        /// <summary>
        /// 收到 Server 的回應時要處理的事情
        /// </summary>
        /// <param name="fres"></param>
        protected override void GetValueFromServer(FuncResult<List<SearchResultInfo>> fres)
        {
            DateTime dtss = DateTime.Now;
            base.GetValueFromServer(fres);

            int iNum = 0;
            string strKey = "RETURN_OBJNAME_NUM";
            // RETURN_OBJNAME_NUM serves as the highest index, with entries read 0 through iNum
            // inclusive; when it is absent, only the unsuffixed entry is checked.
            if (mapResults.ContainsKey(strKey))
            {
                iNum = StringUtil.StrToInt(mapResults[strKey], 0);
            }
            string strTail = "";//首尾相接的字串，根據數量判斷該為空還是_xx
            string strPtext = "RETURN_";
            List<SearchResultInfo> listFile = new List<SearchResultInfo>();
            string strTmp = "RETURN_TOTAL";
            // RETURN_TOTAL is read once, outside the per-item try, and copied into every result's
            // ITotal.
            int total = StringUtil.StrToInt(mapResults[strTmp], 0);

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
                string strPath;
                // Indices without RETURN_OBJPATH are skipped entirely.
                if (mapResults.TryGetValue(strPtext + "OBJPATH" + strTail, out strPath))
                {
                    SearchResultInfo srtmp = new SearchResultInfo();
                    try
                    {
                        srtmp.ObjID = StringUtil.StrToLong(mapResults[strPtext + "OBJID" + strTail], 0);
                        string strName;
                        if (!mapResults.TryGetValue(strPtext + "OBJNAME" + strTail, out strName))
                        {
                            // A continue inside the try still runs the finally block, so an item
                            // missing its name or type is added to the list anyway, holding only
                            // the fields set up to that point.
                            continue;
                        }
                        srtmp.ObjName = strName;
                        // One trailing backslash is trimmed, except for the root paths "\" and
                        // "\\". Example: \Docs\ becomes \Docs, while \ stays \.
                        if (strPath != "\\" && strPath != "\\\\" && strPath.EndsWith("\\"))
                        {
                            srtmp.ObjPath = strPath.Remove(strPath.Length - 1);
                        }
                        else
                        {
                            srtmp.ObjPath = strPath;
                        }
                        srtmp.ITotal = total;
                        srtmp.ObjSize = StringUtil.StrToLong(mapResults[strPtext + "OBJSIZE" + strTail], 0);
                        srtmp.SubFileCount = StringUtil.StrToInt(mapResults[strPtext + "SUBFILESCOUNT" + strTail], 0);
                        srtmp.SubFolderCount = StringUtil.StrToInt(mapResults[strPtext + "SUBFOLDERSCOUNT" + strTail], 0);
                        srtmp.ModifyTime = StringUtil.UTCStringFullToDate(mapResults[strPtext + "MODIFYTIME" + strTail]);
                        srtmp.ShareID = StringUtil.StrToLong(mapResults[strPtext + "SHAREID" + strTail], 0);
                        srtmp.FPermissionID = StringUtil.StrToDouble(mapResults[strPtext + "PERMISSIONID" + strTail], 0);
                        srtmp.CreateTime = StringUtil.UTCStringFullToDate(mapResults[strPtext + "CREATETIME" + strTail]);
                        string strType;
                        if (!mapResults.TryGetValue(strPtext + "OBJTYPE" + strTail, out strType))
                        {
                            continue;
                        }
                        // Any type other than "1", including an empty one, is treated as a folder.
                        srtmp.IsFolder = true;
                        if (strType == "1")
                        {
                            srtmp.IsFolder = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogUtil.Trace(ex);
                    }
                    finally
                    {
                        listFile.Add(srtmp);
                    }
                }

            }

            // The logged number is iNum from the server, not listFile.Count.
            LogInfo($"[API APIGetSearchResultList] - Get {iNum} file(s) from {searchInfo.SearchFolderPath}");
            var sp = DateTime.Now.Subtract(dtss);
            // Parsing is perf-logged only when it takes more than one second.
            if (sp.TotalSeconds > 1)
            {
                LogPerf($@"[API APIGetSearchResultList] - GetValueFromServer-Records: {iNum}; cost={sp.TotalMilliseconds}ms");
            }
            fres.ObjValue = listFile;
        }
        #endregion
    }
}
