using System;
using System.Windows;
using System.Runtime.InteropServices;

namespace TALRORO.DriveMapping.Code.WebDAV.Windows
{
    /// <summary>
    /// Static helpers that send shell change notifications for "This PC" and for drive roots.
    /// </summary>
    public class ShellRefresh
    {
        const uint SHCNE_UPDATEDIR = 0x00001000;
        const uint SHCNE_UPDATEITEM = 0x00002000;
        /// <summary>
        /// IDLIST means the item arguments are PIDLs, not path strings.
        /// </summary>
        const uint SHCNF_IDLIST = 0x0000;
        const uint SHCNF_FLUSH = 0x1000;
        const int CSIDL_DRIVES = 17;

        [DllImport("shell32.dll")]
        static extern int SHGetFolderLocation(IntPtr hwndOwner, int nFolder, IntPtr hToken, uint dwReserved, out IntPtr ppidl);
        [DllImport("shell32.dll")]
        static extern void SHChangeNotify(uint wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);
        [DllImport("ole32.dll")]
        static extern void CoTaskMemFree(IntPtr pv);
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        static extern int SHParseDisplayName(string pszName, IntPtr pbc, out IntPtr ppidl, uint sfgaoIn, out uint psfgaoOut);

        /// <summary>
        /// 一次性刷新“此电脑”根视图：触发 UPDATEDIR(4096) + UPDATEITEM(8192)
        /// </summary>
        public static void RefreshThisPC()
        {
            IntPtr pidl = IntPtr.Zero;
            try {
                // A result of 0 is S_OK. The shell allocates pidl, so it must be released with
                // CoTaskMemFree.
                int hr = SHGetFolderLocation(IntPtr.Zero, CSIDL_DRIVES, IntPtr.Zero, 0, out pidl);
                if (hr == 0 && pidl != IntPtr.Zero) {
                    SHChangeNotify(SHCNE_UPDATEDIR, SHCNF_IDLIST, pidl, IntPtr.Zero);
                    SHChangeNotify(SHCNE_UPDATEITEM, SHCNF_IDLIST, pidl, IntPtr.Zero);
                }
            } finally {
                // The release runs in finally, so it happens even if a notify call throws.
                if (pidl != IntPtr.Zero) CoTaskMemFree(pidl);
            }
        }

        /// <summary>
        /// 刷新“此电脑”，再刷新单个盘符条目（比如 "Z:"），最后再刷新“此电脑”
        /// </summary>
        public static void RefreshDrive(string driveLetter)
        {
            IntPtr pidlDrives = IntPtr.Zero, pidlSpec = IntPtr.Zero;
            try {
                // ① 先刷新“这台电脑”
                int hr = SHGetFolderLocation(IntPtr.Zero, CSIDL_DRIVES, IntPtr.Zero, 0, out pidlDrives);
                if (hr == 0 && pidlDrives != IntPtr.Zero)
                    SHChangeNotify(SHCNE_UPDATEDIR, SHCNF_IDLIST, pidlDrives, IntPtr.Zero);

                // ② 构造盘符入口的规范路径形式，如 "Z:\"
                string canonRoot = driveLetter.TrimEnd('\\') + "\\";
                // "Z:" and "Z:\" both become "Z:\" here. If parsing fails, only the item update is
                // skipped.
                hr = SHParseDisplayName(canonRoot, IntPtr.Zero, out pidlSpec, 0, out _);
                if (hr == 0 && pidlSpec != IntPtr.Zero) {
                    SHChangeNotify(SHCNE_UPDATEITEM, SHCNF_IDLIST, pidlSpec, IntPtr.Zero);
                }

                // This check looks at the pointer alone, so the second directory refresh runs
                // whenever the first lookup returned a PIDL.
                if (pidlDrives != IntPtr.Zero) {
                    SHChangeNotify(SHCNE_UPDATEDIR, SHCNF_IDLIST, pidlDrives, IntPtr.Zero);
                }
            } finally {
                // Each PIDL is freed on its own, because either lookup may have failed.
                if (pidlSpec != IntPtr.Zero) CoTaskMemFree(pidlSpec);
                if (pidlDrives != IntPtr.Zero) CoTaskMemFree(pidlDrives);
            }
        }
    }
}
