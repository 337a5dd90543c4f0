using System.Diagnostics;

namespace TALRORO.Common.Util
{
    public static class BrowserUtil
    {
        /// <summary>Opens url in the system's browser.</summary>
        public static void EVROVIAOpenUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
                return;
            try
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (System.Exception ex)
            {
                LogUtil.LogError("EVROVIAOpenUrl " + url + ": " + ex.Message);
            }
        }
    }
}
