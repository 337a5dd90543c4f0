/*
 * Fetches the stored settings of one camera, identified by its path, and returns them as a
 * CameraProperty. SendRequestToServer escapes the path and appends it to the session base URL.
 * EndRequestToServer maps a non-zero RETURN_STATUS to a localized message. On status 0 it lets
 * GetValueFromServer copy the reply keys into a new CameraProperty, then invokes ActionCallback.
 */
using System;

using TALRORO.WindowsPhoneDataEntities.MOD;
using TALRORO.Common.Util;

namespace TALRORO.APILibrary.API
{
    public class APIGetCameraProperty : APIBase<CameraProperty>
    {
        private string _cameraPath;
        public APIGetCameraProperty(string Camerapath)
        {
            _cameraPath = Camerapath;
        }
 
        public override void SendRequestToServer()
        {
            string Url = GetBaseUrlWithSessionID(APIURLsPool.API_GetCameraProperty);
            // Escaping keeps backslashes, spaces or & in the camera path from breaking the query
            // string.
            string Urlparam = "Camerapath=" + UriUtil.EscapeDataString(_cameraPath);

            BeginSendRequest(Url + "&" + Urlparam);
        }

        protected override void EndRequestToServer(FuncResult<bool> fRet)
        {
            FuncResult<CameraProperty> fres = new FuncResult<CameraProperty>();
            if (fRet.Result)
            {
                string status = "";
                if (mapResults.TryGetValue("RETURN_STATUS", out status))
                {
                    fres.status = Int32.Parse(status);
                    fRet.status = Int32.Parse(status);
                    // Codes 1 to 4 each get their own resource text on fRet; any other non-zero
                    // code leaves the description unset.
                    if (status != "0")
                    {
                        fRet.Result = false;
                        if (status == "1")
                        {
                            fRet.Description = DictUtil.GetResource("API.LogonFailed");
                        }
                        else if (status == "2")
                        {
                            fRet.Description = DictUtil.GetResource("API.NoCameraPath");
                        }
                        else if (status == "3")
                        {
                            fRet.Description = DictUtil.GetResource("API.Permission");
                        }
                        else if(status == "4")
                        {
                            fRet.Description = DictUtil.GetResource("API.NoCamera");
                        }
                        
                    }
                    else
                    {
                        // Only status 0 reaches the field mapping.
                        GetValueFromServer(fres);
                    }
                }
                else
                {
                    fres.Result = false;
                    // The message is placed on fRet here, while fres carries only Result false to
                    // the callback.
                    fRet.Description = DictUtil.GetResource("API.ServerUnknowError");
                }
            }
            else
            {
                fres.Result = false;
                fres.Description = fRet.Description;
            }

            if (ActionCallback != null)
            {
                ActionCallback(fres);
            }
        }

        protected override void GetValueFromServer(FuncResult<CameraProperty> fres)
        {
            // The base implementation runs first, and ObjValue is then set to the filled object;
            // every field except the last upload time is copied as a raw string.
            base.GetValueFromServer(fres);

            CameraProperty obj = new CameraProperty();
            obj.DESCR = mapResults["RETURN_DESCR"];
            obj.CameraID=mapResults["RETURN_CAMERAID"];
            obj.CameraUser = mapResults["RETURN_CAMERAUSER"];
            obj.CameraPWS=mapResults["RETURN_CAMERAPWS"];
            obj.Resolution=mapResults["RETURN_RESOLUTION"];
            obj.Framerate=mapResults["RETURN_FRAMERATE"];
            obj.Retention=mapResults["RETURN_RETENSION"];
            obj.Motion=mapResults["RETURN_MOTION"];
            obj.LiveHost=mapResults["RETURN_LIVEHOST"];
            // Only LastUploadTime is parsed into a date; RETURN_DATE is stored as the string the
            // server sent.
            obj.LastUploadTime = StringUtil.StrToDate(mapResults["RETURN_LASTUPLOADTIME"]);
            obj.ServerTime=mapResults["RETURN_DATE"];
            fres.ObjValue = obj;
        }
    }
}
