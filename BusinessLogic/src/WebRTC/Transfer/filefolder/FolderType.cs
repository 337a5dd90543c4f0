/*
 * Maps the user's standard profile folders (Desktop, Documents, Downloads, Pictures, Music,
 * Videos, 3D Objects) to string tokens and back, and tests whether a path is the profile folder or
 * lies inside it. The folder paths are built once, by static initializers that join the profile
 * path from `FilesIcon` with fixed folder names. Comparisons resolve paths with
 * `Path.GetFullPath`, trim trailing separators and ignore case. `GetSpecialFolderType` turns a
 * path into a token, `GetFolderPathBySpecialPath` turns a token back into a path, and
 * `IsUserSpecialFolder` tells whether a token is one of the seven special ones.
 */
using TALRORO.Common.Util;
using PlatformAbstraction;
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Threading.Channels;

namespace BusinessLogic.WebRTC.Transfer.filefolder
{
    public class FolderType
    {
        /// <summary>
        /// Static fields initialize in textual order, so `fileIcon` is set before the path fields
        /// below call it.
        /// </summary>
        static FilesIcon fileIcon = FilesIcon.GetInstance();
        /// <summary>
        /// Each path is computed once, on first use of the type. A profile path that changes later
        /// is not picked up.
        /// </summary>
        static string desktopPath = Path.Combine(fileIcon.GetWindowsUserProfile(), "Desktop");
        static string documentsPath = Path.Combine(fileIcon.GetWindowsUserProfile(), "Documents");
        static string downloadsPath = Path.Combine(fileIcon.GetWindowsUserProfile(), "Downloads");
        static string picturesPath = Path.Combine(fileIcon.GetWindowsUserProfile(), "Pictures");
        static string musicPath = Path.Combine(fileIcon.GetWindowsUserProfile(), "Music");
        static string videoPath = Path.Combine(fileIcon.GetWindowsUserProfile(), "Videos");
        static string threeDObjectsPath = Path.Combine(fileIcon.GetWindowsUserProfile(), "3D Objects");

        /// <summary>
        /// These are the token strings passed between the methods. `Folder` is the fallback
        /// `GetSpecialFolderType` returns for any non-special path.
        /// </summary>
        public static readonly string Folder = "Folder";
        public static readonly string Disk = "Disk";
        public static readonly string Home = "home";
        public static readonly string Root = "root";
        public static readonly string MyDesktop = "MyDesktop";
        public static readonly string MyDocument = "MyDocument";
        public static readonly string MyDownload = "MyDownload";
        public static readonly string MyPicture = "MyPicture";
        public static readonly string MyMusic = "MyMusic";
        public static readonly string MyVideo = "MyVideo";
        public static readonly string My3DObj = "My3DObj";
        /// <summary>
        /// The match is ordinal and case-sensitive, so "mydesktop" returns false. Null or empty
        /// input also returns false.
        /// </summary>
        public static bool IsUserSpecialFolder(string type)
        {
            if(string.IsNullOrEmpty(type))
                return false;
            return type.Equals(MyDesktop) || type.Equals(MyDocument) || type.Equals(MyDownload) ||
                   type.Equals(MyPicture) || type.Equals(MyMusic) || type.Equals(MyVideo) || type.Equals(My3DObj);
        }

        public static string GetFolderPathBySpecialPath(string folderType)
        {
            if(string.IsNullOrEmpty(folderType))
                return "";

            // The case labels repeat the token values as literals, so renaming a token means
            // changing both. An unknown, null or empty token gives "".
            switch (folderType)
            {
                case "MyDesktop":
                    return desktopPath;
                case "MyDocument":
                    return documentsPath;
                case "MyDownload":
                    return downloadsPath;
                case "MyPicture":
                    return picturesPath;
                case "MyVideo":
                    return videoPath;                   
                case "MyMusic":
                    return musicPath;
                case "My3DObj":
                    return threeDObjectsPath;
                default:
                    return "";
            }
        }

        /// <summary>
        /// True only when the path is the profile folder itself, so subfolders return false. Only
        /// the three listed exception types are caught and turned into false; any other exception
        /// reaches the caller.
        /// </summary>
        public static bool IsUserProfileDirectory(string directoryPath)
        {
            if(string.IsNullOrEmpty(directoryPath))
                return false;

            try
            {
                var userProfilePath = fileIcon.GetWindowsUserProfile();

                if (string.IsNullOrEmpty(userProfilePath))
                    return false;
                
                // Trimming both separator kinds makes "C:\Users\x\" and "C:\Users\x" compare
                // equal.
                var normalizedDirPath = System.IO.Path.GetFullPath(directoryPath)
                    .TrimEnd('\\', '/');
                var normalizedUserPath = System.IO.Path.GetFullPath(userProfilePath)
                    .TrimEnd('\\', '/');
                
                return string.Equals(normalizedDirPath, normalizedUserPath, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception ex) when (ex is ArgumentException || ex is NotSupportedException || ex is PathTooLongException)
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike `IsUserProfileDirectory`, this also accepts anything below the profile folder. It
        /// turns every exception into false, including a null path, which makes `GetFullPath`
        /// throw.
        /// </summary>
        public static bool IsInUserDirectory(string path)
        {
            try 
            {
                var userProfilePath = fileIcon.GetWindowsUserProfile();
            
                // A relative path is resolved against the process's current directory before the
                // comparison.
                var normalizedPath = System.IO.Path.GetFullPath(path)
                    .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
                var normalizedUserPath = System.IO.Path.GetFullPath(userProfilePath)
                    .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
            
                // Matches the profile folder itself or anything below it; a sibling such as
                // "C:\Users\xy" does not match a profile of "C:\Users\x".
                return string.Equals(normalizedPath, normalizedUserPath, StringComparison.OrdinalIgnoreCase) ||
                       normalizedPath.StartsWith(normalizedUserPath + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Only exact matches count: "C:\Users\x\Downloads\" gives `MyDownload`, but
        /// "C:\Users\x\Downloads\a" gives `Folder`. This first `GetFullPath` sits outside the try,
        /// so a null or invalid argument throws to the caller. Failures while resolving the stored
        /// folder paths are logged, and the result is then `Folder`.
        /// </summary>
        public static string GetSpecialFolderType(string folderPath)
        {
            var normalizedPath = System.IO.Path.GetFullPath(folderPath)
                .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);

            try
            {
                // Checks run in a fixed order and return at the first match. Each special folder
                // is a different path, so at most one can match.
                var normalizedDesktopPath = System.IO.Path.GetFullPath(desktopPath)
                    .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);

                if (string.Equals(normalizedPath, normalizedDesktopPath, StringComparison.OrdinalIgnoreCase))
                    return MyDesktop;

                var normalizedDocumentsPath = System.IO.Path.GetFullPath(documentsPath)
                    .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);

                if (string.Equals(normalizedPath, normalizedDocumentsPath, StringComparison.OrdinalIgnoreCase))
                    return MyDocument;

                var normalizedDownloadsPath = System.IO.Path.GetFullPath(downloadsPath)
                    .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);

                if (string.Equals(normalizedPath, normalizedDownloadsPath, StringComparison.OrdinalIgnoreCase))
                    return MyDownload;
                
                var normalizedPicturePath = System.IO.Path.GetFullPath(picturesPath)
                    .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);

                if (string.Equals(normalizedPath, normalizedPicturePath, StringComparison.OrdinalIgnoreCase))
                    return MyPicture;

                var normalizedMusicPath = System.IO.Path.GetFullPath(musicPath)
                    .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);

                if (string.Equals(normalizedPath, normalizedMusicPath, StringComparison.OrdinalIgnoreCase))
                    return MyMusic;
                
                var normalizedVideoPath = System.IO.Path.GetFullPath(videoPath)
                    .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);

                if (string.Equals(normalizedPath, normalizedVideoPath, StringComparison.OrdinalIgnoreCase))
                    return MyVideo;
                
                var normalizedThreeDPath = System.IO.Path.GetFullPath(threeDObjectsPath)
                    .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);

                if (string.Equals(normalizedPath, normalizedThreeDPath, StringComparison.OrdinalIgnoreCase))
                    return My3DObj;
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex);
            }

            // Reached when nothing matched, or after a logged exception.
            return Folder;
        }
    }
}
