using System;
using System.IO;
using System.Runtime.InteropServices;

namespace TALRORO.DriveMapping.MainUI.Search
{
    /// <summary>
    /// The "Type" text of a search result, as the file manager names it: on Windows the shell's
    /// type name (e.g. "Text Document", "File folder"); elsewhere "File folder" for folders and
    /// "&lt;EXT&gt; File" (or "File") for files.
    /// </summary>
    public static class FileTypeDescription
    {
        private const uint FILE_ATTRIBUTE_DIRECTORY = 0x10;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x80;
        private const uint SHGFI_TYPENAME = 0x400;
        private const uint SHGFI_USEFILEATTRIBUTES = 0x10;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        /// <summary>
        /// Type name of the file at path. With useFileAttributes the name comes from the extension
        /// alone, so the file need not exist.
        /// </summary>
        public static string GetFileTypeDescription(string path, bool useFileAttributes)
        {
            return GetDescription(path, false, useFileAttributes);
        }

        /// <summary>
        /// Type name of path taken as a folder when isDirectory is set (the extension decides
        /// otherwise); the path need not exist.
        /// </summary>
        public static string GetFileTypeDescriptionEx(string path, bool isDirectory)
        {
            return GetDescription(path, isDirectory, true);
        }

        private static string GetDescription(string path, bool isDirectory, bool useFileAttributes)
        {
            path = path ?? string.Empty;
            if (OperatingSystem.IsWindows())
            {
                try
                {
                    SHFILEINFO info = new SHFILEINFO();
                    uint flags = SHGFI_TYPENAME | (useFileAttributes ? SHGFI_USEFILEATTRIBUTES : 0);
                    uint attributes = isDirectory ? FILE_ATTRIBUTE_DIRECTORY : FILE_ATTRIBUTE_NORMAL;
                    IntPtr ret = SHGetFileInfo(path, attributes, ref info, (uint)Marshal.SizeOf(info), flags);
                    if (ret != IntPtr.Zero && !string.IsNullOrEmpty(info.szTypeName))
                    {
                        return info.szTypeName;
                    }
                }
                catch (Exception)
                {
                }
            }
            if (isDirectory)
            {
                return "File folder";
            }
            // Local paths of mapped drives use '\', which is no separator off Windows.
            string extension = Path.GetExtension(path.Substring(path.LastIndexOfAny(new[] { '\\', '/' }) + 1));
            return string.IsNullOrEmpty(extension) || extension == "." ? "File" : extension.TrimStart('.').ToUpperInvariant() + " File";
        }
    }
}
