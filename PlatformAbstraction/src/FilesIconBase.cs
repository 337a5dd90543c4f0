/*
 * Subclasses must return the icon bitmap for a folder path.
 */
using Avalonia.Media.Imaging;
using IO = System.IO;

namespace PlatformAbstraction;

public abstract class FilesIconBase
{
    public abstract Bitmap GetFolderIcon(string path);
}
