using System.Collections.Generic;
using Avalonia.Media.Imaging;

namespace PlatformAbstraction;

/// <summary>
/// Abstract class<br/>
/// Provides icons of files, folders and drives, and access to directories.
/// </summary>
public abstract class FilesIcon
{
    public abstract Bitmap GetFileIcon(string path, bool small = true);

    public abstract Bitmap GetFolderIcon();

    public abstract Bitmap GetFolderIcon(string path);

    public abstract Bitmap GetDriveIcon(string path);

    public abstract bool HasDirectoryAccess(string path);

    public abstract void RequestDirectoryAccessAsync(string msg);

    public abstract string GetWindowsUserProfile();

    public abstract void StopAllAccess();
    public abstract void DeleteToRecycleBin(string path);

    public abstract IReadOnlyList<string> RestoreAllAccesses();

    /// <summary>Whether the app runs in the App Store sandbox, as XPCBridge tells.</summary>
    public bool IsAppSandbox()
    {
        return XPCBridge.GetInstance().IsAppSandbox();
    }

    /// <summary>
    /// Returns an instance of subclass which has a default constructor.
    /// </summary>
    public static FilesIcon GetInstance()
    {
        // Each call creates a new instance, because GetClassInstance activates the type again
        // every time.
        return PlatformManager.GetClassInstance<FilesIcon>();
    }
}
