/*
 * Requests the member list of a sharing group and turns the server's flat key/value reply into a
 * list of GroupMemberInfo objects. SendRequestToServer builds the URL and starts the request.
 * EndRequestToServer checks RETURN_STATUS, calls GetValueFromServer only on status "0", and passes
 * its own new FuncResult to ActionCallback when one is set. Each member's fields arrive as RETURN_
 * keys with an index suffix: no suffix for the first member, then _1, _2 and so on.
 */
using TALRORO.APILibrary.MOD;
using TALRORO.Common.Util;
using TALRORO.WindowsPhoneDataEntities.MOD;
using System;
using System.Collections.Generic;

namespace TALRORO.APILibrary.API
{
    #region API
    /// <summary>
    /// 群組作業 - 取得分享群組成員清單
    /// </summary>
    public class APIGetGroupMembers : APIBase<List<GroupMemberInfo>>
    {
        /// <summary>
        /// Session ID supplied by the caller; SendRequestToServer appends it unescaped as the sesID
        /// query parameter.
        /// </summary>
        private string _sessionID = "";
        public APIGetGroupMembers(string sessionID)
        {
            _sessionID = sessionID;
        }

        #region 实现基类方法
        /// <summary>
        /// 发送请求 
        /// </summary>
        public override void SendRequestToServer()
        {
            string url = GetBaseUrlWithoutSessionID(APIURLsPool.API_GetGroupMemberListURL, false);
            url += "&sesID=" + _sessionID;
            BeginSendRequest(url, "");
        }

        /// <summary>
        /// 请求返回
        /// </summary>
        /// <param name="fRet"></param>
        protected override void EndRequestToServer(FuncResult<bool> fRet)
        {
            FuncResult<List<GroupMemberInfo>> fres = new FuncResult<List<GroupMemberInfo>>();
            if (fRet.Result)
            {
                string strStatus = "";
                if (mapResults.TryGetValue("RETURN_STATUS", out strStatus))
                {
                    fRet.status = int.Parse(strStatus);
                    // Every non-zero code is reported with the not-logged-on text, whatever its
                    // value, while the parsed number stays in fRet.status.
                    if (strStatus != "0")
                    {
                        fRet.Result = false;
                        fRet.Description = DictUtil.GetResource("API.NotLogOn");
                    }
                    else
                    {
                        GetValueFromServer(fres);
                    }
                }
                else
                {
                    fRet.Result = false;
                    fRet.Description = DictUtil.GetResource("API.Error");
                }
            }
            // A transport failure, a missing status and a non-zero status all end here, and status
            // and message are copied from fRet so the caller sees them on fres. On status 0, fres
            // keeps whatever GetValueFromServer and its base set.
            if (!fRet.Result)
            {
                fres.Result = false;
                fres.status = fRet.status;
                fres.Description = fRet.Description;
            }
            if (ActionCallback != null)
            {
                ActionCallback.Invoke(fres);
            }
        }
        #endregion

        /// <summary>
        /// 收到 Server 的回應時要處理的事情
        /// </summary>
        /// <param name="fres"></param>
        protected override void GetValueFromServer(FuncResult<List<GroupMemberInfo>> fres)
        {
            base.GetValueFromServer(fres);

            int iNum = 0;
            string strKey = "RETURN_OBJNAME_NUM";
            string strTail = "";//首尾相接的字串，根據數量判斷該為空還是_xx
            string strPtext = "RETURN_";
            // RETURN_OBJNAME_NUM, when present, acts as the highest index suffix rather than a
            // count, because the loop below reads indices 0 through iNum inclusive.
            if (mapResults.ContainsKey(strKey))
            {
                iNum = StringUtil.StrToInt(mapResults[strKey], 0);
            }
            else
            {
                // Without a count, this probes RETURN_USERNAME, RETURN_USERNAME_1 and so on until
                // one is missing, then steps back one. Example: keys for 0 and 1 are present and
                // _2 is absent, so iNum goes 0, 1, 2, then back to 1, and two members are read.
                // With no USERNAME key at all, iNum becomes -1 and the list stays empty.
                for (int i = 0; i < mapResults.Count; i++)
                {
                    string key = strPtext + "USERNAME" + "_" + iNum.ToString();
                    if (iNum == 0)
                    {
                        key = strPtext + "USERNAME";
                    }
                    if (mapResults.ContainsKey(key))
                    {
                        iNum++;
                    }
                    else
                    {
                        iNum--;
                        break;
                    }
                }
            }

            List<GroupMemberInfo> listMember = new List<GroupMemberInfo>();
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
                GroupMemberInfo gmi = new GroupMemberInfo();
                // A missing key or a parse failure is logged, and finally still adds the member
                // with whichever fields were set before the failure. The list length therefore
                // follows iNum, not how many members parsed fully.
                try
                {
                    gmi.CustomerID = StringUtil.StrToLong(mapResults[strPtext + "CUSTOMERID" + strTail], 0);
                    gmi.UserName = mapResults[strPtext + "USERNAME" + strTail];
                    gmi.EmailAddress = mapResults[strPtext + "EMAIL" + strTail];
                    gmi.ParentID = StringUtil.StrToLong(mapResults[strPtext + "PARENTID" + strTail], 0);
                    gmi.SubGroupID = StringUtil.StrToLong(mapResults[strPtext + "SUBGROUPID" + strTail], 0);
                }
                catch (Exception ex)
                {
                    LogUtil.Trace(ex);
                }
                finally
                {
                    listMember.Add(gmi);
                }
            }
            fres.ObjValue = listMember;
        }
    }
    #endregion
}
