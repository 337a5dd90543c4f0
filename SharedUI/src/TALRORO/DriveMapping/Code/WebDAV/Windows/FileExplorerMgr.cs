using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using TALRORO.Common.Util;

namespace TALRORO.DriveMapping.Code.WebDAV.Windows
{
    /// <summary>
    /// Opens folders in the file manager and tells Explorer to re-read folders of the mapped
    /// drives. Explorer is Windows only: off Windows a refresh does nothing, and a folder is handed
    /// to the desktop's opener (xdg-open, or open on macOS).
    /// </summary>
    public static class FileExplorerMgr
    {
        const uint SHCNE_UPDATEDIR = 0x00001000;
        const uint SHCNE_UPDATEITEM = 0x00002000;
        const uint SHCNF_PATHW = 0x0005;
        const uint SHCNF_FLUSHNOWAIT = 0x3000;

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        static extern void SHChangeNotify(uint wEventId, uint uFlags, string dwItem1, IntPtr dwItem2);

        /// <summary>
        /// Refreshes "This PC", so new or removed drive letters show.
        /// </summary>
        public static void RefreshThisPC()
        {
            if (!OperatingSystem.IsWindows())
            {
                return;
            }
            try
            {
                ShellRefresh.RefreshThisPC();
            }
            catch (Exception ex)
            {
                LogUtil.LogError("RefreshThisPC: " + ex.Message);
            }
        }

        public static void OpenFolder(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            try
            {
                ProcessStartInfo psi;
                if (OperatingSystem.IsWindows())
                {
                    psi = new ProcessStartInfo("explorer.exe");
                }
                else if (OperatingSystem.IsMacOS())
                {
                    psi = new ProcessStartInfo("open");
                }
                else
                {
                    psi = new ProcessStartInfo("xdg-open");
                }
                psi.ArgumentList.Add(path);
                psi.UseShellExecute = false;
                Process.Start(psi);
            }
            catch (Exception ex)
            {
                LogUtil.LogError("Open folder " + path + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Makes Explorer re-read a local folder, or the item and its parent folder when path is
        /// not a folder. False when path is empty or the shell call fails.
        /// </summary>
        public static bool RefreshItem(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            if (!OperatingSystem.IsWindows())
            {
                return true;
            }
            try
            {
                if (Directory.Exists(path))
                {
                    SHChangeNotify(SHCNE_UPDATEDIR, SHCNF_PATHW | SHCNF_FLUSHNOWAIT, path, IntPtr.Zero);
                }
                else
                {
                    SHChangeNotify(SHCNE_UPDATEITEM, SHCNF_PATHW | SHCNF_FLUSHNOWAIT, path, IntPtr.Zero);
                    string parent = Path.GetDirectoryName(path);
                    if (!string.IsNullOrEmpty(parent))
                    {
                        SHChangeNotify(SHCNE_UPDATEDIR, SHCNF_PATHW | SHCNF_FLUSHNOWAIT, parent, IntPtr.Zero);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                LogUtil.LogError("Refresh " + path + ": " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Refreshes every open Explorer window.
        /// </summary>
        public static void RefreshAllOpenedExplorer()
        {
            if (!OperatingSystem.IsWindows())
            {
                return;
            }
            ForEachExplorerWindow(window => window.Refresh());
        }

        /// <summary>
        /// Local folders the proxy reports as changed. They are refreshed together, once each, by
        /// AutoRefreshExplorerMgr.IteratorRefreshFromProxyDict.
        /// </summary>
        public static void RefreshItemsFromProxy(List<string> paths)
        {
            if (paths == null || paths.Count == 0)
            {
                return;
            }
            AutoRefreshExplorerMgr.AddRefreshFromProxy(paths);
        }

        /// <summary>
        /// The local folders shown in the open Explorer windows (Windows only).
        /// </summary>
        internal static List<string> GetOpenedExplorerPaths()
        {
            List<string> paths = new List<string>();
            if (!OperatingSystem.IsWindows())
            {
                return paths;
            }
            ForEachExplorerWindow(window =>
            {
                string url = window.LocationURL;
                if (!string.IsNullOrEmpty(url) && Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && uri.IsFile)
                {
                    paths.Add(uri.LocalPath);
                }
            });
            return paths;
        }

        /// <summary>
        /// Runs action on each window of the shell (Shell.Application COM object).
        /// </summary>
        private static void ForEachExplorerWindow(Action<dynamic> action)
        {
            try
            {
                Type shellType = Type.GetTypeFromProgID("Shell.Application");
                if (shellType == null)
                {
                    return;
                }
                dynamic shell = Activator.CreateInstance(shellType);
                try
                {
                    foreach (dynamic window in shell.Windows())
                    {
                        try
                        {
                            action(window);
                        }
                        catch (Exception ex)
                        {
                            LogUtil.LogError("Explorer window: " + ex.Message);
                        }
                    }
                }
                finally
                {
                    Marshal.FinalReleaseComObject(shell);
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError("Explorer windows: " + ex.Message);
            }
        }
    }
}
