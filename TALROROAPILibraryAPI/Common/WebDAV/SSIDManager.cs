using System;
using System.Diagnostics;

namespace TALRORO.Common.WebDAV
{
    /// <summary>
    /// The number of this window session, used as the second byte of the client's loopback
    /// addresses (127.&lt;ssid&gt;...) and in the settings file name. Off Windows there is one session, 0.
    /// </summary>
    public static class SSIDManager
    {
        public static string WindowSSID
        {
            get
            {
                return OperatingSystem.IsWindows() ? Process.GetCurrentProcess().SessionId.ToString() : "0";
            }
        }
    }
}
