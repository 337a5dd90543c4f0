using System;
using TALRORO.WindowsPhoneDataEntities.MOD;

namespace TALRORO.Common
{
    /// <summary>
    /// Process-wide state of a signed-in client: the cloud host, the session and the customer.
    /// StartApp sets the host once at program start; a log-on may move it.
    /// </summary>
    public class WellaNoSystem
    {
        private static readonly WellaNoSystem _instance = new WellaNoSystem();

        public static WellaNoSystem Instance
        {
            get { return _instance; }
        }

        public string Host { get; set; }
        public string SessionID { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public string SrcID { get; set; }
        public string AppID { get; private set; }
        public bool IsShuttingDown { get; set; }
        public bool NeedAuthentication { get; set; }
        public bool UseTransTestLog { get; set; }
        public ICustomers Customer { get; set; }
        public string DeviceName { get; set; } = Environment.MachineName;

        /// <summary>The host with its scheme, e.g. https://www.wellano.example.</summary>
        public string UrlBase
        {
            get { return GetPrexHost(Host); }
        }

        /// <summary>
        /// Sets the session, host, application and source ids. isHttps chooses the scheme of UrlBase;
        /// enableLog turns the log on or off.
        /// </summary>
        public void StartApp(string sessionID, string host, string appID, string srcID, bool isHttps, bool enableLog)
        {
            SessionID = sessionID;
            Host = host;
            AppID = appID;
            SrcID = srcID;
            _isHttps = isHttps;
            TALRORO.Common.Util.LogUtil.IsEnabled = enableLog;
        }

        private bool _isHttps = true;

        /// <summary>host with the scheme in front; a host that already has one is returned as it is.</summary>
        public string GetPrexHost(string host)
        {
            if (string.IsNullOrEmpty(host) || host.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || host.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                return host;
            }
            return (_isHttps ? "https://" : "http://") + host;
        }

        /// <summary>A page of the web site, opened signed in with this session.</summary>
        public string GetAutoLogonUrl(string relativeUrl)
        {
            return UrlBase + "/secure/autologon.aspx?sesID=" + SessionID + "&gotoURL=" + Uri.EscapeDataString(relativeUrl);
        }

        /// <summary>The web page where the signed-in customer deletes the account.</summary>
        public string GetDeleteAccount()
        {
            return GetAutoLogonUrl("/secure/deleteaccount.aspx");
        }
    }
}
