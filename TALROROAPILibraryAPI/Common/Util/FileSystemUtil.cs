using System;
using System.IO;

namespace TALRORO.Common.Util
{
    /// <summary>Path helpers for cloud paths (backslashes) and local files.</summary>
    public static class FileSystemUtil
    {
        /// <summary>The parent of a cloud or local path: "\a\b" gives "\a", "\a" gives "\"; "" for the root.</summary>
        public static string GetParnetFolderPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }
            string trimmed = path.Replace('/', '\\').TrimEnd('\\');
            int pos = trimmed.LastIndexOf('\\');
            if (pos < 0)
            {
                return string.Empty;
            }
            return pos == 0 ? "\\" : trimmed.Substring(0, pos);
        }

        /// <summary>The last part of a path with either kind of slash.</summary>
        public static string GetFileNameFromPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }
            string trimmed = path.Replace('/', '\\').TrimEnd('\\');
            return trimmed.Substring(trimmed.LastIndexOf('\\') + 1);
        }

        /// <summary>The folder of the running program.</summary>
        public static string GetAppInstallationPath()
        {
            return AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
        }

        /// <summary>Deletes a file if it is there, read-only or not; false when it could not be deleted.</summary>
        public static bool DeleteFile(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.SetAttributes(path, FileAttributes.Normal);
                    File.Delete(path);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogUtil.LogError("DeleteFile " + path + ": " + ex.Message);
                return false;
            }
        }
    }
}
