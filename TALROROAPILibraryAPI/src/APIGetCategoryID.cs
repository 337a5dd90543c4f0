/*
 * Asks the server for the session's category ID and returns it wrapped in a Category.
 * SendRequestToServer sends only the session URL. When RETURN_STATUS is 0, EndRequestToServer
 * reads RETURN_CATEGORYID, then passes the result to ActionCallback.
 */
using System;

using TALRORO.WindowsPhoneDataEntities.MOD;
using TALRORO.Common.Util;

namespace TALRORO.APILibrary.API
{
    internal class APIGetCategoryID : APIBase<Category>
    {
        public APIGetCategoryID()
        {
        }

        public override void SendRequestToServer()
        {
            string Urlparam = GetUrlWithSessionID(APIURLsPool.API_GetCategoryID);

            BeginSendRequest(Urlparam);
        }

        protected override void EndRequestToServer(FuncResult<bool> fRet)
        {
            FuncResult<Category> fres = new FuncResult<Category>();
            if (fRet.Result)
            {
                string status = "";
                if (mapResults.TryGetValue("RETURN_STATUS", out status))
                {
                    fres.status = Int32.Parse(status);
                    fRet.status = Int32.Parse(status);
                    // Any non-zero code is reported on fRet as not logged on, and fres reaches the
                    // callback with no Category.
                    if (status != "0")
                    {
                        fRet.Result = false;
                        fRet.Description = DictUtil.GetResource("API.NotLogOn");
                    }
                    else
                    {
                        Category itemObj = new Category();
                        // The ID is kept as the raw string from the reply.
                        itemObj.CategoryID = mapResults["RETURN_CATEGORYID"];
                        fres.Result = true;
                        fres.ObjValue = itemObj;
                    }
                }
                else
                {
                    fres.Result = false;
                    // A reply with no RETURN_STATUS key yields the generic API error.
                    fres.Description = DictUtil.GetResource("API.Error");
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
    }
}
