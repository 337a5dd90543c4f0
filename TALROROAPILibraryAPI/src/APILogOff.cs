/*
 * Ends the current session by sending Logoff=true to the logon endpoint. Unlike the other
 * requests, EndRequestToServer passes the same fRet it received to ActionCallback, after updating
 * its status and message.
 */
using TALRORO.Common.Util;
using TALRORO.WindowsPhoneDataEntities.MOD;

namespace TALRORO.APILibrary.API
{
    /// <summary>
    /// 登出作業
    /// </summary>
    public class APILogOff : APIBase<bool>
    {
        #region 实现基类方法

        /// <summary>
        /// 发送请求 
        /// </summary>
        public override void SendRequestToServer()
        {
            string url = GetBaseUrlWithSessionID(APIURLsPool.API_Logon, false);
            string strTmp = "Logoff=true";
            BeginSendRequest(url + "&" + strTmp, "");
        }

        /// <summary>
        /// 请求返回
        /// </summary>
        /// <param name="fRet"></param>
        protected override void EndRequestToServer(FuncResult<bool> fRet)
        {
            /**
             * Status (0: Successful; 1: Session ID invalid or expired.) 
             * */
            if (fRet.Result)
            {
                string strStatus = "";
                // If the reply has no RETURN_STATUS, fRet reaches the callback unchanged and still
                // marked successful.
                if (mapResults.TryGetValue("RETURN_STATUS", out strStatus))
                {
                    fRet.status = int.Parse(strStatus);
                    // Any non-zero status, including 1 for an invalid session, is reported with
                    // the generic error text.
                    if (strStatus != "0")
                    {
                        fRet.Result = false;
                        fRet.Description = DictUtil.GetResource("API.Error");
                    }
                    else
                    {
                        GetValueFromServer(fRet);
                    }
                }
            }
            else
            {
                fRet.Result = false;
                // A message already set by the transport layer is kept, and the network text is
                // used only as a fallback.
                if (string.IsNullOrEmpty(fRet.Description))
                {
                    fRet.Description = DictUtil.GetResource("API.Network.Error");
                }
            }
            if (ActionCallback != null)
            {
                ActionCallback.Invoke(fRet);
            }
        }

        protected override void GetValueFromServer(FuncResult<bool> fres)
        {
            base.GetValueFromServer(fres);
            // Success is signalled by ObjValue true plus the success resource text.
            fres.ObjValue = true;
            fres.Description = DictUtil.GetResource("API.Successful");
        }
        #endregion
    }
}
