/*
 * Wraps the server's HTTP API for the drive-mapping client as a singleton: logon and logoff,
 * reseller and customer lookups, WebDAV URL and settings retrieval, and a set of file, share and
 * contact calls. Plain-text calls go through SimpleRequest, a blocking GET whose reply
 * GetAPIValues scans for ">RETURN_KEY=value<" pairs. The other calls start an APIBase request and
 * block on a ManualResetEvent until its callback fires or a timeout passes. Logon stores the
 * session ID in _sesID and in the WebDAVSystem singleton, and calls such as GetWebDAVURL and
 * GetSettings read _sesID, so Logon or SetSesID must come first. When a call reports status 1,
 * most methods log on again with the stored customer's username and password and repeat, bounded
 * by maxAccessCount.
 */
using TALRORO.APILibrary.API;
using TALRORO.APILibrary.MOD;
using TALRORO.Common;
using TALRORO.Common.Util;
using TALRORO.DriveMapping.Code;
using System.Text.RegularExpressions;
using System.Security.Principal;
using System.ServiceProcess;
using System.Security.AccessControl;
using TALRORO.WindowsPhoneDataEntities.MOD;
using System.Threading;
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace TALRORO.DriveMapping.Code
{
    public class APIUtil : Singleton<APIUtil>
    {
        /// <summary>
        /// Upper bound on re-logon retries after a status 1 reply. With 3, a call may be sent up to
        /// four times: the first try plus three retries.
        /// </summary>
        private int maxAccessCount = 3;
        public static readonly string LOCALSERVICEACCOUNT = @"NT AUTHORITY\LOCAL SERVICE";
        /// <summary>
        /// Evaluated once, at type initialization, as the domain and name of the account running
        /// the process, joined by a backslash.
        /// </summary>
        public static readonly string USERACCOUNT = System.Environment.UserDomainName + @"\" + System.Environment.UserName;
        public static readonly string BUILDINUSERACCOUNT = @"BUILTIN\Users";

        /// <summary>
        /// Static and writable. GetResellerInfo replaces it with the reseller's host, and every URL
        /// built from it after that point uses the new host.
        /// </summary>
        public static string api_host = Config.SecureUrlBase;

        private string DeviceName = System.Environment.MachineName;
        private string ClientType = "WindowsDoNet";

        /// <summary>
        /// Plain fields such as this one and api_WebDAVURL are computed once from api_host at type
        /// initialization, so they keep the original host. The expression-bodied members (=&gt;)
        /// recompute on each read and follow later changes to api_host.
        /// </summary>
        private static string api_Logon = api_host + "/api/secure/" + "apilogon.aspx?username={0}&password={1}";
        private static string api_CustomerInfo => api_host + "/api/secure/" + "customerinfo.aspx?sesID={0}";
        private static string api_WebDAVURL = api_host + "/api/MapDrive/" + "getwebdav.aspx?sesID={0}&action={1}";
        private static string api_LogOff => api_host + "/api/secure/" + "apilogon.aspx?sesID={0}&logoff=true";
        /// <summary>
        /// Always https and built from Config.BasicHostSelviria rather than api_host, so the
        /// reseller lookup does not depend on the host it may itself rewrite.
        /// </summary>
        private static string api_GetResellerInfo = "https://" + Config.BasicHostSelviria + "/api/getresellerinfo.aspx?sesID={0}";

        /// <summary>
        /// Format template filled by Logon for status 69. The five placeholders are the session ID,
        /// device ID, machine name, client type and user agent, each URL-escaped there.
        /// </summary>
        private static string api_mobiletfactorauthentication => api_host + "/secure/" + "mobiletfactorauthentication.aspx?sesID={0}&DeviceID={1}&DeviceName={2}&ClientType={3}&UserAgent={4}";
        static string UserAgent = TALRORO.Common.APIUtil.APIConfigBase.UserAgent;

        /// <summary>
        /// Session ID used by the session-based calls. It stays empty until Logon succeeds or
        /// SetSesID is called.
        /// </summary>
        private string _sesID = "";
        private string _deviceID = UACCheckUtil.GetMachineDeviceID("WIN_DMT_");

        /// <summary>
        /// Raised by SettingSelegate when WebDAVSettings reports a path parse error. The sender is
        /// passed on and the event args are null.
        /// </summary>
        public EventHandler CathErrDelegate;
        /// <summary>
        /// api connection socket ssid
        /// </summary>
        public static string WindowSSID
        {
            get { return Common.WebDAV.SSIDManager.WindowSSID; }
        }

        /// <summary>
        /// 获取通知的客户端地址
        /// </summary>
        public static string NotifyHost
        {
            get
            {
                return "127." + WindowSSID + ".0.1";
            }
        }

        protected override void Initilize()
        {

        }

        /// <summary>
        /// 最近一次的检测时间
        /// </summary>
        public DateTime checkedTime { get; private set; }

        /// <summary>
        /// Replaces the session ID used by later calls without logging on.
        /// </summary>
        public void SetSesID(string sesID)
        {
            _sesID = sesID;
        }

        /// <summary>
        /// Uses the passed sessionID, not _sesID, and ignores the reply, so no local session state
        /// is cleared here.
        /// </summary>
        public void LogOff(string sessionID)
        {
            TALRORO.Common.WellaNoSystem.Instance.Host = api_host.StartsWith("https") ? api_host.Substring(8) : api_host.Substring(7);
            string used = string.Format(api_LogOff, sessionID);
            SimpleRequest(used);
        }

        /// <summary>
        /// Returns an empty string on success and a localized message on failure, so callers test
        /// for empty rather than for a value.
        /// </summary>
        public string GetResellerInfo(string sessionID)
        {
            string apiUrl = string.Format(api_GetResellerInfo, sessionID);
            string content = SimpleRequest(apiUrl);
            // An empty reply also covers a failed request, because SimpleRequest returns "" in
            // that case.
            if (string.IsNullOrEmpty(content))
            {
                return ResManager.GetResString("SysAPISvcNoResponse");
            }
            string status = GetAPIValue(content, "STATUS");
            if (status == "0")
            {
                ResellerInfo info = new ResellerInfo();
                info.CurrentVersion = GetAPIValue(content, "CURRENTVERSION");
                info.CompanyName = GetAPIValue(content, "COMPANYNAME");
                info.FullCompanyName = GetAPIValue(content, "FULLCOMPANYNAME");
                info.DomainName = GetAPIValue(content, "DOMAINNAME");
                info.WebSiteHost = GetAPIValue(content, "WEBSITEHOST");
                info.CopyRight = GetAPIValue(content, "COPYRIGHT");
                info.SiteID = GetAPIValue(content, "SITEID");
                api_host = (api_host.StartsWith("https", System.StringComparison.OrdinalIgnoreCase) ? "https://" : "http://") + info.WebSiteHost;
                TALRORO.Common.WellaNoSystem.Instance.Host = info.WebSiteHost;
                WebDAVConfigHelper.Singleleton.SetValue("APIHost", api_host);

                string[] Paths = GetAPIValues(content, "RELATIVEPATH");
                string[] Files = GetAPIValues(content, "REMOTEFILE");

                // Resources are paired by index, and the dictionary is built only when both key
                // lists came back. Dictionary.Add throws if a RELATIVEPATH value repeats.
                if (Paths != null && Files != null)
                {
                    info.DictResources = new Dictionary<string, string>();
                    for (int i = 0; i < Paths.Length; i++)
                    {
                        info.DictResources.Add(Paths[i], Files[i]);
                    }
                }
                // Published only on status 0; on any other status the shared reseller info is left
                // as it was.
                Singleton<WebDAVSystem>.Instance.resellerInfo = info;
            }
            else
            {
                string info = ResManager.GetResString("SysAPIInvalidUsrPwd");
                return info;
            }
            return string.Empty;
        }

        /// <summary>
        /// Status 0 and 69 count as a logon. A 69 returns Result true with the two-factor page URL
        /// in Description, and a 0 returns Result true with an empty Description. Any other status
        /// returns Result false with the numeric status (or 400) and a message.
        /// </summary>
        public AsyncResult<bool> Logon(string username, string password, bool isAutoLogOn = false)
        {
            AsyncResult<bool> result = new AsyncResult<bool>();
            // Rejected before any request is sent; StatusCode is left at its default.
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                result.Result = false;
                result.Description = "Username or password is required.";
                return result;
            }
            string headerAdd = "";
            if (isAutoLogOn)
            {
                // Appended by the automatic re-logons made from the retry paths in this class.
                headerAdd = "&relogon=true";
            }
            // Built from the current api_host on each call, unlike the api_Logon field, so a host
            // set by GetResellerInfo is used.
            string apiUrlbase = api_host + "/api/secure/" + "apilogon.aspx?username={0}&password={1}&DeviceID={2}" + headerAdd;
            TALRORO.Common.WellaNoSystem.Instance.Host = api_host.StartsWith("https") ? api_host.Substring(8) : api_host.Substring(7);
            // All three query values are URL-escaped, so characters such as & or = in a password
            // do not break the query.
            string apiUrl = string.Format(apiUrlbase, System.Uri.EscapeDataString(username), System.Uri.EscapeDataString(password), System.Uri.EscapeDataString(_deviceID));
            string content = SimpleRequest(apiUrl);
            if (string.IsNullOrEmpty(content))
            {
                result.Result = false;
                result.StatusCode = 400;
                result.Description = ResManager.GetResString("SysAPISvcNoResponse");
                return result;
            }

            string status = GetAPIValue(content, "STATUS");

            if (status == "0" || status == "69")
            {
                // Reset first, so a reply that omits SUPPORTFULLTEXTSEARCH leaves full-text search
                // off. Only the exact value "1" turns it on.
                Singleton<WebDAVSystem>.Instance.IsSupportFullTextSearch = false;
                string fulltextsearch = GetAPIValue(content, "SUPPORTFULLTEXTSEARCH");
                if (!string.IsNullOrEmpty(fulltextsearch) && fulltextsearch == "1")
                {
                    Singleton<WebDAVSystem>.Instance.IsSupportFullTextSearch = true;
                }

                // The session ID is stored both here and in WebDAVSystem; later calls in this
                // class read _sesID.
                _sesID = GetAPIValue(content, "SESSIONID");
                Singleton<WebDAVSystem>.Instance.SessionID = _sesID;

                // StartApp runs only when Host reads back null after the assignment made before
                // the request.
                if (TALRORO.Common.WellaNoSystem.Instance.Host == null)
                {
                    TALRORO.Common.WellaNoSystem.Instance.StartApp("", "www.wellano.com", "YOUR_APP_ID", "10", true, true);
                }
                TALRORO.Common.WellaNoSystem.Instance.SessionID = _sesID;
                Customer currentCustomer = new Customer();
                // Keys are matched case-insensitively by GetAPIValues, so "customerID" finds
                // RETURN_CUSTOMERID.
                currentCustomer.CustomerID = StringUtil.StrToLong(GetAPIValue(content, "customerID"));
                currentCustomer.Username = username;
                // The password is kept on the customer so the retry paths can log on again with
                // it.
                currentCustomer.Password = password;
                currentCustomer.GroupID = StringUtil.StrToLong(GetAPIValue(content, "ParentID"));
                currentCustomer.GroupNameBelongsTo = GetAPIValue(content, "GroupName");
                currentCustomer.SubGroupID = StringUtil.StrToLong(GetAPIValue(content, "SubGroupID"));
                currentCustomer.SubGroupNameBelongsTo = GetAPIValue(content, "SubGroupName");
                // Overwrites the username taken from the argument with the server's UserName
                // value, which is empty if the reply lacks that key.
                currentCustomer.Username = GetAPIValue(content, "UserName");
                currentCustomer.UserType = GetAPIValue(content, "USERTYPE");
                currentCustomer.FirstName = GetAPIValue(content, "FirstName");
                currentCustomer.LastName = GetAPIValue(content, "LastName");
                currentCustomer.HomeNumber = GetAPIValue(content, "HomePhoneNumber");

                // Only a status 0 logon fetches the customer record; for 69 the names come from
                // the logon reply alone.
                if (status == "0")
                {
                    TALRORO.Common.WellaNoSystem.Instance.username = username;
                    TALRORO.Common.WellaNoSystem.Instance.password = password;
                    apiUrl = string.Format(api_CustomerInfo, _sesID);
                    content = SimpleRequest(apiUrl);
                    // If the customer-info request fails, status is empty and the fields from the
                    // logon reply stay in place.
                    status = GetAPIValue(content, "STATUS");
                    if (status == "0")
                    {
                        currentCustomer.EmailAddr = GetAPIValue(content, "EMAIL");
                        currentCustomer.FirstName = GetAPIValue(content, "FirstName");
                        currentCustomer.LastName = GetAPIValue(content, "LastName");
                        currentCustomer.HomeNumber = GetAPIValue(content, "HomePhoneNumber");
                    }

                }
                Singleton<WebDAVSystem>.Instance.CurrentCustomer = currentCustomer;
            }
            else
            {
                result.Result = false;
                int statusCode;
                // A non-numeric or empty status becomes 400.
                result.StatusCode = int.TryParse(status, out statusCode) ? statusCode : 400;
                string statusDescrString = GetAPIValue(content, "STATUSDESCR");
                if (!string.IsNullOrEmpty(statusDescrString))
                {
                    result.Description = statusDescrString;
                }
                else
                {
                    result.Description = ResManager.GetResString("SysAPIInvalidUsrPwd");
                }
                // These three statuses replace any server-supplied description with a local
                // message.
                switch (status)
                {
                    case "70":
                        result.Description = ResManager.GetResString("Status70Msg");
                        break;
                    case "71":
                        result.Description = ResManager.GetResString("Status71Msg");
                        break;
                    
                    case "21":
                        result.Description = ResManager.GetResString("AccountNotActivate");
                        break;
                }
                return result;
            }
            if (status == "69")
            {
                //mobile tfactor authentication
                result.Result = true;
                result.StatusCode = int.Parse(status);
                // Description carries the URL the caller opens to finish two-factor
                // authentication, not a message.
                result.Description = string.Format(api_mobiletfactorauthentication,
                    System.Uri.EscapeDataString(_sesID),
                    System.Uri.EscapeDataString(_deviceID),
                    System.Uri.EscapeDataString(DeviceName),
                    System.Uri.EscapeDataString(ClientType),
                    System.Uri.EscapeDataString(UserAgent)
                    );
                return result;
            }
            else
            {
                // content now holds the customer-info reply from the status 0 path. An empty reply
                // there reports 400 and SysAPISvcNoResponse even though the session has already
                // been stored.
                if (string.IsNullOrEmpty(content))
                {
                    result.Result = false;
                    result.StatusCode = 400;
                    result.Description = ResManager.GetResString("SysAPISvcNoResponse");
                    return result;
                }
                result.Result = true;
                result.StatusCode = int.Parse(status);
                result.Description = "";
                return result;
            }
        }

        /// <summary>
        /// 获取用户信息
        /// </summary>
        public void ApiGetMyProfile()
        {
            // Uses _sesID, so it needs a prior logon. On any status other than 0 the shared
            // customer is left unchanged. Unlike Logon, this also reads the PASSWORD field from
            // the reply.
            string requestUrl = string.Format(api_CustomerInfo, _sesID);
            string content = SimpleRequest(requestUrl);

            string status = GetAPIValue(content, "STATUS");
            if (status == "0")
            {
                Customer info = new Customer();
                info.CustomerID = StringUtil.StrToLong(GetAPIValue(content, "customerID"));
                info.Password = GetAPIValue(content, "PASSWORD");
                info.GroupID = StringUtil.StrToLong(GetAPIValue(content, "GROUPID"));
                info.GroupNameBelongsTo = GetAPIValue(content, "GROUPNAME");
                info.SubGroupID = StringUtil.StrToLong(GetAPIValue(content, "SUBGROUPID"));
                info.SubGroupNameBelongsTo = GetAPIValue(content, "SUBGROUPNAME");
                info.Username = GetAPIValue(content, "UserName");
                info.UserType = GetAPIValue(content, "USERTYPE");
                info.EmailAddr = GetAPIValue(content, "EMAIL");
                info.FirstName = GetAPIValue(content, "FirstName");
                info.LastName = GetAPIValue(content, "LastName");
                info.HomeNumber = GetAPIValue(content, "HomePhoneNumber");
                Singleton<WebDAVSystem>.Instance.CurrentCustomer = info;
            }

        }

        /// <summary>
        /// Public entry point that starts the retry counter at 0.
        /// </summary>
        public string GetWebDAVURL(bool autoCreate)
        {
            return GetWebDAVURL(autoCreate, 0);
        }

        /// <summary>
        /// Possible return values: the WebDAV URL on status 0, "NORESPONSE" when there is no reply,
        /// "ERR101\r" plus a description when device verification reports 1, 2 or 3, and an empty
        /// string otherwise.
        /// </summary>
        private string GetWebDAVURL(bool autoCreate, int times)
        {
            string webDavAPIURLbase = api_host + "/api/MapDrive/" + "getwebdav.aspx?sesID={0}&action={1}";
            // Sends action=create when autoCreate is set; otherwise action is empty. The URL is
            // built from the current api_host each time.
            string apiUrl = string.Format(webDavAPIURLbase, _sesID, autoCreate ? "create" : "");

            string content = SimpleRequest(apiUrl);
            if (string.IsNullOrEmpty(content))
            {
                return "NORESPONSE";
            }
            string status = GetAPIValue(content, "STATUS");

            if (status == "0")
            {
                string webDavUrl = GetAPIValue(content, "WEBDAVURL");

                // When the host is not the test host and Windows is major version 6 or later, an
                // http URL is switched to https.
                if (!Config.IsTestHost&& System.Environment.OSVersion.Version.Major >= 6)
                {
                    if (webDavUrl.StartsWith("http://", System.StringComparison.OrdinalIgnoreCase))
                    {
                        webDavUrl = webDavUrl.Replace("http://", "https://");
                    }
                }
                return webDavUrl;
            }
            if (status == "1")
            {
                //1 sesion expired,
                if (times >= 3)
                {
                    //verify device 1 error 101
                    FuncResult<bool> verifyResult = APIVerifyDevice();
                    // Reached after three re-logons. Calls with times 0, 1 and 2 log on again, and
                    // the call with times 3 asks the server to verify the device instead.
                    if (verifyResult.status == 1)
                    {
                        return "ERR101" + "\r" + verifyResult.Description;
                    }
                    else if (verifyResult.status == 2)
                    {
                        return "ERR101" + "\r" + verifyResult.Description;
                    }
                    else if (verifyResult.status == 3)
                    {
                        return "ERR101" + "\r" + verifyResult.Description;
                    }
                    else
                    {
                        return "";
                    }
                }
                else if (Singleton<WebDAVSystem>.Instance.CurrentCustomer != null
                    && !string.IsNullOrEmpty(Singleton<WebDAVSystem>.Instance.CurrentCustomer.Username)
                    && !string.IsNullOrEmpty(Singleton<WebDAVSystem>.Instance.CurrentCustomer.Password))
                {
                    // Retries only when a customer with both a username and a password is stored;
                    // otherwise the status 1 reply ends with an empty string.
                    times++;
                    // The logon result is not checked; the recursive call shows whether the new
                    // session works.
                    Logon(Singleton<WebDAVSystem>.Instance.CurrentCustomer.Username, Singleton<WebDAVSystem>.Instance.CurrentCustomer.Password, true);
                    return GetWebDAVURL(autoCreate, times);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns null when the reply is empty, when Parse rejects it, or when anything throws
        /// (the exception is logged).
        /// </summary>
        public WebDAVSettings GetSettings()
        {
            try
            {
                // mergeGroupSettings=true is always requested.
                string apiUrl = api_host + "/api/mapdrive/settings.aspx?sesID=" + _sesID + "&mergeGroupSettings=true";
                string content = SimpleRequest(apiUrl);
                if (!string.IsNullOrEmpty(content))
                {
                    WebDAVSettings setting = new WebDAVSettings();
                    // Path parse errors inside the settings are forwarded to CathErrDelegate
                    // through SettingSelegate.
                    setting.ParsePathErrDelegate += new EventHandler(SettingSelegate);
                    if (setting.Parse(content))
                    {
                        return setting;
                    }
                }
            }
            catch (System.Exception ex)
            {
                LogUtil.LogError(ex.StackTrace + "---" + ex.Message);
            }
            return null;
        }
        private void SettingSelegate(object sender, System.EventArgs arg)
        {
            if (CathErrDelegate != null)
            {
                CathErrDelegate(sender, null);
            }
        }

        /// <summary>
        /// The root paths "\" and "\\" count as present without a request. Otherwise the
        /// folder-detail call decides, and a timed-out call (null result) gives false.
        /// </summary>
        public bool CheckPath(string path)
        {
            bool result = false;
            if (path == @"\" || path == @"\\")
            {
                return true;
            }
            FuncResult<ObjItemBase> objResult = APIGetFolderDetail(path);
            if (objResult != null)
            {
                result = objResult.Result;
                if (!result)
                {
                    LogUtil.LogError("API-status: " + objResult.status + ", descr=" + objResult.Description);
                }
            }
            return result;
        }


        /// <summary>
        /// Never returns null: a missing key or empty content gives an empty string, and with
        /// repeated keys the first match wins.
        /// </summary>
        public string GetAPIValue(string content, string key)
        {
            string[] vals = GetAPIValues(content, key);
            if (vals == null)
            {
                return string.Empty;
            }
            return vals[0];
        }

        /// <summary>
        /// Returns every value for RETURN_&lt;key&gt; in document order, or null when content is
        /// empty or nothing matches.
        /// </summary>
        public string[] GetAPIValues(string content, string key)
        {
            if (string.IsNullOrEmpty(content))
            {
                return null;
            }
            // Matches text like ">RETURN_STATUS = 0<" and captures "0". Matching is
            // case-insensitive. Because the dot stops at line ends but is greedy, the capture runs
            // to the last "<" on that line. key is inserted unescaped, so it must not contain
            // regex metacharacters.
            Regex valReg = new Regex(">[\\s]*RETURN_" + key + "[\\s]*=[\\s]*(.*)<", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace);
            MatchCollection mr = valReg.Matches(content);
            if (mr != null && mr.Count > 0)
            {
                string[] values = new string[mr.Count];
                int i = 0;
                foreach (Match m in mr)
                {
                    if (m.Success)
                    {
                        values[i++] = m.Groups[1].Value;
                    }
                }
                return values;
            }

            return null;
        }

        /// <summary>
        /// Convenience GET that returns the body, or "" when the request fails or the body is
        /// empty. The success flag is not exposed, so callers treat "" as no response.
        /// </summary>
        public static string SimpleRequest(string url)
        {
            string retContent = "";

            bool success = SimpleRequest(url, "GET", out retContent);

            if (retContent != null)
            {
                return retContent;
            }
            return "";
        }

        /// <summary>
        /// Drops the query string, which here carries session IDs and the logon password, so they
        /// stay out of the log.
        /// </summary>
        private static string UrlForLog(string url)
        {
            return url == null ? null : url.Split('?')[0];
        }

        /// <summary>
        /// Returns true with the decoded body on success. On any exception it logs and returns
        /// false, with retContent left as "".
        /// </summary>
        public static bool SimpleRequest(string url, string method, out string retContent)
        {
            retContent = "";

            System.Net.HttpWebRequest req = null;
            System.Net.WebResponse resp = null;
            System.IO.Stream strm = null;

            try
            {
                req = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
                req.Method = method;
                req.UserAgent = UserAgent;
                string osName = "Windows";
                try
                {
                    // The operating-system caption from WMI. If the query fails or finds nothing,
                    // the exception is swallowed and "Windows" is kept.
                    osName = new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem")
                        .Get()
                        .OfType<System.Management.ManagementObject>()
                        .Select(x => x.GetPropertyValue("Caption")).FirstOrDefault().ToString();
                }
                catch (System.Exception)
                {
                }
                // Re-encoded and then URL-encoded, so non-ASCII caption characters travel
                // percent-encoded in the x-os header.
                var os = StringUtil.StrToUTF8Encoder(osName, System.Text.Encoding.Default);
                var encodeOS = System.Web.HttpUtility.UrlEncode(os);

                req.Headers["x-os"] = encodeOS;
                req.Headers["x-dotnetversion"] = Environment.Version.ToString();

                // Both timeouts are 30,000 ms: Timeout covers GetResponse, and ReadWriteTimeout
                // covers each stream read.
                req.ReadWriteTimeout = 30000;//30s
                req.Timeout = 30000;//30 s
                req.KeepAlive = true;
                resp = req.GetResponse();

                string sRet = "";
                // The body is read only when the server sends a positive Content-Length. With no
                // length (-1) or 0, the result is "" and the method still returns true.
                if (resp.ContentLength > 0)
                {
                    strm = resp.GetResponseStream();
                    byte[] buff = new byte[resp.ContentLength];
                    int count = 0;
                    // HEAD requests skip reading the stream.
                    if (string.Compare(method, "head", true) != 0)
                    {
                        int errCount = 0;
                        // Read may return fewer bytes than asked, so this loops until the buffer
                        // is full. After three reads that return 0 it gives up, and any unread
                        // tail stays as zero bytes.
                        while (count < buff.Length)
                        {
                            int toRead = buff.Length - count;
                            int retrieved = strm.Read(buff, count, toRead);
                            if (retrieved == 0)
                            {
                                errCount++;
                                if (errCount > 2)
                                {
                                    break;
                                }
                            }
                            count += retrieved;
                        }
                    }
                    // Always decoded as UTF-8, regardless of the response's declared charset.
                    sRet = UTF8Encoding.UTF8.GetString(buff);
                }
                retContent = sRet;
                return true;
            }
            catch (System.Net.WebException wex)
            {
                LogUtil.LogError("URL=" + UrlForLog(url) + ", method=" + method + " SimpleR webException:" + wex.Message + "---" + wex.StackTrace);
                return false;
            }
            catch (System.IO.IOException ioex)
            {
                LogUtil.LogError("URL=" + UrlForLog(url) + ", method=" + method + " SimpleR ioex:" + ioex.Message + "---" + ioex.StackTrace);
                return false;
            }

            //网络超时异常，固定长度无数据集合超时
            catch (System.TimeoutException tiex)
            {
                LogUtil.LogError("URL=" + UrlForLog(url) + ", method=" + method + " SimpleR tiex:" + tiex.Message + "---" + tiex.StackTrace);
                return false;
            }
            catch (System.Exception ex)
            {
                LogUtil.LogError("URL=" + UrlForLog(url) + ", method=" + method + " SimpleR ex:" + ex.Message + "---" + ex.StackTrace);
                return false;
            }
            finally
            {
                if (req != null)
                {
                    req = null;
                }
                // The response is closed before its stream, and both are released whether the
                // request succeeded or not.
                if (resp != null)
                {
                    resp.Close();
                }
                if (strm != null)
                {
                    strm.Close();
                    strm.Dispose();
                }
            }
        }
        /// <summary>
        /// Sends a GET to the caller's full URL as given; no session or host from this class is
        /// added.
        /// </summary>
        public string GetAccountBalance(string url)
        {
            return SimpleRequest(url);
        }

        #region 新API 相应

        /// <summary>
        /// 获取用户的账户信息
        /// </summary>
        public TALRORO.WindowsPhoneDataEntities.MOD.AccountBalance APIGetAccountBalanceSync(bool quickset)
        {
            // Pattern shared by the API methods below: the request runs asynchronously, the
            // callback stores its result and sets the event, and this thread waits. On a 10-second
            // timeout null is returned; a late callback then writes only to a local that nothing
            // reads.
            TALRORO.WindowsPhoneDataEntities.MOD.AccountBalance resultValue = null;
            ManualResetEvent mre = new ManualResetEvent(false);
            APIBase<TALRORO.WindowsPhoneDataEntities.MOD.AccountBalance> api = new APIGetAccountBalance(quickset);
            api.ActionCallback += (exeResult) =>
            {
                //回调后，异步操作的结果已经正确解析，可以引用需要的数据;;
                resultValue = exeResult.ObjValue;
                mre.Set();
            };
            api.SendRequestToServer();
            mre.WaitOne(10 * 1000);
            return resultValue;
        }

        public TALRORO.WindowsPhoneDataEntities.MOD.FuncResult<bool> APIVerifyDevice()
        {
            TALRORO.WindowsPhoneDataEntities.MOD.FuncResult<bool> resultValue = null;
            ManualResetEvent mre = new ManualResetEvent(false);
            // Sends the current session and this machine's device ID. GetWebDAVURL uses the result
            // after repeated expired sessions.
            APIBase<bool> api = new APIVerifyDevice(_sesID, _deviceID);
            api.ActionCallback += (exeResult) =>
            {
                //回调后，异步操作的结果已经正确解析，可以引用需要的数据;;
                resultValue = exeResult;
                mre.Set();
            };
            api.SendRequestToServer();
            mre.WaitOne(10 * 1000);
            return resultValue;
        }

        #region cloud file management
        /// <summary>
        /// 查询获取目录信息
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public FuncResult<TALRORO.WindowsPhoneDataEntities.MOD.ObjItemBase> APIGetFolderDetail(string path, int times = 0)
        {
            // Drops one trailing "/", so "/a/b/" becomes "/a/b". An empty path makes Substring
            // throw.
            path = path.Substring(path.Length - 1, 1) == "/" ? path.Remove(path.LastIndexOf('/'), 1) : path;
            FuncResult<ObjItemBase> resultValue = null;
            ManualResetEvent mre = new ManualResetEvent(false);
            APIBase<ObjItemBase> api = new APIGetFolderDetail(path);
            api.ActionCallback += (exeResult) =>
            {
                //回调后，异步操作的结果已经正确解析，可以引用需要的数据;;
                resultValue = exeResult;
                mre.Set();
            };
            api.SendRequestToServer();
            mre.WaitOne(15000);
            // Status 1 with times below maxAccessCount logs on again and retries, so at most four
            // requests are sent. A timeout (null) is returned without a retry. Reads
            // CurrentCustomer, so a logon must have set it.
            if (resultValue != null && resultValue.status == 1 && times < maxAccessCount)
            {
                string username = Singleton<WebDAVSystem>.Instance.CurrentCustomer.Username;
                string pwd = Singleton<WebDAVSystem>.Instance.CurrentCustomer.Password;
                var logonResult = Logon(username, pwd, true);
                return APIGetFolderDetail(path, times + 1);
            }
            return resultValue;
        }

        /// <summary>
        /// 请求新建文件夹处理，返回处理结果
        /// </summary>
        /// <param name="path">父目录路径</param>
        /// <param name="folderName">新建目录名称</param>
        /// <returns></returns>
        public FuncResult<bool> APICreateFolder(string path, string folderName, int times = 0)
        {
            FuncResult<bool> result = null;
            ManualResetEvent mre = new ManualResetEvent(false);
            TALRORO.WindowsPhoneDataEntities.MOD.ObjItem item = new ObjItem();
            // path is the parent folder, and folderName is the new folder's name.
            item.ObjPath = path;
            APIBase<bool> api = new APINewEditFolder(item, folderName);
            api.ActionCallback += (exeResult) =>
            {
                //回调后，异步操作的结果已经正确解析，可以引用需要的数据;;
                result = exeResult;
                mre.Set();
            };

            api.SendRequestToServer();
            mre.WaitOne(10 * 1000);
            if (result != null && result.status == 1 && times < maxAccessCount)
            {
                string username = Singleton<WebDAVSystem>.Instance.CurrentCustomer.Username;
                string pwd = Singleton<WebDAVSystem>.Instance.CurrentCustomer.Password;
                Logon(username, pwd, true);
                return APICreateFolder(path, folderName, times + 1);
            }
            return result;
        }
        public FuncResult<WebDAVUpdateModel> APIUpdateDMT(int times = 0, string version = "stable")
        {
            // Stamped on every call, retries included, before the request is sent.
            checkedTime = System.DateTime.Now;
            FuncResult<WebDAVUpdateModel> Result = null;
            ManualResetEvent mre = new ManualResetEvent(false);
            // version is passed to the request unchanged and defaults to "stable".
            APIBase<WebDAVUpdateModel> api = new API_UpdateWebDAV(version);
            api.ActionCallback += (exeResult) =>
            {
                //回调后，异步操作的结果已经正确解析，可以引用需要的数据;;
                Result = exeResult;
                mre.Set();
            };

            api.SendRequestToServer();
            mre.WaitOne(10000);
            if (Result != null && Result.status == 1 && times < maxAccessCount)
            {
                string username = Singleton<WebDAVSystem>.Instance.CurrentCustomer.Username;
                string pwd = Singleton<WebDAVSystem>.Instance.CurrentCustomer.Password;
                Logon(username, pwd, true);
                return APIUpdateDMT(times + 1, version);
            }
            return Result;
        }

        public FuncResult<long> APIUploadFile(string parentpath, List<TALRORO.WindowsPhoneDataEntities.MOD.UploadFileInfo> files, Action<TALRORO.WindowsPhoneDataEntities.MOD.ProgressInfo> funcProgress, bool isOverwrite, int times = 0)
        {
            FuncResult<long> result = null;
            ManualResetEvent mre = new ManualResetEvent(false);
            APIBase<long> api = new APIUpload(parentpath, files, funcProgress, isOverwrite);
            api.ActionCallback += (exeResult) =>
            {
                //回调后，异步操作的结果已经正确解析，可以引用需要的数据;;
                result = exeResult;
                mre.Set();
            };
            api.SendRequestToServer();
            // Waits with no timeout, so this blocks until the upload callback fires, however long
            // the upload takes.
            mre.WaitOne();
            // Unlike the other methods, a null result also triggers a re-logon and a full re-send,
            // up to maxAccessCount times.
            if (result == null || result.status == 1)
            {
                //重试判断至此
                if (times < maxAccessCount)
                {
                    string username = Singleton<WebDAVSystem>.Instance.CurrentCustomer.Username;
                    string pwd = Singleton<WebDAVSystem>.Instance.CurrentCustomer.Password;
                    var logonResult = Logon(username, pwd, true);
                    return APIUploadFile(parentpath, files, funcProgress, isOverwrite, times + 1);
                }

            }
            return result;
        }

        /// <summary>
        /// 发送邮件
        /// </summary>
        /// <param name="supportemail"></param>
        /// <param name="subject"></param>
        /// <param name="body"></param>
        /// <returns></returns>
        public FuncResult<bool> SendEmailToServer(string supportemail, string subject, string body, int times = 0)
        {
            // Pre-set to an empty result, so a 30-second timeout returns that object instead of
            // null.
            FuncResult<bool> Result = new FuncResult<bool>();
            ManualResetEvent mre = new ManualResetEvent(false);
            // The last argument is always "webdav".
            APIBase<bool> api = new APISendEmail(supportemail, subject, body, "webdav");
            api.ActionCallback += (exeResult) =>
            {
                //回调后，异步操作的结果已经正确解析，可以引用需要的数据;;
                Result = exeResult;
                mre.Set();
            };
            api.SendRequestToServer();
            mre.WaitOne(30000);
            if (Result.status == 1 && times < maxAccessCount)
            {
                string username = Singleton<WebDAVSystem>.Instance.CurrentCustomer.Username;
                string pwd = Singleton<WebDAVSystem>.Instance.CurrentCustomer.Password;
                var logonResult = Logon(username, pwd, true);
                return SendEmailToServer(supportemail, subject, body, times + 1);
            }
            return Result;
        }

        /// <summary>
        /// 提升权限
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="Account"></param>
        /// <param name="Rights"></param>
        /// <param name="ControlType"></param>
        public void AddFileSecurity(string FileName, string Account, FileSystemRights Rights, AccessControlType ControlType)
        {
            // Reads the file's current ACL, adds one allow or deny rule for Account with Rights,
            // and writes the whole ACL back, keeping existing rules. Exceptions such as a missing
            // file or denied access propagate to the caller.
            System.IO.FileInfo FileObject = new System.IO.FileInfo(FileName);
            FileSecurity FileSecurity = FileObject.GetAccessControl();
            FileSecurity.AddAccessRule(new FileSystemAccessRule(Account, Rights, ControlType));
            FileObject.SetAccessControl(FileSecurity);
        }

        public void WriteErrMsgIntoEventViewer(string errMsg)
        {
            string source, logName;
            string message = errMsg;
            source = "Application Error";
            logName = "Application";
        }
        #endregion
        #endregion

        #region edit / lock / unlock file api
        /// <summary>
        /// 编辑文件Lock/unlock, 返回文件的锁信息。
        /// "action -- lock/unlock"
        /// timeoutInSec -- time in seconds to lock the file
        /// share -- whether user want to share the edited file with others, if yes, specify "shareEmailAddrs", "r"/"w"
        /// Return code: 
        /// 1 - Failed. The file is not locked because of duplicated editing. 
        /// 2 - File not editable because: 1) file is a password protected zip file, 2)file contains malacious code, 3) file is Apple DMG file, 4) folder zipping failed
        /// 3 - SessionID invalid. Your session is expired, please logout and login again
        /// 4 - file locked. Not editable due to file is locked by other users for exclusive access.
        /// 5 - file not found: the input path is invalid.
        /// 6 - file size is too big to be edited.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="objPath"></param>
        /// <param name="lockType"></param>
        /// <param name="lockScope"></param>
        /// <param name="timeoutInSec"></param>
        /// <param name="share"></param>
        /// <param name="permission"></param>
        /// <param name="times"></param>
        /// <returns></returns>
        public FuncResult<LockItemInfo> APIEditLockUnlockFile(string action, string objPath, string lockType, string lockScope, int timeoutInSec, string share, string permission, int times = 0)
        {
            FuncResult<LockItemInfo> result = new FuncResult<LockItemInfo>();
            ManualResetEvent mre = new ManualResetEvent(false);
            // The final argument is always "true".
            APIBase<LockItemInfo> api = new APIEditLockPathList(action, objPath, lockType, lockScope, timeoutInSec, share, permission, "true");
            // Assigned with = rather than +=, replacing any handler already on the request.
            api.ActionCallback = (FuncResult<LockItemInfo> ret) =>
            {
                result = ret;
                mre.Set();
            };
            api.SendRequestToServer();
            // Waits with no timeout. result is pre-set, so the status check below never meets
            // null.
            mre.WaitOne();
            if (result.status == 1 && times < maxAccessCount)
            {
                string username = Singleton<WebDAVSystem>.Instance.CurrentCustomer.Username;
                string pwd = Singleton<WebDAVSystem>.Instance.CurrentCustomer.Password;
                Logon(username, pwd, true);
                return APIEditLockUnlockFile(action, objPath, lockType, lockScope, timeoutInSec, share, permission, times + 1);
            }
            return result;
        }
        #endregion

        #region share / drop box / contacts api
        /// <summary>
        /// Runs the API call that makeApi builds and waits for its result; on status 1 (session
        /// expired) it logs on again and repeats, up to maxAccessCount times. No answer in time gives
        /// a failed result.
        /// </summary>
        private FuncResult<T> RunAPISync<T>(Func<APIBase<T>> makeApi, int times = 0)
        {
            FuncResult<T> result = null;
            ManualResetEvent mre = new ManualResetEvent(false);
            // makeApi is called on every attempt, so each retry sends a fresh request object.
            APIBase<T> api = makeApi();
            api.ActionCallback += (exeResult) =>
            {
                result = exeResult;
                mre.Set();
            };
            api.SendRequestToServer();
            mre.WaitOne(15000);
            if (result != null && result.status == 1 && times < maxAccessCount)
            {
                string username = Singleton<WebDAVSystem>.Instance.CurrentCustomer.Username;
                string pwd = Singleton<WebDAVSystem>.Instance.CurrentCustomer.Password;
                Logon(username, pwd, true);
                return RunAPISync(makeApi, times + 1);
            }
            // A timeout yields a failed result with the network-error text instead of null.
            return result ?? new FuncResult<T> { Result = false, Description = DictUtil.GetResource("API.Network.Error") };
        }

        /// <summary>A quick link to path (URL-encoded); ObjValue.ShareURL is the link.</summary>
        public FuncResult<ShareListDetail> CreateALink(string path)
        {
            return RunAPISync(() => new APICreateALink(path));
        }

        /// <summary>Makes the folder path a file drop box; ObjValue is its link.</summary>
        public FuncResult<string> CreateFileDropBox(string path)
        {
            return RunAPISync(() => new APICreateFileDropBox(path));
        }

        /// <summary>Saves a share (ShareID 0: a new one); ObjValue is the share's ID.</summary>
        public FuncResult<int> EditShare(ShareListDetail shareListDetail)
        {
            return RunAPISync(() => new APIEditShare(shareListDetail));
        }

        /// <summary>
        /// Lists drop-box paths under parentPath for customerID, with the same retry and timeout
        /// rules as RunAPISync.
        /// </summary>
        public FuncResult<List<DropBoxPathInfo>> GetDropBoxPathList(string parentPath, long customerID)
        {
            return RunAPISync(() => new APIGetDropBoxPathList(parentPath, customerID));
        }

        /// <summary>
        /// Follows RunAPISync, so a timeout gives a failed result rather than null.
        /// </summary>
        public FuncResult<ObjItemBase> GetFileDetail(string path)
        {
            return RunAPISync(() => new APIGetFileDetail(path));
        }

        /// <summary>
        /// Sends path unchanged, unlike APIGetFolderDetail, which first drops a trailing slash. A
        /// timeout gives a failed result rather than null.
        /// </summary>
        public FuncResult<ObjItemBase> GetFolderDetail(string path)
        {
            return RunAPISync(() => new APIGetFolderDetail(path));
        }

        /// <summary>The members of the group account of the session sessionID.</summary>
        public FuncResult<List<GroupMemberInfo>> APIGetGroupMemberList(string sessionID)
        {
            return RunAPISync(() => new APIGetGroupMembers(sessionID));
        }

        public FuncResult<List<ContactGroupInfo>> APIGetContactsGroupNames()
        {
            return RunAPISync(() => new APIGetContactsGroup());
        }

        public FuncResult<List<ContactInfo>> GetContactsByGroup(long groupID)
        {
            return RunAPISync(() => new APIGetContactsByGroup(groupID));
        }
        #endregion
    }
}
