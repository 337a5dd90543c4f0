using System;
using System.Reflection;

namespace TALRORO.Common.APIUtil
{
    /// <summary>The User-Agent that every API request sends; the program sets its name at start.</summary>
    public static class APIConfigBase
    {
        public static string UserAgent { get; set; } = "WellaNo";

        /// <summary>" v" and the version of the program's entry assembly.</summary>
        public static string UserAgentVersion
        {
            get
            {
                Version version = (Assembly.GetEntryAssembly() ?? typeof(APIConfigBase).Assembly).GetName().Version;
                return " v" + version;
            }
        }
    }
}
