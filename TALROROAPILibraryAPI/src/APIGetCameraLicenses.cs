/*
 * Requests the camera licenses for the current session and turns the server's flat key/value reply
 * into a list of CameraLicenses. SendRequestToServer builds the URL from the session URL plus the
 * returnType given to the constructor, then starts the request. EndRequestToServer runs with the
 * transport outcome in fRet and the parsed reply in mapResults. It checks RETURN_STATUS, reads the
 * numbered record keys, and passes one FuncResult to ActionCallback (when set) on every path.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TALRORO.WindowsPhoneDataEntities.MOD;
using TALRORO.Common.Util;

namespace TALRORO.APILibrary.API
{
    public class APIGetCameraLicenses : APIBase<List<CameraLicenses>>
    {
        private int mreturntype = 0;
        private string moutput = "";
        public APIGetCameraLicenses(int returntype, string output)
        {
            mreturntype = returntype;
            moutput = output;
        }

        public override void SendRequestToServer()
        {
            string Urlparam = GetUrlWithSessionID(APIURLsPool.API_GetCameraLicenses);
            // The value is joined with &, so it extends the query that GetUrlWithSessionID
            // returns; the request is then started with an empty second argument.
            Urlparam += "&returnType=" + this.mreturntype.ToString();

            BeginSendRequest(Urlparam, "");
        }

        protected override void EndRequestToServer(FuncResult<bool> fRet)
        {
            FuncResult<List<CameraLicenses>> fres = new FuncResult<List<CameraLicenses>>();
            if (fRet.Result)
            {
                string status = "";
                if (mapResults.TryGetValue("RETURN_STATUS", out status))
                {
                    // RETURN_STATUS must be an integer string here, since Int32.Parse throws on
                    // anything else; the parsed code is copied onto both results.
                    fres.status = Int32.Parse(status);
                    fRet.status = Int32.Parse(status);
                    // Every non-zero code is reported as not logged on; the flag and message go
                    // onto fRet, and fres reaches the callback without a list.
                    if (status != "0")
                    {
                        fRet.Result = false;
                        fRet.Description = DictUtil.GetResource("API.NotLogOn");
                    }
                    else if (mapResults.Count <= 3) //返回无数据
                    {
                        // A reply of three or fewer keys counts as empty, and ObjValue is null
                        // rather than an empty list, so callers must check for null.
                        fres.Result = true;
                        fres.ObjValue = null;
                    }
                    else
                    {
                        // If RETURN_CAMERAID_NUM is missing or not numeric, licenseNum stays 0 and
                        // one record is still read.
                        int licenseNum = 0;
                        string objNumKey = "RETURN_CAMERAID_NUM";
                        if (mapResults.ContainsKey(objNumKey))
                        {
                            licenseNum = StringUtil.StrToInt(mapResults[objNumKey], 0);
                        }
                        string suffix = "";
                        string prefix = "RETURN_";
                        List<CameraLicenses> lstcameralicense = new List<CameraLicenses>();
                        // Reads licenseNum + 1 records: the first has no suffix and later ones use
                        // _1, _2 and so on. For example, RETURN_CAMERAID_NUM = 2 reads
                        // RETURN_CAMERAID, RETURN_CAMERAID_1 and RETURN_CAMERAID_2.
                        for (int i = 0; i <= licenseNum; i++)
                        {
                            if (i == 0)
                            {
                                suffix = "";
                            }
                            else
                            {
                                suffix = "_" + i.ToString();
                            }
                            CameraLicenses itemObj = new CameraLicenses();
                            itemObj.CameraID = mapResults[prefix + "CAMERAID" + suffix];
                            itemObj.LicenseKeyID = mapResults[prefix + "LICENSEKEYID" + suffix];
                            itemObj.CameraLicenseKey = mapResults[prefix + "CAMERALICENSEKEY" + suffix];
                            itemObj.CameraOrderID = mapResults[prefix + "CAMERAORDERID" + suffix];
                            itemObj.CameraName = mapResults[prefix + "CAMERANAME" + suffix];
                            itemObj.CameraUser = mapResults[prefix + "CAMERAUSER" + suffix];
                            itemObj.CameraPWS = mapResults[prefix + "CAMERAPWS" + suffix];
                            itemObj.HardwareID = mapResults[prefix + "HARDWAREID" + suffix];
                            // Dates, numbers and flags go through the StringUtil converters, and
                            // integer conversions fall back to 0; text fields are copied as
                            // returned.
                            itemObj.Createtime = StringUtil.StrToDate(mapResults[prefix + "CREATETIME" + suffix]);
                            itemObj.Modifytime = StringUtil.StrToDate(mapResults[prefix + "MODIFYTIME" + suffix]);
                            // The status key is numbered one above the record index, so record 0
                            // reads RETURN_STATUS_1, apart from the reply-wide RETURN_STATUS. A
                            // case-insensitive match with Actived gives 1; anything else gives 0.
                            itemObj.Status = String.Compare(mapResults[prefix + "STATUS_" + (i + 1).ToString()], "Actived", true) == 0 ? 1 : 0;
                            itemObj.Type = StringUtil.StrToInt(mapResults[prefix + "TYPE" + suffix], 0);
                            itemObj.Retention = mapResults[prefix + "RETENTION" + suffix];
                            itemObj.ImageResolution = mapResults[prefix + "IMG_RESOLUTION" + suffix];
                            itemObj.ImageFrequency = StringUtil.StrToInt(mapResults[prefix + "IMG_FREQUENCY" + suffix], 0);

                            itemObj.ImageIsMotiondetection = StringUtil.StrToBool(mapResults[prefix + "IMG_ISMOTIONDETECTION" + suffix]);
                            itemObj.ImageIsFreePlan = StringUtil.StrToBool(mapResults[prefix + "IMG_ISFREEPLAN" + suffix]);
                            itemObj.VideoResolution = mapResults[prefix + "VIDEO_RESOLUTION" + suffix];


                            itemObj.VideoFrequency = StringUtil.StrToDouble(mapResults[prefix + "VIDEO_FREQUENCY" + suffix]);
                            itemObj.VideoClipduration = mapResults[prefix + "VIDEO_CLIPDURATION" + suffix];

                            itemObj.VideoIsMotiondetection = StringUtil.StrToBool(mapResults[prefix + "VIDEO_ISMOTIONDETECTION" + suffix]);
                            itemObj.VideoIsFreePlan = StringUtil.StrToBool(mapResults[prefix + "VIDEO_ISFREEPLAN" + suffix]);
                            itemObj.Storetype = StringUtil.StrToInt(mapResults[prefix + "STORETYPE" + suffix], 0);
                            itemObj.UploadFrequency = StringUtil.StrToInt(mapResults[prefix + "UPLOADFREQUENCY" + suffix], 0);

                            lstcameralicense.Add(itemObj);
                        }

                        fres.Result = true;
                        fres.ObjValue = lstcameralicense;
                    }
                }
                else
                {
                    // Without RETURN_STATUS the reply is not treated as an API answer, so the
                    // generic error text is returned.
                    fres.Result = false;
                    fres.Description = DictUtil.GetResource("API.Error");
                }
            }
            else
            {
                // On transport failure its description is passed through unchanged.
                fres.Result = false;
                fres.Description = fRet.Description;
            }

            // The callback runs once, at the end of this method, whichever branch was taken.
            if (ActionCallback != null)
            {
                ActionCallback(fres);
            }
        }
    }
}
