using System;

namespace TALRORO.DriveMapping.Code
{
    /// <summary>
    /// Build-time facts of the client and the hosts it talks to. The API host is a setting: the
    /// environment variable CLOUDDRIVE_API_URL (e.g. http://127.0.0.1:5080) replaces the default.
    /// </summary>
    public static class Config
    {
        public const string DefaultSecureUrlBase = "https://www.wellano.com";

        public static string Version
        {
            get { return typeof(Config).Assembly.GetName().Version.ToString(); }
        }

        public static string SecureUrlBase
        {
            get { return Environment.GetEnvironmentVariable("CLOUDDRIVE_API_URL") ?? DefaultSecureUrlBase; }
        }

        /// <summary>The host the program starts with: the API host's when CLOUDDRIVE_API_URL is set.</summary>
        public static string StartHost
        {
            get { return Environment.GetEnvironmentVariable("CLOUDDRIVE_API_URL") != null ? new Uri(SecureUrlBase).Authority : "www.wellano.example"; }
        }

        public static bool IsHttps
        {
            get { return SecureUrlBase.StartsWith("https", StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>The host that answers which reseller this client belongs to.</summary>
        public static string BasicHostSelviria
        {
            get { return new Uri(SecureUrlBase).Authority; }
        }

        public static bool IsResellerVersion
        {
            get { return false; }
        }

        /// <summary>True when the API host is not the default one (a test or local host).</summary>
        public static bool IsTestHost
        {
            get { return SecureUrlBase != DefaultSecureUrlBase; }
        }
    }
}
