/*
 * One row of a search result list: text for name, folder, size, type and search type, two
 * timestamps, and brushes coloring the name and folder text.
 */
using System;
using Avalonia.Media;

namespace TALRORO.DriveMapping.MainUI.Search;

public class FileItem
{
    public string Name { get; set; }
    public string InFolder { get; set; }
    public string Size { get; set; }
    public string Type { get; set; }
    public DateTime DateModified { get; set; }
    public DateTime DateCreated { get; set; }
    public IBrush NameTextColor { get; set; }
    public IBrush InFolderTextColor { get; set; }
    public string SearchType { get; set; }
}
