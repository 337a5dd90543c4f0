/*
 * Defines the view model for one node of an icon tree that raises change notifications, plus a
 * plain pair of cloud and local paths. Each node starts with a folder icon from the app's assets
 * and keeps its children in an observable collection.
 */
using Avalonia.Media.Imaging;
using TALRORO.DriveMapping.Code;
using System.ComponentModel;
using System.Collections.ObjectModel;
namespace TALRORO.DriveMapping.MainUI.Search
{
  public class TreeViewWithIcons : INotifyPropertyChanged
  {
    private bool _hasChildren;
    public string HeaderText { get; set; }
    public string ServerPath { get; set; }
    public string MappedLocalPath { get; set; }
    public double FolderPermission { get;set; }
    
    private Bitmap iconSource;
    private bool _isExpanded;

    public bool HasChildren
    {
      get => _hasChildren;
      set
      {
        // Setting true adds one placeholder child with an empty header so the node has something
        // to expand; setting false clears every child, real ones included. The same value twice
        // does nothing, so no second placeholder appears.
        if (_hasChildren == value)
          return;
        _hasChildren = value;
        if (value)
        {
          Items?.Add(new TreeViewWithIcons { HeaderText = string.Empty });
        }
        else
        {
          Items?.Clear();

        }
        OnPropertyChanged(nameof(HasChildren));
      }
    }
    public Bitmap Icon
    {
      get { return iconSource; }
      set
      {
        iconSource = value;
        OnPropertyChanged(nameof(Icon));
      }
    }
    public ObservableCollection<TreeViewWithIcons> Items { get; set; } = new ObservableCollection<TreeViewWithIcons>();
    
    public bool IsExpanded
    {
        get => _isExpanded;
        set
        {
            if (_isExpanded != value)
            {
                _isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }
    }
    public bool IsInit { get; set; }
    public TreeViewWithIcons()
    {
      // LoadBitmap gives null for a URI that fails its avares check, which would leave the node
      // without an icon.
      iconSource = AvaloniaHelper.LoadBitmap("avares://SharedUI/Assets/Icons/folderIcon.png");
    }
    public event PropertyChangedEventHandler? PropertyChanged;
    protected virtual void OnPropertyChanged(string propertyName)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
  }

    public class SelectPathNode
    {
        public string CloudPath { get; set; } = "";
        public string LocalPath { get; set; } = "";
    }
}
