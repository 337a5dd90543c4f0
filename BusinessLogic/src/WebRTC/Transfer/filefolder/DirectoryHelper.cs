/*
 * Serves a remote file browser: it lists drives or one level of a folder, flattens a folder tree
 * for transfer, and creates, renames and deletes items, reporting problems through CallBackCode
 * and CallBackStr on the returned DirectoryItem. GetFileFolderList is the main listing entry. It
 * routes the root keyword to GetRootItem and every other path to GetDirectoryStructure, which
 * climbs to the nearest existing ancestor before listing. Errors travel through the static
 * GetItemMeetError field: entry points clear it, worker methods set it in their catch blocks, and
 * the caller copies it into the result, all under one lock in GetFileFolderList. The macOS sandbox
 * helpers reduce container paths to their first two segments and compare paths against the list
 * returned by RestoreAllAccesses.
 */
using BusinessLogic.Interaction.Command;
using System.Runtime.InteropServices;
using TALRORO.Common.Util;
using PlatformAbstraction;
using TALRORO.Common;
using BusinessLogic.WebRTC.Transfer.util;
using System.Text.RegularExpressions;

namespace BusinessLogic.WebRTC.Transfer.filefolder
{
    public class DirectoryHelper
    {
        /// <summary>
        /// Shared error text for the current operation, where an empty string means no error. It is
        /// set by the catch blocks in GetDirectoryStructure, GetAllDrives and
        /// QueryFolderStructureAsync, and cleared and read by GetFileFolderList and GetRootItem.
        /// </summary>
        private static string GetItemMeetError = "";
        /// <summary>
        /// Builds a DirectoryItem for path, with its visible subfolders and files as Children,
        /// folders first and then by name. A missing path is walked up to its nearest existing
        /// ancestor, and when none remains the drive list from GetRootItem is returned instead. On
        /// an exception the partly filled item is returned and GetItemMeetError holds the message;
        /// only UnauthorizedAccessException also sets CallBackCode, to -6. When recursive is set,
        /// each child folder is replaced by its own full structure.
        /// </summary>
        private static DirectoryItem GetDirectoryStructure(string path, bool recursive = false)
        {
            DirectoryItem rootItem = new DirectoryItem();
            try
            {
                // Windows paths get a trailing backslash, so "C:" becomes "C:\", the drive root
                // rather than the drive's current directory.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    if (!path.EndsWith(@"\"))
                    {
                        path += @"\";
                    }
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    // A bare volume name from the macOS root listing is mapped to a mount path:
                    // "Macintosh HD" becomes "/", and any other name without a slash, such as
                    // "Data", becomes "/Volumes/Data".
                    if (path == "Macintosh HD")
                    {
                        path = "/";
                    }
                    if (!path.Contains("/"))
                    {
                        path = Path.Combine("/Volumes", path);
                    }
                    if (!path.EndsWith(@"/"))
                    {
                        path += @"/";
                    }

                }
                while (!Directory.Exists(path)) 
                {
                    // Strips the last segment and any trailing separator: "/Users/u/gone/" becomes
                    // "/Users/u", "C:\a\" becomes "C:", and "/a/" becomes the empty string.
                    string parentPath = Regex.Replace(path, @"[\\/][^\\/]+[\\/]?$", "");
                    // There is no segment left to strip, as for "/" or "C:\", or the walk has
                    // reached /Volumes itself, so the result falls back to the drive list.
                    if (parentPath == path || parentPath == "/Volumes")
                    {
                        parentPath = "root";
                        rootItem = GetRootItem(parentPath);
                        return rootItem;
                    }
                    // An empty result from a single-segment path such as "/a/" means the parent is
                    // the file system root.
                    if (path != "/" && string.IsNullOrEmpty(parentPath))
                    {
                        parentPath = "/";
                    }
                    // Restores the root form "C:\" after the regex has cut "C:\a\" down to "C:".
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && parentPath.EndsWith(":"))
                    {
                        parentPath += @"\";
                    }
                    path = parentPath;
                    // Pauses 10 ms for each step up the tree.
                    System.Threading.Thread.Sleep(10);
                }
                // fullPath holds the resolved folder, which may be an ancestor of the requested
                // one, so FullPath on the result tells the caller which folder was actually
                // listed.
                string fullPath = path;
                DirectoryInfo dir = new DirectoryInfo(path);
                rootItem = new DirectoryItem()
                {
                    Name = dir.Name,
                    FullPath = fullPath,
                    IsDirectory = true,
                    LastModified = dir.LastWriteTime,
                    CreateTime = dir.CreationTime
                };
                if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    HasDirectoryAccess(path);
                }

                // System and hidden entries are left out of both the folder list and the file
                // list.
                DirectoryInfo[] dirs = dir.GetDirectories();
                foreach (var item1 in dirs.Where(d =>
                (d.Attributes & FileAttributes.System) != FileAttributes.System &&
                (d.Attributes & FileAttributes.Hidden) == 0))
                {
                    // Inside a user profile folder, children that lie in the user directory get a
                    // special folder type from FolderType, and all others are plain folders. Size
                    // stays empty for folders.
                    DirectoryItem childDirItem = new DirectoryItem()
                    {
                        Name = item1.Name,
                        FullPath = item1.FullName,
                        IsDirectory = true,
                        Size = "",
                        Type = FolderType.IsUserProfileDirectory(fullPath) && FolderType.IsInUserDirectory(item1.FullName) ? FolderType.GetSpecialFolderType(item1.FullName) : FolderType.Folder,
                        LastModified = item1.LastWriteTime,
                        CreateTime = item1.CreationTime
                    };
                    if (recursive)
                    {
                        childDirItem = GetDirectoryStructure(item1.FullName, true);
                    }
                    rootItem.Children.Add(childDirItem);
                }

                FileInfo[] files = dir.GetFiles();
                foreach (var item2 in files.Where(f =>
                (f.Attributes & FileAttributes.System) != FileAttributes.System &&
                (f.Attributes & FileAttributes.Hidden) == 0))
                {
                    // Files carry their byte length in FileLength, a readable form from
                    // TransUtils.ToReadableSize in Size, and their extension, including the
                    // leading dot, as Type.
                    DirectoryItem childFileItem = new DirectoryItem()
                    {
                        Name = item2.Name,
                        FullPath = item2.FullName,
                        IsDirectory = false,
                        FileLength = item2.Length,
                        Size = TransUtils.ToReadableSize(item2.Length),
                        Type = item2.Extension,
                        LastModified = item2.LastWriteTime,
                        CreateTime = item2.CreationTime
                    };
                    rootItem.Children.Add(childFileItem);
                }

                // Folders come before files, because true sorts after false and the order is
                // descending, and then each group is ordered by name.
                rootItem.Children = rootItem.Children
                    .OrderByDescending(item => item.IsDirectory)
                    .ThenBy(item => item.Name)
                    .ToList();
            }
            catch (UnauthorizedAccessException ex)
            {
                // -6 marks a permission failure; GetFileFolderList keeps this code instead of
                // applying the generic -4.
                rootItem.CallBackCode = -6;
                GetItemMeetError = $"Could not access the folder '{path}'. Details: {ex.Message}.\r\nPlease contact the remote user to grant permission.";
            }
            catch (PathTooLongException ex)
            {
                GetItemMeetError = "The specified path is too long: '" + path + "'. Details: " + ex.Message;
            }
            catch (IOException ex)
            {
                GetItemMeetError = $"An I/O error occurred while accessing '{path}'. Details: {ex.Message}\r\nPlease contact the remote user to check it.";
            }
            catch (Exception ex)
            {
                GetItemMeetError = "An error occurred while accessing " + path + ". Details: " + ex.Message;
            }
            return rootItem;
        }

        /// <summary>
        /// Tests whether path can be listed by running both enumerations. Only
        /// UnauthorizedAccessException gives false; other exceptions, such as one for a missing
        /// folder, propagate to the caller.
        /// </summary>
        public static bool HasDirectoryAccess(string path)
        {
            try
            {
                Directory.GetFiles(path);
                Directory.GetDirectories(path);
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// Collects the drives for the root listing. On Windows only ready drives are included,
        /// since a drive that is not ready throws on its label and size properties. Elsewhere each
        /// folder under /Volumes becomes an entry whose RootPath is just the volume name, which
        /// GetDirectoryStructure later turns back into a mount path. On failure the drives gathered
        /// so far are returned and GetItemMeetError holds the message.
        /// </summary>
        private static List<DriveItem> GetAllDrives()
        {
            List<DriveItem> driveItems = new List<DriveItem>();
            try
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {  
                    DriveInfo[] drives = DriveInfo.GetDrives(); // APFS, NTFS, FAT32
                    foreach (DriveInfo drive in drives)
                    {
                        if (drive.IsReady)
                        {
                            driveItems.Add(new DriveItem
                            {
                                Name = drive.VolumeLabel,
                                RootPath = drive.RootDirectory.FullName,
                                DriveType = GetDriveTypeDescription(drive.DriveType),
                                TotalSize = drive.TotalSize,
                                AvailableFreeSpace = drive.AvailableFreeSpace,
                                FileSystem = drive.DriveFormat // NTFS, FAT32 etc
                            });
                        }
                    }
                }
                else
                {
                    string volumesPath = "/Volumes";
                    if (Directory.Exists(volumesPath))
                    {
                        foreach (var volumePath in Directory.GetDirectories(volumesPath))
                        {
                            string volumeName = Path.GetFileName(volumePath);
                            driveItems.Add(new DriveItem
                            {
                                RootPath = volumeName,
                            });
                        }
                    }
                }

            }
            catch (UnauthorizedAccessException ex)
            {
                GetItemMeetError = "Could not access the drive. Details: " + ex.Message;
                Console.WriteLine(GetItemMeetError);
            }
            catch (IOException ex)
            {
                GetItemMeetError = "An I/O error occurred while accessing the drive. Details: " + ex.Message + ".\r\nPlease contact the remote user to check it.";
            }
            return driveItems;
        }


        /// <summary>
        /// Maps the DriveType enum to a display label, with a catch-all label for any other value.
        /// </summary>
        private static string GetDriveTypeDescription(DriveType driveType)
        {        
            return driveType switch
            {
                DriveType.Fixed => "本地硬盘",
                DriveType.Removable => "可移动设备",
                DriveType.Network => "网络驱动器",
                DriveType.CDRom => "光盘驱动器",
                DriveType.Ram => "RAM磁盘",
                _ => "未知类型",
            };
        }

        /// <summary>
        /// Serializes GetFileFolderList so that one call's clearing, filling and reading of
        /// GetItemMeetError is not interleaved with another call's.
        /// </summary>
        private static readonly object _lockObj = new object();

        /// <summary>
        /// Entry point for a folder listing. FolderType.Home is resolved to the profile path, which
        /// GetStoreHomePath cuts down when sandboxed. Any error text becomes CallBackStr, with
        /// CallBackCode -4 unless GetDirectoryStructure has already set a code such as -6.
        /// </summary>
        public static DirectoryItem GetFileFolderList(string path)
        {
            lock (_lockObj)
            {
                DirectoryItem rootItem = new DirectoryItem();
                // path is lowercased before it is compared with FolderType.Root.
                if (path.ToLower().Equals(FolderType.Root))
                {
                    rootItem = GetRootItem(path);
                }
                else
                {
                    if (path == FolderType.Home)
                        path = GetStoreHomePath(PlatformAbstraction.FilesIcon.GetInstance().GetWindowsUserProfile());
                    // Cleared just before the call so that only errors from this listing are
                    // reported.
                    GetItemMeetError = "";
                    rootItem = GetDirectoryStructure(path);
                    if (!string.IsNullOrEmpty(GetItemMeetError))
                    {
                        if (rootItem.CallBackCode == 0)
                        {
                            rootItem.CallBackCode = -4;
                        }
                        rootItem.CallBackStr = GetItemMeetError;
                    }
                }
                return rootItem;
            }
        }

        /// <summary>
        /// Lists drives as the direct children of a DirectoryItem named path. An error from
        /// GetAllDrives sets CallBackCode -2, and an empty drive list then overrides it with -3 and
        /// "Empty Directory!". Each child uses the drive's RootPath as both its name and its path,
        /// for example "C:\" on Windows or a bare volume name on macOS.
        /// </summary>
        public static DirectoryItem GetRootItem(string path)
        {
            DirectoryItem rootItem = new DirectoryItem();
            GetItemMeetError = "";
            List<DriveItem> driveItems = GetAllDrives();
            if (!string.IsNullOrEmpty(GetItemMeetError))
            {
                rootItem.CallBackCode = -2;
                rootItem.CallBackStr = GetItemMeetError;
            }
            if (driveItems == null || driveItems.Count == 0)
            {
                rootItem.CallBackCode = -3;
                rootItem.CallBackStr = "Empty Directory!";
            }
            else
            {
                rootItem.Name = path;
                rootItem.IsDirectory = true;
                rootItem.FullPath = path;
                foreach (DriveItem driveItem in driveItems)
                {
                    DirectoryItem childDirItem = new DirectoryItem()
                    {
                        Name = driveItem.RootPath,
                        IsDirectory = true,
                        FullPath = driveItem.RootPath,
                        Type = FolderType.Disk,
                        Size = ""
                    };
                    rootItem.Children.Add(childDirItem);
                }
            }
            return rootItem;
        }

        /// <summary>
        /// In the macOS sandbox, a path ending in Desktop, Documents or Downloads is allowed only
        /// when the matching Desktop or Documents folder under the user path appears in the list
        /// from RestoreAllAccesses. For example, "/Users/u/Documents" maps to itself and must
        /// appear in that list, while "/Users/u/Downloads" maps to the empty string and so gives
        /// false. Outside the sandbox, and for any other path, the result is true.
        /// </summary>
        public static bool CheckStoreFolderPermission(string path)
        {
            bool hasFolderPermission = true;
            if (XPCBridge.GetInstance().IsAppSandbox() && IsContainDesktopOrDocuments(path))
            {
                path = GetDesktopOrDocuments(path);
                if (!string.IsNullOrEmpty(path))
                {
                    var res = FilesIcon.GetInstance().RestoreAllAccesses();
                    if (!res.Contains(path))
                    {
                        hasFolderPermission = false;
                    }
                }
                else
                {
                    hasFolderPermission = false;
                }
            }
            return hasFolderPermission;
        }

        /// <summary>
        /// When sandboxed, only the first two segments of path are kept, so
        /// "/Users/u/Library/Containers/x/Data" becomes "/Users/u". The path needs at least two
        /// segments after the leading slash, or the indexing fails. Outside the sandbox path is
        /// returned unchanged.
        /// </summary>
        public static string GetStoreHomePath(string path)
        {
            string rPath = path;
            if (XPCBridge.GetInstance().IsAppSandbox())
            {
                string[] splitedPath = rPath.Split('/');
                rPath = "/" + splitedPath[1] + "/" + splitedPath[2];
            }
            return rPath;
        }

        /// <summary>
        /// Only the suffix is checked, so "/x/MyDocuments" also matches. Downloads counts here even
        /// though GetDesktopOrDocuments maps only Desktop and Documents.
        /// </summary>
        public static bool IsContainDesktopOrDocuments(string path)
        {
            if (path.EndsWith("Desktop") || path.EndsWith("Documents") || path.EndsWith("Downloads"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the user's Desktop or Documents root when path lies under it, so
        /// "/Users/u/Desktop/a" gives "/Users/u/Desktop"; anything else gives the empty string.
        /// </summary>
        public static string GetDesktopOrDocuments(string path)
        {
            string rPath = "";
            var storeUserPath = GetMacStoreUserPath();
            // Desktop paths map to Desktop and Documents paths map to Documents.
            if (path.Contains(storeUserPath + "/Desktop"))
            {
                rPath = storeUserPath + "/Desktop";
            }
            else if (path.Contains(storeUserPath + "/Documents"))
            {
                rPath = storeUserPath + "/Documents";
            }
            return rPath;
        }

        /// <summary>
        /// Applies the same two-segment reduction as GetStoreHomePath to the profile path from
        /// FilesIcon.
        /// </summary>
        public static string GetMacStoreUserPath()
        {
            string rPath = PlatformAbstraction.FilesIcon.GetInstance().GetWindowsUserProfile();
            if (XPCBridge.GetInstance().IsAppSandbox())
            {
                string[] splitedPath = rPath.Split('/');
                rPath = "/" + splitedPath[1] + "/" + splitedPath[2];
            }
            return rPath;
        }

        /// <summary>
        /// True when path is a substring of the user path, so the user folder itself and its
        /// ancestors, such as "/Users" or "/", qualify.
        /// </summary>
        public static bool IsUserOrParent(string path)
        {
            var storeUserPath = GetMacStoreUserPath();
            if (storeUserPath.Contains(path))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Looks for an exact match in the granted-access list after trimming trailing slashes on
        /// both sides, so "/Users/u/Desktop/" matches an entry "/Users/u/Desktop". A subfolder of a
        /// granted folder does not match. Home is resolved to the user path first.
        /// </summary>
        public static bool HasFolderPermission(string path)
        {
            if (path == FolderType.Home)
                path = GetMacStoreUserPath();
            if (path.EndsWith("/"))
                path = path.TrimEnd('/');
            var res = PlatformAbstraction.FilesIcon.GetInstance().RestoreAllAccesses();
            LogUtil.LogInfo("Start to check folder permission. Path=" + path);
            foreach (var item in res)
            {
                string tempItem = item;
                if (tempItem.EndsWith("/"))
                    tempItem = tempItem.TrimEnd('/');
                if (tempItem == path)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// A separate lock for QueryFolderStructureAsync, so a tree walk does not block folder
        /// listings.
        /// </summary>
        private static readonly object _lockObj2 = new object();
        /// <summary>
        /// Recurses into subfolders and skips entries it cannot open instead of throwing. With
        /// AttributesToSkip set to 0 it includes hidden and system items, unlike the browsing
        /// listing. Win32 matching lets "*.*" also match names without an extension.
        /// </summary>
        private static readonly EnumerationOptions _recursiveSkipInaccessible = new EnumerationOptions
        {
            RecurseSubdirectories = true,
            IgnoreInaccessible = true,
            MatchType = MatchType.Win32,
            AttributesToSkip = 0
        };
        /// <summary>
        /// Flattens a folder tree for transfer: every file below remotePath with its size, plus the
        /// folders that hold no files. When remotePath exists, the root folder is the first
        /// EmptyFolders entry, followed by each subfolder that has neither files nor subfolders. A
        /// missing remotePath gives empty lists. The work runs synchronously inside the lock, so
        /// the returned task is already complete.
        /// </summary>
        public static async Task<OneFolderAllItems> QueryFolderStructureAsync(string remotePath)
        {
            lock (_lockObj2)
            {
                OneFolderAllItems oneFolderAllItems = new OneFolderAllItems();
                if (!Directory.Exists(remotePath))
                    return oneFolderAllItems;
                try
                {
                    var allFiles = Directory.EnumerateFiles(remotePath, "*.*", _recursiveSkipInaccessible);
                    foreach (var file in allFiles)
                    {
                        FileInfo file1 = new FileInfo(file);
                        oneFolderAllItems.Files.Add(new OneFolderZOneItem()
                        {
                            Name = Path.GetFileName(file),
                            Path = file,
                            SizeStr = TransUtils.ToReadableSize(file1.Length),
                            Length = file1.Length,
                            IsFile = true
                        });
                    }
                    oneFolderAllItems.EmptyFolders.Add(new OneFolderZOneItem()
                    {
                        Name = Path.GetFileName(remotePath),
                        Path = remotePath,
                        SizeStr = "0 byte",
                        Length = 0,
                        IsFile = false
                    });
                    // Each folder's checks have their own catch, so one unreadable folder is
                    // skipped without ending the walk.
                    var allFolders = Directory.EnumerateDirectories(remotePath, "*", _recursiveSkipInaccessible);
                    foreach (var folder in allFolders)
                    {
                        try
                        {
                            // 检查是否存在文件
                            bool hasFiles = Directory.EnumerateFiles(folder).Any();

                            // 检查是否存在子文件夹
                            bool hasSubDirectories = Directory.EnumerateDirectories(folder).Any();

                            // 如果既没有文件也没有子文件夹，则认为是空文件夹
                            if (!hasFiles && !hasSubDirectories)
                            {
                                // Folders that hold only subfolders are left out, because their
                                // paths are contained in their descendants' paths.
                                oneFolderAllItems.EmptyFolders.Add(new OneFolderZOneItem()
                                {
                                    Name = Path.GetFileName(folder),
                                    Path = folder,
                                    SizeStr = "0 byte",
                                    Length = 0,
                                    IsFile = false
                                });
                                continue;
                            }
                        }
                        // 捕获权限不足异常
                        catch (UnauthorizedAccessException)
                        {
                            // 跳过无法访问的文件夹
                        }
                        // 捕获路径过长异常
                        catch (PathTooLongException)
                        {
                            // 跳过路径过长的文件夹
                        }
                    }
                    if (oneFolderAllItems.EmptyFolders.Count == 0 && allFiles.Count() == 0)
                    {
                        oneFolderAllItems.EmptyFolders.Add(new OneFolderZOneItem()
                        {
                            Name = Path.GetFileName(remotePath),
                            Path = remotePath,
                            SizeStr = "0 byte",
                            Length = 0,
                            IsFile = false
                        });
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    // 捕获权限不足异常
                    // 跳过无法访问的文件夹
                }
                catch (PathTooLongException ex)
                {
                    // 捕获路径过长异常
                    // 跳过路径过长的文件夹
                    GetItemMeetError = "The specified path is too long: '" + remotePath + "'. Details: " + ex.Message;
                }
                catch (IOException ex)
                {
                    // Path-length and I/O failures leave their text in the shared GetItemMeetError
                    // and return whatever was gathered so far.
                    GetItemMeetError = $"An I/O error occurred while accessing '{remotePath}'. Details: {ex.Message}.\r\nPlease contact the remote user to check it.";
                }
                return oneFolderAllItems;
            }
        }

        /// <summary>
        /// Creates the first free name among "New Folder", "New Folder (1)", "New Folder (2)" and
        /// so on inside _currentPath; if "New Folder" and "New Folder (1)" exist, the result is
        /// "New Folder (2)". It returns the new folder's item, or CallBackCode -2 with a message
        /// when the parent is missing or creation throws.
        /// </summary>
        public static DirectoryItem CreateFolder(string _currentPath)
        {
            DirectoryItem newFolder = new DirectoryItem();
            newFolder.IsDirectory = true;
            if (!Directory.Exists( _currentPath))
            {
                LogUtil.LogError("The target directory does not exist.");
                newFolder.CallBackCode = -2;
                newFolder.CallBackStr = "The target directory does not exist.";
                return newFolder;                
            }
            string baseName = "New Folder";
            string dirName = Path.Combine(_currentPath, baseName);
            int count = 1;
            while (Directory.Exists(dirName))
            {
                baseName = $"New Folder ({count++})";
                dirName = Path.Combine(_currentPath, baseName);
            }
            try
            {        
                Directory.CreateDirectory(dirName);            
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex);
                newFolder.CallBackCode = -2;
                newFolder.CallBackStr = ex.Message;
                return newFolder;
            }
            var folder = new DirectoryInfo(dirName);
            newFolder.Name = folder.Name;
            newFolder.FullPath = folder.FullName;
            newFolder.Type = FolderType.Folder;
            newFolder.Size = "" ;
            newFolder.LastModified = folder.LastWriteTime;
            newFolder.CreateTime = folder.CreationTime;           
            return newFolder;
        }


        /// <summary>
        /// Sends each named item under parentFolder to the recycle bin through FilesIcon. The
        /// result is (true, "") when all succeed, (false, "Failed to delete!") when every name
        /// fails, and otherwise (true, the errors joined by commas). For example, three names with
        /// one missing give (true, "Not found file x").
        /// </summary>
        public static (bool, string) DeleteFiles(string parentFolder, List<string> names)
        {
            if (string.IsNullOrEmpty(parentFolder) || names == null || names.Count == 0)
            {
                return (false, "Invalid parameters!");
            }
            bool isReturn = true;
            List<string> errorItemList = new List<string>();
            foreach (var name in names)
            {
                // Names with separators, ".", or ".." are refused, so every target stays directly
                // inside parentFolder.
                if (!IsItemName(name))
                {
                    isReturn = false;
                    errorItemList.Add("Not found file " + name);
                    continue;
                }
                var filePath = Path.Combine(parentFolder, name);
                var files = PlatformAbstraction.FilesIcon.GetInstance();
                if (Directory.Exists(filePath))
                {
                    try
                    {
                        files.DeleteToRecycleBin(filePath);
                    }
                    catch (Exception ex)
                    {
                        isReturn = false;
                        errorItemList.Add("Unable to delete folder " + name + ": " + ex.Message);
                        continue;
                    }         
                }
                else if (File.Exists(filePath))
                {
                    try
                    {
                        files.DeleteToRecycleBin(filePath);
                    }
                    catch (Exception e)
                    {
                        isReturn = false;
                        errorItemList.Add("Unable to delete folder " + name + ": " + e.Message);
                        continue;
                    }
                }
                else
                {
                    isReturn = false;
                    errorItemList.Add("Not found file " + name);
                }
            }
            if(isReturn)
                return (true, "");
            if (errorItemList.Count == names.Count)
                return (false, "Failed to delete!");
            return (true, string.Join(", ", errorItemList));
        }

        /// <summary>
        /// Renames within parentFolder only, and both names must be plain item names. A missing
        /// source or an existing target is refused rather than overwritten, and the folder case is
        /// checked before the file case.
        /// </summary>
        public static (bool, string) RenameFileOrFolder(string parentFolder, string oldName, string newName)
        {
            if (string.IsNullOrEmpty(parentFolder) || string.IsNullOrEmpty(oldName) || string.IsNullOrEmpty(newName)
                || !IsItemName(oldName) || !IsItemName(newName))
            {
                return (false, "Invalid parameters!");
            }
            var oldPath = Path.Combine(parentFolder, oldName);
            var newPath = Path.Combine(parentFolder, newName);
            if (!File.Exists(oldPath) && !Directory.Exists(oldPath))
            {
                return (false, "The file or folder '" + oldName + "' does not exist.");
            }
            if (File.Exists(newPath) || Directory.Exists(newPath))
            {
                return (false, "The file or folder '" + newName + "' already exists.");
            }
            try
            {
                if (Directory.Exists(oldPath))
                {
                    Directory.Move(oldPath, newPath);
                }
                else if (File.Exists(oldPath))
                {
                    File.Move(oldPath, newPath);
                }
                return (true, "");
            }
            catch (Exception ex)
            {
                return (false, $"Failed to rename '{oldName}' to '{newName}': {ex.Message}");
            }

        }

        /// <summary>
        /// Path.GetFileName returns the part after the last separator, so "a/b" gives "b" and fails
        /// the equality test. "." and ".." would pass that test, so they are rejected separately.
        /// </summary>
        private static bool IsItemName(string name)
        {
            return !string.IsNullOrEmpty(name) && Path.GetFileName(name) == name && name != "." && name != "..";
        }

        /// <summary>
        /// Builds a DirectoryItem for one existing file or folder, chosen by isFile. For files, a
        /// createTimetemp other than DateTime.MinValue overrides the creation time; folders always
        /// use their own. Returns null when the item is missing, is of the other kind, or any
        /// exception occurs.
        /// </summary>
        public static DirectoryItem GetItemByFullPath(string fullPath, bool isFile, DateTime createTimetemp)
        {
            try
            {
                if (isFile)
                {
                    if (File.Exists(fullPath))
                    {
                        FileInfo fileInfo1 = new(fullPath);
                        return new DirectoryItem()
                        {
                            Name = fileInfo1.Name,
                            FullPath = fileInfo1.FullName,
                            IsDirectory = false,
                            FileLength = fileInfo1.Length,
                            Size = TransUtils.ToReadableSize(fileInfo1.Length),
                            Type = fileInfo1.Extension,
                            LastModified = fileInfo1.LastWriteTime,
                            CreateTime = createTimetemp == DateTime.MinValue ? fileInfo1.CreationTime : createTimetemp
                        };
                    }
                }
                else
                {
                    if (Directory.Exists(fullPath))
                    {
                        DirectoryInfo directoryInfo1 = new(fullPath);
                        return new DirectoryItem()
                        {
                            Name = directoryInfo1.Name,
                            FullPath = directoryInfo1.FullName,
                            IsDirectory = true,
                            Size = "",
                            Type = FolderType.Folder,
                            LastModified = directoryInfo1.LastWriteTime,
                            CreateTime = directoryInfo1.CreationTime
                        };
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// True when the last path segment is exactly Desktop or Documents.
        /// </summary>
        public static bool IsOpenSetting(string path)
        {
            DirectoryInfo dir = new DirectoryInfo(path);
            string folderName = dir.Name;
            if (folderName == "Desktop" || folderName == "Documents")
            {
                return true;
            }
            return false;
        }
    }
    /// <summary>
    /// A drive entry for the root listing; on macOS only RootPath is set, and it holds the volume
    /// name.
    /// </summary>
    public class DriveItem
    {
        public string Name { get; set; }
        public string? RootPath { get; set; }
        public string? DriveType { get; set; }
        public long TotalSize { get; set; }
        public long AvailableFreeSpace { get; set; }
        public string? FileSystem { get; set; }
    }
}
