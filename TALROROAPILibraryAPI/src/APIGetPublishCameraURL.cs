/*
 * Requests a publish URL for one camera and returns its share ID and URL as a PublishURL. The
 * camera ID is escaped into the path parameter. EndRequestToServer reads the reply itself, without
 * GetValueFromServer, and passes a new FuncResult to ActionCallback when one is set.
 */
using TALRORO.Common.Util;
using TALRORO.WindowsPhoneDataEntities.MOD;
using static TALRORO.Common.Util.LogUtil;

namespace TALRORO.APILibrary.API
{
    /// <summary>
    /// 获取摄像头的发布URL
    /// </summary>
    public class APIGetPublishCameraURL : APIBase<PublishURL>
    {
        private string cameraID = string.Empty;
        public APIGetPublishCameraURL(string aCameraID)
        {
            cameraID = aCameraID;
        }

        #region 实现基类方法

        /// <summary>
        /// 发送请求 
        /// </summary>
        public override void SendRequestToServer()
        {
            // The path parameter follows the base URL, separated from it by "&".
            string url = $"{GetBaseUrlWithSessionID(APIURLsPool.API_GetPublishUrl, false)}&path={StringUtil.GetAPIEscapeDataString(cameraID)}";
            BeginSendRequest(url, "");
        }

        /// <summary>
        /// 请求返回
        /// </summary>
        /// <param name="fRet"></param>
        protected override void EndRequestToServer(FuncResult<bool> fRet)
        {
            FuncResult<PublishURL> fResult = new FuncResult<PublishURL>();
            if (fRet.Result)
            {
                string strStatus = "";
                if (mapResults.TryGetValue("RETURN_STATUS", out strStatus))
                {
                    fResult.status = int.Parse(strStatus);
                    fRet.status = int.Parse(strStatus);
                    // On a non-zero status, the server's own RETURN_STATUSDESCR text becomes the
                    // message instead of a local resource string.
                    if (strStatus != "0")
                    {
                        fResult.Result = false;
                        fResult.Description = mapResults["RETURN_STATUSDESCR"];
                    }
                    else
                    {

                        // On success the object is built here from RETURN_SHAREID and
                        // RETURN_PUBLISHURL, and Result is set explicitly.
                        PublishURL publish = new PublishURL();
                        publish.SharedID = mapResults["RETURN_SHAREID"];
                        publish.PublishUrl = mapResults["RETURN_PUBLISHURL"];
                        fResult.Result = true;
                        fResult.ObjValue = publish;
                    }
                }
                else
                {
                    fResult.Result = false;
                    fResult.Description = DictUtil.GetResource("API.Error");
                }
            }
            else
            {
                // A transport failure passes fRet's message on, but its status is not copied.
                fResult.Result = false;
                fResult.Description = fRet.Description;
            }

            if (ActionCallback != null)
            {
                ActionCallback.Invoke(fResult);
            }
        }


        #endregion
    }
}
