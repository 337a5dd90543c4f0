/*
 * Builds an observable list of entries for a simple file browser. Given "root", it lists the ready
 * drives. For any other path, it lists that directory's subfolders first and then its files, each
 * with name, type, size text, modified time and full path. Any failure is logged, and the list
 * built so far is returned instead of an exception.
 */
using BusinessLogic.WebRTC.Transfer.filefolder;
using TALRORO.Common.Util;
using PlatformAbstraction;
using System;
using System.Collections.ObjectModel;
using System.IO;

namespace BusinessLogic.Utils
{
    public class SearchFilesList
    {
        public enum FileAction
        {
            Open,
            Rfresh,
            Back,
            Home,
        }

        public static ObservableCollection<FileInfoItem> LoadFolder(string path)
        {
            var items = new ObservableCollection<FileInfoItem>();

            try
            {
                FilesIcon filesIcon = FilesIcon.GetInstance();
                // Matched ignoring case, so "ROOT" also lists drives; a null path throws here and
                // yields an empty list.
                if (path.ToLower().Equals("root"))
                {
                    foreach (DriveInfo drive in System.IO.DriveInfo.GetDrives())
                    {
                        // Drives that are not ready, such as an empty optical drive, are skipped;
                        // the drive name serves as both name and full path.
                        if (drive.IsReady)
                        {
                            items.Add(new FileInfoItem
                            {
                                Name = drive.Name,
                                Type = "",
                                Size = "",
                                IsFile = false,
                                Modified = DateTime.MinValue,
                                FullPath = drive.Name
                            });
                        }
                    }
                }
                else
                {
                    // 添加文件夹
                    foreach (var dir in Directory.GetDirectories(path))
                    {
                        // Folders get type "Folder" and an empty size.
                        DirectoryInfo dirInfo = new(dir);
                        items.Add(new FileInfoItem
                        {
                            Name = dirInfo.Name,
                            Type = "Folder",
                            Size = "",
                            IsFile = false,
                            Modified = dirInfo.LastWriteTime,
                            FullPath = dir
                        });
                    }
                    // 添加文件
                    foreach (var file in Directory.GetFiles(path))
                    {
                        FileInfo fileInfo = new(file);

                        // Type is the extension including its dot, or empty if there is none. Size
                        // is bytes divided by 1024 with two decimals: 1536 bytes gives "1.50 KB"
                        // and 500 bytes gives "0.49 KB".
                        items.Add(new FileInfoItem
                        {
                            Name = fileInfo.Name,
                            Type = fileInfo.Extension,
                            IsFile = fileInfo.Exists && fileInfo.Attributes.HasFlag(FileAttributes.Directory) == false,
                            Size = (fileInfo.Length / 1024.0).ToString("F2") + " KB",
                            Modified = fileInfo.LastWriteTime,
                            FullPath = file
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged; if listing files fails, the folders already added
                // stay in the returned list.
                LogUtil.LogError(ex.Message);
            }

            return items;
        }
    }
}
