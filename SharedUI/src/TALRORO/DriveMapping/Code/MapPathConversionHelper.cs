using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TALRORO.Common.Util;
using DirInfo = TALRORO.DriveMapping.Code.WebDAV.DirInfo;

namespace TALRORO.DriveMapping.Code
{
    /// <summary>
    /// Converts between cloud paths and the local paths of mapped drives. Cloud paths use
    /// backslashes: "\Docs\a.txt" lies in the storage, "\\Team\a.txt" in the share "Team", and "\\"
    /// is the share root. A drive mapped to the storage root "\" shows the share root as its folder
    /// "WellaNoShare", so "\WellaNoShare\Team" is the mapped form of "\\Team".
    /// </summary>
    public static class MapPathConversionHelper
    {
        private const string ShareFolderName = "WellaNoShare";
        private const string ShareRoot = "\\\\";

        /// <summary>The connected drives of the drive record; null when it can't be read (no customer logged on).</summary>
        public static List<DirInfo> GetMappedDrives()
        {
            try
            {
                return XMLHelper.ReadXML("").Where(d => d.isEnabled && !string.IsNullOrEmpty(d.driveLetter)).ToList();
            }
            catch (Exception ex)
            {
                LogUtil.LogError("GetMappedDrives: " + ex.Message);
                return null;
            }
        }

        /// <summary>True for a path in a share: it starts with two backslashes ("\\" itself included).</summary>
        public static bool IsCloudSharePath(string cloudPath)
        {
            return !string.IsNullOrEmpty(cloudPath) && cloudPath.Replace('/', '\\').StartsWith(ShareRoot);
        }

        /// <summary>The share root "\\" and the share names just below it ("\\Team"), which hold no files of their own.</summary>
        public static bool IsVirtualFolder(string cloudPath)
        {
            if (!IsCloudSharePath(cloudPath))
            {
                return false;
            }
            string rest = cloudPath.Replace('/', '\\').Substring(2).Trim('\\');
            return rest.IndexOf('\\') < 0;
        }

        /// <summary>
        /// The local folder serverPath is converted against on a drive mapped to the storage root at
        /// localPath: its "WellaNoShare" folder for a share path, localPath itself otherwise.
        /// </summary>
        public static string GetShareLocalPath(string serverPath, string localPath)
        {
            return IsCloudSharePath(serverPath) ? CombineLocalPath(localPath, ShareFolderName) : localPath;
        }

        /// <summary>
        /// The local path of serverPath on a drive whose cloud folder cloudRoot is shown at localRoot;
        /// "" when serverPath lies outside cloudRoot. "\Docs\a.txt" with "\Docs" at "X:\" gives "X:\a.txt".
        /// </summary>
        public static string ConvertCloudPathToMappedLocalPath(string serverPath, string cloudRoot, string localRoot)
        {
            if (string.IsNullOrEmpty(serverPath) || string.IsNullOrEmpty(localRoot))
            {
                return string.Empty;
            }
            string path = serverPath.Replace('/', '\\');
            string root = ConvertMappedCloudPathToRealCloudPath(string.IsNullOrEmpty(cloudRoot) ? "\\" : cloudRoot);
            string relative;
            if (root == "\\" || root == ShareRoot)
            {
                if (!path.StartsWith(root))
                {
                    return string.Empty;
                }
                relative = path.Substring(root.Length);
            }
            else
            {
                root = root.TrimEnd('\\');
                if (path.Equals(root, StringComparison.OrdinalIgnoreCase))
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
            }
            return CombineLocalPath(localRoot, relative);
        }

        /// <summary>"\WellaNoShare\Team\a" gives "\\Team\a"; other paths only get backslashes.</summary>
        public static string ConvertMappedCloudPathToRealCloudPath(string mappedCloudPath)
        {
            if (string.IsNullOrEmpty(mappedCloudPath))
            {
                return mappedCloudPath;
            }
            string path = mappedCloudPath.Replace('/', '\\');
            string prefix = "\\" + ShareFolderName;
            if (path.Equals(prefix, StringComparison.OrdinalIgnoreCase) || path.Equals(prefix + "\\", StringComparison.OrdinalIgnoreCase))
            {
                return ShareRoot;
            }
            if (path.StartsWith(prefix + "\\", StringComparison.OrdinalIgnoreCase))
            {
                return ShareRoot + path.Substring(prefix.Length + 1);
            }
            return path;
        }

        /// <summary>
        /// The cloud path of a local path on a mapped drive ("X:\a" on a drive of "\Docs" gives
        /// "\Docs\a"); "" when no mapped drive holds it.
        /// </summary>
        public static string ConvertLocalPathToCloudPath(string localPath)
        {
            string drive = GetDriveFromPath(localPath);
            if (string.IsNullOrEmpty(drive))
            {
                return string.Empty;
            }
            DirInfo dir = GetMappedDrives()?.FirstOrDefault(d => string.Equals(d.driveLetter + ":", drive, StringComparison.OrdinalIgnoreCase));
            if (dir == null)
            {
                return string.Empty;
            }
            string root = ConvertMappedCloudPathToRealCloudPath(dir.cloudPath);
            string[] parts = ParsePath(localPath).Skip(1).ToArray();
            if (root == "\\" && parts.Length > 0 && string.Equals(parts[0], ShareFolderName, StringComparison.OrdinalIgnoreCase))
            {
                root = ShareRoot;
                parts = parts.Skip(1).ToArray();
            }
            return CombineCloudPath(root, string.Join("\\", parts));
        }

        /// <summary>
        /// The local path of a proxy notice's path pair "cloud path|local path": the local path when
        /// its drive is mapped, else the cloud path on the first mapped drive that holds it; "" when none does.
        /// </summary>
        public static string GetLocalPathFromMapList(string cloudPath, string localPath)
        {
            List<DirInfo> drives = GetMappedDrives();
            if (drives == null)
            {
                return string.Empty;
            }
            string drive = GetDriveFromPath(localPath);
            if (!string.IsNullOrEmpty(drive) && drives.Any(d => string.Equals(d.driveLetter + ":", drive, StringComparison.OrdinalIgnoreCase)))
            {
                return localPath;
            }
            foreach (DirInfo dir in drives)
            {
                string drivePath = GetDrivePathFromDriveLetter(dir.driveLetter);
                string root = ConvertMappedCloudPathToRealCloudPath(dir.cloudPath);
                string converted = ConvertCloudPathToMappedLocalPath(cloudPath, root, root == "\\" ? GetShareLocalPath(cloudPath, drivePath) : drivePath);
                if (!string.IsNullOrEmpty(converted))
                {
                    return converted;
                }
            }
            return string.Empty;
        }

        /// <summary>True when path is the folder currentPath itself (case and trailing separators ignored).</summary>
        public static bool InCurrentPath(string path, string currentPath)
        {
            if (path == null || currentPath == null)
            {
                return false;
            }
            return string.Equals(path.TrimEnd('\\', '/'), currentPath.TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>"X" gives "X:\".</summary>
        public static string GetDrivePathFromDriveLetter(string driveLetter)
        {
            if (string.IsNullOrEmpty(driveLetter))
            {
                return string.Empty;
            }
            return driveLetter.TrimEnd('\\', ':') + ":\\";
        }

        /// <summary>The drive of a local path, e.g. "X:"; "" when it has none.</summary>
        public static string GetDriveFromPath(string path)
        {
            if (string.IsNullOrEmpty(path) || path.Length < 2 || path[1] != ':' || !char.IsLetter(path[0]))
            {
                return string.Empty;
            }
            return path.Substring(0, 2);
        }

        /// <summary>The parts of a path, the drive first: "X:\a\b" gives "X:", "a", "b".</summary>
        public static string[] ParsePath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return new string[0];
            }
            return path.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>A cloud folder and a path below it (either slash) joined with one backslash.</summary>
        public static string CombineCloudPath(string cloudPath, string subPath)
        {
            string root = (cloudPath ?? string.Empty).Replace('/', '\\');
            string child = (subPath ?? string.Empty).Replace('/', '\\').Trim('\\');
            if (child.Length == 0)
            {
                return root;
            }
            if (root == "\\" || root == ShareRoot)
            {
                return root + child;
            }
            return root.TrimEnd('\\') + "\\" + child;
        }

        private static string CombineLocalPath(string localRoot, string relative)
        {
            string child = (relative ?? string.Empty).Trim('\\');
            if (child.Length == 0)
            {
                return localRoot;
            }
            return localRoot.TrimEnd('\\') + "\\" + child;
        }
    }
}
