using System;
using System.IO;

namespace WebDAVProxyCore.Util
{
    /// <summary>
    /// Path helpers shared by the proxy and the client. Cloud paths use backslashes ("\Docs\a.txt",
    /// shares "\\user\share"); local paths keep the separator they have. A path's parent and name
    /// are taken after trailing separators are dropped.
    /// </summary>
    public static class Utility
    {
        private static readonly char[] Separators = { '\\', '/' };

        /// <summary>path escaped for a URL query value ('\' and '/' included); null or "" stays as it is.</summary>
        public static string EncodingURLPath(string path)
        {
            return string.IsNullOrEmpty(path) ? path : Uri.EscapeDataString(path);
        }

        /// <summary>The reverse of EncodingURLPath; null or "" stays as it is.</summary>
        public static string DecodingURLPath(string path)
        {
            return string.IsNullOrEmpty(path) ? path : Uri.UnescapeDataString(path);
        }

        /// <summary>
        /// The text before the last separator: "\A\B" gives "\A", "\A" gives "\", "\\user" gives
        /// "\\", a name without separator gives "". A trailing separator counts as the last one.
        /// </summary>
        public static string GetParentPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }
            int pos = path.LastIndexOfAny(Separators);
            if (pos < 0)
            {
                return string.Empty;
            }
            string parent = path.Substring(0, pos);
            // The root ("\", or "\\" of the shares) is its own parent's text.
            return parent.TrimStart(Separators).Length == 0 ? path.Substring(0, pos + 1) : parent;
        }

        /// <summary>GetParentPath of path without its trailing separators: "\A\B\" gives "\A", "C:\M\a.txt" gives "C:\M".</summary>
        public static string GetParentPathNormalized(string path)
        {
            return GetParentPath(TrimEndSeparators(path));
        }

        /// <summary>The last segment of path: "\A\B\" and "C:\A\B" give "B".</summary>
        public static string GetThisName(string path)
        {
            string trimmed = TrimEndSeparators(path);
            return trimmed.Substring(trimmed.LastIndexOfAny(Separators) + 1);
        }

        /// <summary>
        /// parent and child joined by one separator: '/' when parent uses only '/', else '\'.
        /// An empty part gives the other one.
        /// </summary>
        public static string CombinePath(string parent, string child)
        {
            if (string.IsNullOrEmpty(parent))
            {
                return child ?? string.Empty;
            }
            if (string.IsNullOrEmpty(child))
            {
                return parent;
            }
            char separator = parent.IndexOf('/') >= 0 && parent.IndexOf('\\') < 0 ? '/' : '\\';
            return parent.TrimEnd(Separators) + separator + child.TrimStart(Separators);
        }

        /// <summary>
        /// The part of path below basePath (compared without case), without a leading separator:
        /// "\Docs\A\b.txt" below "\Docs" gives "A\b.txt". "" when path is basePath or not below it.
        /// </summary>
        public static string SubPath(string path, string basePath)
        {
            if (string.IsNullOrEmpty(path) || basePath == null || !path.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                return string.Empty;
            }
            return path.Substring(basePath.Length).TrimStart(Separators);
        }

        /// <summary>A name with an extension ("a.txt") is a file; "Docs" is a folder.</summary>
        public static bool isFile(string name)
        {
            return !string.IsNullOrEmpty(Path.GetExtension(GetThisName(name ?? string.Empty)));
        }

        /// <summary>
        /// A drive setting's remote path ("/Docs/", "\\user\share") as the client's cloud path: one
        /// leading backslash (two for a share), backslashes, no trailing one.
        /// </summary>
        public static string ConvertWellaNoSharePathToShortPath(string remotePath)
        {
            return TALRORO.Common.Util.StringUtil.FormatPath(remotePath).Replace('/', '\\');
        }

        private static string TrimEndSeparators(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }
            string trimmed = path.TrimEnd(Separators);
            // A root ("\" or "\\") keeps its separators.
            return trimmed.Length == 0 ? path : trimmed;
        }
    }
}
