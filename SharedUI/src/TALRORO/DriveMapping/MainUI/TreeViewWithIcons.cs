/*
 * Holds the state of one folder node in a tree view: header text, server path, mapped local path,
 * a permission value, an icon, and expansion and editing flags, with child nodes kept in an
 * observable collection. Each property setter raises PropertyChanged so that bound controls
 * refresh. Setting HasChildren to true inserts a blank placeholder child, and setting it to false
 * empties Items. FinishEditing leaves edit mode and then raises updateUIEvent for listeners that
 * do not use bindings.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Avalonia.Media.Imaging;
using TALRORO.DriveMapping.Code;

namespace TALRORO.DriveMapping.MainUI;

public class TreeViewWithIcons : INotifyPropertyChanged
{
    public delegate void NotifyUpdateUI();
    /// <summary>
    /// Raised only by FinishEditing, not by StartEditing or by any property setter.
    /// </summary>
    public event NotifyUpdateUI? updateUIEvent;

    protected virtual void OnUpdateUINotify()
    {
        updateUIEvent?.Invoke();
    }

    private Bitmap iconSource;
    private bool bHasChildren = false;
    private bool bInit = false;
    private bool isExpanded = false;
    private string path = "";
    private double permission = 7;
    private string text = "";
    private string localPath = "";
    private bool isEditing = false;

    public ObservableCollection<TreeViewWithIcons> Items { get; set; } = new ObservableCollection<TreeViewWithIcons>();

    public TreeViewWithIcons()
    {
#pragma warning disable CS8602 // Dereference of a possibly null reference.
        // Every new node starts with the folder icon, including the placeholder children that
        // HasChildren creates.
        this.iconSource = AvaloniaHelper.LoadBitmap("avares://SharedUI/Assets/Icons/folderIcon.png");
#pragma warning restore CS8602 // Dereference of a possibly null reference.
    }

    public void StartEditing()
    {
        this.IsEditing = true;
    }

    public void FinishEditing()
    {
        this.IsEditing = false;
        // IsEditing is cleared first, so handlers of updateUIEvent already see the node in display
        // mode.
        OnUpdateUINotify();
    }

    public bool HasChildren
    {
        get { return this.bHasChildren; }
        set
        {
            // Because of this equality check, setting true a second time does not add another
            // placeholder.
            if (this.bHasChildren != value)
            {
                this.bHasChildren = value;
                if (value)
                {
                    // Adds a placeholder child with an empty header. When Items starts empty, its
                    // Count goes from 0 to 1.
                    Items?.Add(new TreeViewWithIcons { HeaderText = string.Empty });
                }
                else
                {
                    // Removes every child, including real children that were added after the
                    // placeholder.
                    Items?.Clear();
                }
                OnPropertyChanged(nameof(HasChildren));
            }
        }
    }

    public Bitmap Icon
    {
        get { return this.iconSource; }
        set
        {
            this.iconSource = value;
            OnPropertyChanged(nameof(Icon));
        }
    }

    /// <summary>
    /// This setter and the similar ones below raise PropertyChanged even when the value has not
    /// changed, unlike IsExpanded and IsEditing.
    /// </summary>
    public string ServerPath
    {
        get { return this.path; }
        set
        {
            this.path = value;
            OnPropertyChanged(nameof(ServerPath));
        }
    }

    public double FolderPermission
    {
        get { return this.permission; }
        set
        {
            this.permission = value;
            OnPropertyChanged(nameof(FolderPermission));
        }
    }

    public string HeaderText
    {
        get { return this.text; }
        set
        {
            this.text = value;
            OnPropertyChanged(nameof(HeaderText));
        }
    }

    public string MappedLocalPath
    {
        get { return this.localPath; }
        set
        {
            this.localPath = value;
            OnPropertyChanged(nameof(MappedLocalPath));
        }
    }

    public bool IsInit
    {
        get { return this.bInit; }
        set
        {
            this.bInit = value;
            OnPropertyChanged(nameof(IsInit));
        }
    }

    public bool IsExpanded
    {
        get => isExpanded;
        set
        {
            if (isExpanded != value)
            {
                isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }
    }

    public bool IsEditing
    {
        get => isEditing;
        set
        {
            if (isEditing != value)
            {
                isEditing = value;
                OnPropertyChanged(nameof(IsEditing));
                // IsDisplayMode is computed and has no setter of its own, so its change notice
                // must be raised here.
                OnPropertyChanged(nameof(IsDisplayMode));
            }
        }
    }

    public bool IsDisplayMode => !isEditing;

    public event PropertyChangedEventHandler? PropertyChanged;

    protected virtual void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
