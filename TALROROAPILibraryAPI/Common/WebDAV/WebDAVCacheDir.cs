using System;
using System.IO;

namespace TALRORO.Common.WebDAV
{
    /// <summary>
    /// The default cache root of the drive client and its proxy (the setting CachePathRoot, where
    /// set, overrides it): the drive records (Data), logs and upload copies live under it. Windows
    /// keeps it in the machine-wide program data, which the proxy service shares; elsewhere it is
    /// in the user's local data.
    /// </summary>
    public static class WebDAVCacheDir
    {
        public static string GetCacheRootPath()
        {
            Environment.SpecialFolder folder = OperatingSystem.IsWindows() ? Environment.SpecialFolder.CommonApplicationData : Environment.SpecialFolder.LocalApplicationData;
            string root = Path.Combine(Environment.GetFolderPath(folder, Environment.SpecialFolderOption.Create), "WellaNo", "CloudDrive", "WebDAVCache");
            try
            {
                Directory.CreateDirectory(root);
            }
            catch (Exception ex)
            {
                Util.LogUtil.LogError("GetCacheRootPath " + root + ": " + ex.Message);
            }
            return root;
        }
    }
}
