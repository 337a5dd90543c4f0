/*
 * Requests the signed-in customer's profile with an action=refresh query and, when the server
 * status is zero, copies the returned fields into a customer object. The request goes out through
 * the base class's session URL and BeginSendRequest, and the response comes back in
 * EndRequestToServer with mapResults already filled. Unless _verifySession is set, the parsed
 * customer is stored on WellaNoSystem.Instance and fRet is passed to ActionCallback. When it is
 * set, the result stays in cust and fRet and nobody is notified.
 */
using TALRORO.Common;
using TALRORO.Common.Util;
using TALRORO.WindowsPhoneDataEntities.MOD;

namespace TALRORO.APILibrary.API
{
    public class APIGetCustomerInfo : APIBase<bool>
    {
        /// <summary>
        /// When true, the profile is still parsed into cust, but it is neither published to
        /// WellaNoSystem.Instance nor reported through ActionCallback. It is protected, so only
        /// this class or a subclass can turn it on.
        /// </summary>
        protected bool _verifySession=false;
        protected ICustomers cust=  new TALRORO.WindowsPhoneDataEntities.MOD.Customers();
        public APIGetCustomerInfo()
        {

        }

        public override void SendRequestToServer()
        {
            string surl = GetBaseUrlWithSessionID(APIURLsPool.API_GetCustomerInfo);
            var sX = "action=refresh";

            BeginSendRequest(surl + "&" + sX, "");
        }
        protected override void EndRequestToServer(FuncResult<bool> fRet)
        {
            if (fRet.Result)
            {
                string resV = "";
                if (this.mapResults.TryGetValue("RETURN_STATUS",out resV))
                {
                    // Every non-zero status, whatever its value, is reported with the same
                    // not-logged-on message.
                    fRet.status = int.Parse(resV);
                    if (resV != "0")
                    {
                        fRet.Result = false;
                        fRet.Description = DictUtil.GetResource( "API.NotLogOn"); 
                    }
                    else
                    {
                        // A missing key or an unparsable value throws here and the empty catch
                        // swallows it. cust is then left partly filled and fRet.Result stays true.
                        // WellaNoSystem.Instance.Customer is not replaced in that case, because
                        // the assignment comes after every field read.
                        try
                        {
                            cust.CustomerID = StringUtil.StrToLong(mapResults["RETURN_CUSTOMERID"], 0);
                            cust.Username = mapResults["RETURN_USERNAME"];
                            cust.Password = mapResults["RETURN_PASSWORD"];
                            cust.EmailAddress = mapResults["RETURN_EMAIL"];
                            cust.FirstName = mapResults["RETURN_FIRSTNAME"];
                            cust.LastName = mapResults["RETURN_LASTNAME"];
                            cust.AddressLine1 = mapResults["RETURN_ADDRESSLINE1"];
                            cust.AddressLine2 = mapResults["RETURN_ADDRESSLINE2"];
                            cust.City = mapResults["RETURN_CITY"];
                            cust.Stated = mapResults["RETURN_STATEID"];
                            cust.Zip = mapResults["RETURN_ZIP"];
                            cust.CountryID = mapResults["RETURN_COUNTRYID"];
                            cust.HomePhoneNumber = mapResults["RETURN_HOMEPHONENUMBER"];
                            cust.CellPhoneNumber = mapResults["RETURN_CELLPHONENUMBER"];
                            cust.ReferalID = mapResults["RETURN_REFERALID"];
                            cust.UserType = mapResults["RETURN_USERTYPE"];
                            cust.ParentID = StringUtil.StrToLong(mapResults["RETURN_PARENTID"], 0);
                            // The parsed server time is converted to local time before it is
                            // stored.
                            cust.CreatedTime = StringUtil.StrToDate(mapResults["RETURN_CREATEDTIME"]).ToLocalTime();
                            if (_verifySession == false)
                            {
                                WellaNoSystem.Instance.Customer = cust;
                            }
                        }
                        catch { }
                    }
                }
                else
                {
                    fRet.Result = false;
                    fRet.Description = DictUtil.GetResource("API.Error");
                }
            }
            // This is reached on every path, including a failed transport where fRet arrives with
            // Result false and is passed on unchanged.
            if (_verifySession == false)
            {
                this.ActionCallback?.Invoke(fRet);
            }
        }
    }
}
