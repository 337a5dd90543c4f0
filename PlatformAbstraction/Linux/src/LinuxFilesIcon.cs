using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Avalonia.Media.Imaging;

namespace PlatformAbstraction.Linux;

/// <summary>
/// Files and folders for the file-transfer window on Linux: there are no shell icons (the window
/// shows none), no sandbox bookmarks to ask for or restore, and a deleted item goes to the
/// freedesktop trash of the user (~/.local/share/Trash).
/// </summary>
public class LinuxFilesIcon : FilesIcon
{
    public override Bitmap GetFileIcon(string path, bool small = true) => null;
    public override Bitmap GetFolderIcon() => null;
    public override Bitmap GetFolderIcon(string path) => null;
    public override Bitmap GetDriveIcon(string path) => null;

    public override bool HasDirectoryAccess(string path)
    {
        try
        {
            Directory.EnumerateFileSystemEntries(path).Any();
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public override void RequestDirectoryAccessAsync(string msg) { }

    public override string GetWindowsUserProfile() => Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

    public override void StopAllAccess() { }

    public override void DeleteToRecycleBin(string path)
    {
        string trash = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "Trash");
        Directory.CreateDirectory(Path.Combine(trash, "files"));
        Directory.CreateDirectory(Path.Combine(trash, "info"));
        string name = Path.GetFileName(path.TrimEnd('/'));
        string target = name;
        for (int i = 1; File.Exists(Path.Combine(trash, "files", target)) || Directory.Exists(Path.Combine(trash, "files", target)); i++)
            target = name + "." + i;
        File.WriteAllText(Path.Combine(trash, "info", target + ".trashinfo"),
            $"[Trash Info]\nPath={Uri.EscapeDataString(Path.GetFullPath(path)).Replace("%2F", "/")}\nDeletionDate={DateTime.Now:yyyy-MM-ddTHH:mm:ss}\n");
        if (Directory.Exists(path))
            Directory.Move(path, Path.Combine(trash, "files", target));
        else
            File.Move(path, Path.Combine(trash, "files", target));
    }

    public override IReadOnlyList<string> RestoreAllAccesses() => new List<string>();
}
