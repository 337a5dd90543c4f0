/*
 * Asks the server for the publish URL of a file or folder path and returns it as a string.
 */
using TALRORO.Common.Util;
using TALRORO.WindowsPhoneDataEntities.MOD;
using static TALRORO.Common.Util.LogUtil;

namespace TALRORO.APILibrary.API
{
    /// <summary>
    /// 获取发布URL
    /// </summary>
    public class APIGetPublishUrl : APIBase<string>
    {
        private string FolderFilePath = string.Empty;
        public APIGetPublishUrl(string aFolderFilePath)
        {
            FolderFilePath = aFolderFilePath;
        }

        #region 实现基类方法

        /// <summary>
        /// 发送请求 
        /// </summary>
        public override void SendRequestToServer()
        {
            string url = GetBaseUrlWithSessionID(APIURLsPool.API_Publish, false);
            // The path is escaped with UriUtil.EscapeDataString and sent under the parameter name
            // Path.
            string strTmp = $"Path={UriUtil.EscapeDataString(FolderFilePath)}";
            BeginSendRequest(url + "&" + strTmp, "");
        }

        /// <summary>
        /// 请求返回
        /// </summary>
        /// <param name="fRet"></param>
        protected override void EndRequestToServer(FuncResult<bool> fRet)
        {
            // Response handling goes to the base class's endRequestToServer with a null second
            // argument; this class adds only the parsing step in GetValueFromServer.
            endRequestToServer(fRet, null);
        }

        /// <summary>
        /// 收到 Server 的回應時要處理的事情
        /// </summary>
        /// <param name="fres"></param>
        protected override void GetValueFromServer(FuncResult<string> fres)
        {
            base.GetValueFromServer(fres);
            // The URL is read straight from RETURN_PUBLISHURL after the base step, with no empty
            // check.
            fres.ObjValue = mapResults["RETURN_PUBLISHURL"];
        }
        #endregion
    }
}
