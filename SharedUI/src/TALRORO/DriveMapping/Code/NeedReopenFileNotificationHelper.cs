using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using TALRORO.Common.Util;
using TALRORO.DriveMapping.Code.WebDAV;

namespace TALRORO.DriveMapping.Code
{
    /// <summary>
    /// Helps the "file changed in the cloud, reopen it" notice: remembers who holds the lock of a
    /// file, and turns local paths on mapped drives into cloud paths and back.
    /// </summary>
    public static class NeedReopenFileNotificationHelper
    {
        public static readonly ReopenNotification reopenNotification = new ReopenNotification();
    }

    public class ReopenNotification
    {
        private readonly Dictionary<string, string> _lockBy = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly object _lock = new object();

        /// <summary>
        /// False while a reopen dialog is pending.
        /// </summary>
        public bool IsShowMessage { get; set; } = true;

        /// <summary>
        /// Records the user who locked the file at path; a later record replaces it.
        /// </summary>
        public void AddOrModify(string path, string lockBy)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            lock (_lock)
            {
                _lockBy[path] = lockBy ?? string.Empty;
            }
        }

        /// <summary>
        /// The user recorded for path, or "" when none is.
        /// </summary>
        public string GetLockBy(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }
            lock (_lock)
            {
                return _lockBy.TryGetValue(path, out string lockBy) ? lockBy : string.Empty;
            }
        }

        public void Remove(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            lock (_lock)
            {
                _lockBy.Remove(path);
            }
        }

        /// <summary>
        /// Cloud path of a local path on a mapped drive, written as given (for a name that may
        /// not exist yet). Null when the drive letter is not mapped.
        /// </summary>
        public string ConvertLocalPathtToServerPathKeepCase(string localPath)
        {
            return ProxyServer.ConvertLocalPathToProxyPath(localPath);
        }

        /// <summary>
        /// Cloud path of an existing local path on a mapped drive, after short (8.3) names are
        /// resolved to the long names the file system holds. Null when the drive is not mapped.
        /// </summary>
        public string ConvertLocalPathToServerPathResolved(string localPath)
        {
            return ProxyServer.ConvertLocalPathToProxyPath(GetLongPath(localPath));
        }

        /// <summary>
        /// The long form of a local path that may hold short (8.3) names. The file system is asked
        /// first; otherwise the path is rebuilt from its drive letter and cloudPath. Returns
        /// localPath when neither gives a path.
        /// </summary>
        public string RestoreShortLocalPathToLongPath(string localPath, string cloudPath)
        {
            if (string.IsNullOrEmpty(localPath))
            {
                return string.Empty;
            }
            string longPath = GetLongPath(localPath);
            if (!string.Equals(longPath, localPath, StringComparison.Ordinal) || localPath.IndexOf('~') < 0)
            {
                return longPath;
            }
            string rebuilt = ConvertServerPathToLocalPath(localPath.Substring(0, 1), cloudPath);
            return string.IsNullOrEmpty(rebuilt) ? localPath : rebuilt;
        }

        /// <summary>
        /// Local path on drive driveLetter of cloudPath, from the drive's mapped cloud folder;
        /// "" when the drive is not mapped or cloudPath lies outside its folder.
        /// </summary>
        private static string ConvertServerPathToLocalPath(string driveLetter, string cloudPath)
        {
            if (string.IsNullOrEmpty(cloudPath))
            {
                return string.Empty;
            }
            try
            {
                string path = cloudPath.Replace('/', '\\');
                foreach (DirInfo dir in XMLHelper.ReadXML(""))
                {
                    if (string.Compare(dir.driveLetter, driveLetter, true) != 0)
                    {
                        continue;
                    }
                    string root = (dir.cloudPath ?? string.Empty).ConvertWellanoShareToRealSharePath().RemovePathBackslash();
                    string relative;
                    if (string.IsNullOrEmpty(root) || root == "\\" || root == "\\\\")
                    {
                        relative = path.TrimStart('\\');
                    }
                    else if (path.Equals(root, StringComparison.OrdinalIgnoreCase))
                    {
                        relative = string.Empty;
                    }
                    else if (path.StartsWith(root + "\\", StringComparison.OrdinalIgnoreCase))
                    {
                        relative = path.Substring(root.Length + 1);
                    }
                    else
                    {
                        return string.Empty;
                    }
                    return dir.driveLetter + ":\\" + relative;
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex.Message + "---" + ex.StackTrace);
            }
            return string.Empty;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern uint GetLongPathName(string lpszShortPath, StringBuilder lpszLongPath, uint cchBuffer);

        /// <summary>
        /// On Windows the long form of an existing path; the path itself otherwise.
        /// </summary>
        private static string GetLongPath(string path)
        {
            if (string.IsNullOrEmpty(path) || !OperatingSystem.IsWindows() || (!File.Exists(path) && !Directory.Exists(path)))
            {
                return path;
            }
            StringBuilder buffer = new StringBuilder(1024);
            uint length = GetLongPathName(path, buffer, (uint)buffer.Capacity);
            if (length > buffer.Capacity)
            {
                buffer = new StringBuilder((int)length);
                length = GetLongPathName(path, buffer, (uint)buffer.Capacity);
            }
            return length == 0 ? path : buffer.ToString();
        }
    }
}
