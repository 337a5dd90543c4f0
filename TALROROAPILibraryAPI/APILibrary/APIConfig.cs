using System;

namespace TALRORO.APILibrary
{
    /// <summary>Values every API request sends about the client.</summary>
    public static class APIConfig
    {
        /// <summary>The .NET runtime version, sent as the x-dotnetversion header.</summary>
        public static string XDotNetVersion
        {
            get { return Environment.Version.ToString(); }
        }
    }
}
