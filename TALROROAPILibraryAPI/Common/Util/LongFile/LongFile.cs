using System;
using System.IO;

namespace TALRORO.Common.Util.LongFile
{
    /// <summary>
    /// File calls for paths of any length. On Windows a long absolute path gets the "\\?\" prefix
    /// (or "\\?\UNC\" for a share), which lifts the 260-character limit; elsewhere paths are used as they are.
    /// </summary>
    public static class LongFile
    {
        private const int MaxShortPath = 248;

        public static bool Exists(string path)
        {
            return File.Exists(ToLongPath(path));
        }

        public static void Move(string sourcePath, string destPath)
        {
            File.Move(ToLongPath(sourcePath), ToLongPath(destPath));
        }

        internal static string ToLongPath(string path)
        {
            if (!OperatingSystem.IsWindows() || string.IsNullOrEmpty(path) || path.Length < MaxShortPath || path.StartsWith(@"\\?\"))
            {
                return path;
            }
            if (path.StartsWith(@"\\"))
            {
                return @"\\?\UNC\" + path.Substring(2);
            }
            return Path.IsPathRooted(path) ? @"\\?\" + Path.GetFullPath(path) : path;
        }
    }

    /// <summary>Directory calls for paths of any length (see LongFile).</summary>
    public static class LongDirectory
    {
        public static void CreateDirectory(string path)
        {
            Directory.CreateDirectory(LongFile.ToLongPath(path));
        }

        public static void Move(string sourcePath, string destPath)
        {
            Directory.Move(LongFile.ToLongPath(sourcePath), LongFile.ToLongPath(destPath));
        }
    }
}
