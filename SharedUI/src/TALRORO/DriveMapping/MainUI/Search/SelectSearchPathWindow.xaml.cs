/*
 * Lets the user pick a search folder from a tree of mapped drives and returns the choice as a
 * local path plus its cloud path in selectPathNode. Root nodes come from the mapped-drive list,
 * and each folder's children are fetched from the server only on its first expansion, through a
 * blocking list request, with IsInit marking nodes already loaded. A path passed in is opened
 * through AsyncUI.AsyncRun by walking it folder by folder, loading each missing level and
 * marshalling tree changes to the UI thread, then selecting the last folder. Selecting or
 * expanding a node rewrites selectPathNode, which is cleared on close unless OK was clicked.
 * UpdateDrives resyncs the root nodes with the current drive list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;

using TALRORO.APILibrary.API;
using TALRORO.Common;
using TALRORO.Common.Util;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.Code.WebDAV;
using TALRORO.DriveMapping.Control;
using TALRORO.WindowsPhoneDataEntities.MOD;
using WindowBase = TALRORO.DriveMapping.Code.WindowBase;

namespace TALRORO.DriveMapping.MainUI.Search;
public partial class SelectSearchPathWindow: WindowBase
{
    private bool bLoaded = false;
    /// <summary>
    /// Last node reported by SelectionChanged; OK checks it to refuse virtual folders, and a null
    /// value lets OK accept whatever selectPathNode already holds.
    /// </summary>
    private TreeViewWithIcons selectedTreeItem = null;
    /// <summary>
    /// Read by CancelSelect during closing: only an OK click keeps the chosen paths.
    /// </summary>
    private bool bOKClick = false;
    /// <summary>
    /// Path to open and select once the tree is built; empty means the first drive is shown as the
    /// default.
    /// </summary>
    private string selectedSearchPath = "";
    /// <summary>
    /// The dialog's result, rewritten on every selection or expansion and reset to empty strings
    /// when the dialog ends without OK.
    /// </summary>
    public SelectPathNode selectPathNode = new SelectPathNode();

    public SelectSearchPathWindow()
	{
		this.InitializeComponent();
	}
	public SelectSearchPathWindow(string path)
	{
		this.InitializeComponent();
        selectedSearchPath = path;
        // With _closeWindow false, OnClosing cancels the close and hides the window instead of
        // destroying it.
        this._closeWindow = false; ;
        this._enableMin = false;
        this.Title = ResManager.GetResString("SelectPathToSearchTitle");
    }
    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        // The tree is built only after the window has loaded, so treeView and textBlockPath
        // already exist.
        InitTreeRoot();
    }
    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
        treeView = this.FindControl<TreeView>("treeView");
        textBlockPath = this.FindControl<TextBlock>("textBlockPath");
    }
    private void tbnOK_Click(object? sender, RoutedEventArgs? e)
    {
        // A virtual folder cannot be a search target; the dialog stays open so another folder can
        // be picked.
        if ((selectedTreeItem != null) && (MapPathConversionHelper.IsVirtualFolder(selectedTreeItem.ServerPath)))
        {
            CustomMsgBox.Show(ResManager.GetResString("VirtualFolderCannotSelect"), this, "");
            return;
        }
        // Resets the red colour set when an input path was rejected.
        textBlockPath.Foreground = Brushes.Black;
        bOKClick = true;
        this.Close();
    }
    private void tbnCancel_Click(object? sender, RoutedEventArgs? e)
    {
        bOKClick = false;
        textBlockPath.Foreground = Brushes.Black;
        // Cancel clears the result explicitly; CancelSelect in OnClosing would clear it as well,
        // since bOKClick is false.
        selectPathNode.LocalPath = "";
        selectPathNode.CloudPath = "";
        this.Close();
    }
    private void CancelSelect()
    {
        if (!bOKClick)
        {
            selectPathNode.LocalPath = "";
            selectPathNode.CloudPath = "";
        }
    }
    protected override void OnClosing(WindowClosingEventArgs e)
    {
        if (Owner != null)
        {
            // Owner is reactivated before the window hides, so focus returns to the parent window.
            Owner.Activate();
        }
        // Must run before the close is cancelled below, so a hidden window never keeps a result
        // the user did not confirm.
        CancelSelect();
        base.OnClosing(e);
        if (!_closeWindow)
        {
            e.Cancel = true;
            this.Hide();
        }
        // Raised on every close attempt, whether the window is destroyed or only hidden.
        WindowClosing?.Invoke(this, EventArgs.Empty);
    }
    /// <summary>
    /// Event triggered when the window is closing.
    /// </summary>
    public event EventHandler? WindowClosing;
    /// <summary>
    /// Used on selection and expansion, so the result always follows the node the user last
    /// touched, not only the one confirmed with OK.
    /// </summary>
    private void UpdateTextBoxPath(string localPath, string cloudPath)
    {
        textBlockPath.Foreground = Brushes.Black;
        textBlockPath.Text = localPath;
        selectPathNode.CloudPath = cloudPath;
        selectPathNode.LocalPath = localPath;
    }
    private void InitTreeRoot()
    {
        string defaultPath = "";
        List<DirInfo> drives = MapPathConversionHelper.GetMappedDrives();
        // With no drive list the tree stays without an ItemsSource; AddRootItem later creates the
        // collection if drives appear.
        if (drives == null)
            return;

        ObservableCollection<TreeViewWithIcons> rootTreeViewList = new ObservableCollection<TreeViewWithIcons>();

        foreach (DirInfo item in drives)
        {
            TreeViewWithIcons addedTreeItem = new TreeViewWithIcons();
            addedTreeItem.HeaderText = item.driveLetter + ":";
            addedTreeItem.ServerPath = MapPathConversionHelper.ConvertMappedCloudPathToRealCloudPath(item.cloudPath);
            // HasChildren is set true without checking, so every drive shows an expander until its
            // contents are loaded.
            addedTreeItem.HasChildren = true;
            addedTreeItem.IsExpanded = false;
            addedTreeItem.Icon = AvaloniaHelper.LoadBitmap("avares://SharedUI/Assets/Icons/Drive.png");
            addedTreeItem.MappedLocalPath = MapPathConversionHelper.GetDrivePathFromDriveLetter(item.driveLetter);
            rootTreeViewList.Add(addedTreeItem);

            // Only the first drive in the list becomes the default result, so OK with no selection
            // returns that drive.
            if (string.IsNullOrEmpty(defaultPath))
            {
                defaultPath = addedTreeItem.MappedLocalPath;
                selectPathNode.CloudPath = addedTreeItem.ServerPath;
                selectPathNode.LocalPath = addedTreeItem.MappedLocalPath;
            }

            // The handler drives lazy loading: the first expansion of this node fetches its
            // children.
            addedTreeItem.PropertyChanged += treeNode_PropertyChanged;
        }
        treeView.ItemsSource = rootTreeViewList;
        if (!string.IsNullOrEmpty(selectedSearchPath))
        {
            // An input path replaces the default text; the walk may later turn it red if the path
            // is not in a mapped drive.
            ExplandInputPathThread(selectedSearchPath);
        }
        else
        {
            textBlockPath.Text = defaultPath;
        }
    }
    private void treeNode_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "IsExpanded")
        {
            // Only the first expansion loads; later expansions reuse the children because
            // ParsePathList set IsInit.
            if (sender is TreeViewWithIcons node && node.IsExpanded && !node.IsInit)
            {
                ExpandNode(node);
            }
        }
    }
    private void ExpandNode(TreeViewWithIcons node)
    {
        // Expanding a node also makes it the current result, even if it was never selected.
        UpdateTextBoxPath(node.MappedLocalPath, node.ServerPath);

        ShowLoading(GetResString("loopWaitingMsg") + "...", true, null, false);
        AsyncUI.AsyncRun<FuncResult<List<ObjItemBase>>>(() =>
        {
            return RefreshPath(node.ServerPath);
        },
        (FuncResult<List<ObjItemBase>> res) =>
        {
            if (res.status != 0 || res.ObjValue == null)
            {
                // On a failed load the node is collapsed and IsInit stays false, so expanding it
                // again retries the request; the resulting change event is ignored because the
                // node is no longer expanded.
                node.IsExpanded = false;
            }
            else
            {
                // ParsePathList fills the children and sets IsInit before the loading indicator is
                // hidden.
                ParsePathList(res, node);
            }
            HideLoading();
        });
    }
    private void ExplandInputPathThread(string selectedSearchPath)
    {
        textBlockPath.Text = selectedSearchPath;
        // Waits about 100 ms off the current call before the loading indicator is shown and the
        // walk starts.
        AsyncUI.AsyncRun<bool>(() =>
        {
            Thread.Sleep(100);
            return true;
        },
        (bool res) =>
        {
            ShowLoading(GetResString("loopWaitingMsg") + "...", true, null, false);
            AsyncUI.AsyncRun<bool>(() =>
            {
                // The walk blocks on server requests, so it runs inside AsyncRun and reaches the
                // tree only through the dispatcher.
                ExplandInputPath(selectedSearchPath);
                return true;
            },
            (bool dictRes) =>
            {
                HideLoading();
            });
        });
    }
    private void ExplandInputPath(string inputPath)
    {
        // Returns the loaded node for the second-to-last folder, or null when the path is invalid,
        // a load failed, or the path names only the drive.
        TreeViewWithIcons? parentTreeItem = CreateParentTreeForInputPath(inputPath);
        CreateTreeNodeForLastFolder(parentTreeItem, inputPath);
    }
    private TreeViewWithIcons? CreateParentTreeForInputPath(string inputPath)
    {
        string driveFullName = MapPathConversionHelper.GetDriveFromPath(inputPath);
        string selectedMappedLocalPath = "";
        string realCloudRootPath = "";
        var drives = MapPathConversionHelper.GetMappedDrives();
        TreeViewWithIcons? parentTreeItem = null;
        TreeViewWithIcons? treeViewItem = null;
        bool bFailed = false;
        bool bInValidPath = false;
        bool bFoundDrive = false;
        // A null drive list behaves like an empty one, which leaves bFoundDrive false and reports
        // the path as invalid.
        foreach (var drive in drives ?? new List<DirInfo>())
        {
            // Drive names are compared case-insensitively in the form letter plus colon; once a
            // load has failed, no further drive can match.
            if (string.Equals(drive.driveLetter + ":", driveFullName, StringComparison.OrdinalIgnoreCase) && !bFailed)
            {
                bFoundDrive = true;
                realCloudRootPath = MapPathConversionHelper.ConvertMappedCloudPathToRealCloudPath(drive.cloudPath);
                selectedMappedLocalPath = MapPathConversionHelper.GetDrivePathFromDriveLetter(drive.driveLetter);
                string[] folders = MapPathConversionHelper.ParsePath(inputPath);
                foreach (var folder in folders)
                {
                    // Entries equal to the drive name are skipped, so the walk starts at the first
                    // real folder below the drive.
                    if (!string.Equals(folder, driveFullName, StringComparison.OrdinalIgnoreCase))
                    {
                        // On the first folder parentTreeItem is null, so this looks up the drive's
                        // root node by its mapped path; later it finds the node for the folder
                        // added in the previous step.
                        parentTreeItem = FindChildTreeViewItem(parentTreeItem, selectedMappedLocalPath);
                        if (parentTreeItem == null)
                        {
                            break;
                        }
                        // Example: drive path Z:\ and folder A give Z:\A, since trailing
                        // backslashes are trimmed before one is added.
                        selectedMappedLocalPath = selectedMappedLocalPath.TrimEnd('\\') + "\\" + folder;

                        treeViewItem = FindChildTreeViewItem(parentTreeItem, selectedMappedLocalPath);
                        // The parent's children are fetched only if the next folder is missing and
                        // the parent was never loaded.
                        if (treeViewItem == null && !parentTreeItem.IsInit)
                        {
                            // RefreshPath blocks this thread until the server answers.
                            FuncResult<List<ObjItemBase>> result = RefreshPath(parentTreeItem.ServerPath);
                            if (result.status != 0 || result.ObjValue == null)
                            {
                                bFailed = true;
                            }
                            // ParsePathList changes the tree, so it runs on the UI thread; Invoke
                            // waits, so bInValidPath is set before it is read below.
                            Dispatcher.UIThread.Invoke(() =>
                            {
                                if (!bFailed)
                                {
                                    ParsePathList(result, parentTreeItem);
                                    // After a successful load, a still-missing child means the
                                    // folder does not exist on the server.
                                    if (parentTreeItem.IsInit && (FindChildTreeViewItem(parentTreeItem, selectedMappedLocalPath) == null))
                                    {
                                        bInValidPath = true;
                                    }
                                }
                            });
                            if (bFailed|| bInValidPath)
                            {
                                break;
                            }
                        }
                        else if (treeViewItem == null && parentTreeItem.IsInit)
                        {
                            bInValidPath = true;
                            break;
                        }
                    }
                }
            }
        }
        // A missing folder or an unknown drive turns the shown path red and shows a message; the
        // red colour stays until OK, Cancel or a new selection resets it.
        if (bInValidPath || !bFoundDrive)
        {
            Dispatcher.UIThread.Invoke(() =>
            {
                textBlockPath.Foreground = Brushes.Red;
                CustomMsgBox.Show(ResManager.GetResString("InvalidSearchPathInMappedDrive"), this, "");
            });
            return null;
        }


        // A failed request returns null without a message, leaving the shown text unchanged.
        if (bFailed)
        {
            return null;
        }
        return parentTreeItem;
    }
    /// <summary>
    /// Loads the target only while it is still unloaded; a target already loaded is selected
    /// directly. Selecting it raises SelectionChanged, which updates the shown path and
    /// selectPathNode.
    /// </summary>
    private void CreateTreeNodeForLastFolder(TreeViewWithIcons? parentTreeItem, string inputPath)
    {
        if (parentTreeItem != null)
        {
            TreeViewWithIcons? inputTreeItem = FindChildTreeViewItem(parentTreeItem, inputPath);
            bool bFailed = false;
            // The last folder is located by the full input path, which must equal a node's
            // MappedLocalPath apart from case.
            if (inputTreeItem != null && !inputTreeItem.IsInit)
            {
                FuncResult<List<ObjItemBase>> result = RefreshPath(inputTreeItem.ServerPath);
                if (result.status != 0 || result.ObjValue == null)
                {
                    bFailed = true;
                }
                // On a failed load the node is neither filled nor selected, so the shown text
                // remains the raw input path.
                Dispatcher.UIThread.Invoke(() =>
                {
                    if (!bFailed)
                    {
                        ParsePathList(result, inputTreeItem);
                        treeView.SelectedItem = inputTreeItem;
                    }
                });
            }
            else if (inputTreeItem != null)
            {
                // The path is also written here directly, in addition to the SelectionChanged
                // update described above.
                Dispatcher.UIThread.Invoke(() =>
                {
                    treeView.SelectedItem = inputTreeItem;
                    UpdateTextBoxPath(inputTreeItem.MappedLocalPath, inputTreeItem.ServerPath);
                });
            }
        }
    }
    /// <summary>
    /// Wired to the tree's selection event; a new selection updates the result and, for an unloaded
    /// node, sets IsExpanded so treeNode_PropertyChanged starts the lazy load.
    /// </summary>
    private void SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        try
        {
            if (e.AddedItems.Count > 0)
            {
                selectedTreeItem = e.AddedItems[0] as TreeViewWithIcons;
                if (selectedTreeItem != null)
                {
                    UpdateTextBoxPath(selectedTreeItem.MappedLocalPath, selectedTreeItem.ServerPath);
                    if (selectedTreeItem.HasChildren && !selectedTreeItem.IsInit)
                    {
                        selectedTreeItem.IsExpanded = true;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Errors are only logged, so a failed selection leaves the previous result in place.
            LogUtil.LogError(ex.Message);
        }
    }
    #region "API"
    /// <summary>
    /// Turns the callback-based list request into a synchronous call: the callback stores its
    /// result and signals the event, and WaitOne has no timeout, so the caller waits until the
    /// callback runs.
    /// </summary>
    private static FuncResult<List<ObjItemBase>> RefreshPath(string path)
    {
        DateTime startTime = DateTime.Now;
        ManualResetEvent mre = new ManualResetEvent(false);
        FuncResult<List<ObjItemBase>> res = new FuncResult<List<ObjItemBase>>();
        APIBase<List<ObjItemBase>> apiGetFileFolderList = new APIGetFileFolderList(path, 0, false, 0, 3000);
        apiGetFileFolderList.ActionCallback = (ret) =>
        {
            res = ret;
            mre.Set();
        };
        apiGetFileFolderList.SendRequestToServer();
        mre.WaitOne();

        TimeSpan srvTime = DateTime.Now.Subtract(startTime);
        return res;
    }
    #endregion
    #region "SetPathList"
    void ParsePathList(FuncResult<List<ObjItemBase>> result, TreeViewWithIcons parentNode)
    {

        // A failed result leaves the node untouched, including its IsInit flag, so it can be
        // loaded again later.
        if (result.status == 0 && result.ObjValue != null)
        {
            // Existing children are dropped first, so reloading a node never duplicates entries.
            parentNode.Items.Clear();
            parentNode.IsInit = true;
            foreach (var ret in (List<ObjItemBase>)result.ObjValue)
            {
                string objPath = ret.ObjPath;
                // An entry whose path equals the parent's own server path is skipped, so the
                // folder is not listed as its own child.
                if (parentNode.ServerPath.CompareTo(objPath) != 0)
                {
                    string objKey = ret.ObjName;
                    var addedTreeItem = new TreeViewWithIcons();
                    addedTreeItem.HeaderText = objKey;
                    addedTreeItem.ServerPath = objPath;
                    addedTreeItem.FolderPermission = ret.Permission;
                    // Children are marked as having children without checking; an empty folder
                    // shows no items once it is expanded and loaded.
                    addedTreeItem.HasChildren = true;
                    // The child's local path is derived from its cloud path relative to the
                    // parent's cloud and local paths.
                    addedTreeItem.MappedLocalPath = MapPathConversionHelper.ConvertCloudPathToMappedLocalPath(objPath, parentNode.ServerPath, parentNode.MappedLocalPath);
                    addedTreeItem.PropertyChanged += treeNode_PropertyChanged;
                    parentNode.Items.Add(addedTreeItem);
                }
            }
            AddWellaNoShareFolder(parentNode);
        }
    }
    private void AddWellaNoShareFolder(TreeViewWithIcons storageNode)
    {
        // Only the node whose server path is a single backslash gets the extra WellaNoShare child,
        // whose server path is two backslashes.
        if ((storageNode != null) && (storageNode.ServerPath == "\\"))
        {
            string objKey = "WellaNoShare";
            var addedTreeItem = new TreeViewWithIcons();
            addedTreeItem.HeaderText = objKey;
            addedTreeItem.ServerPath = "\\\\";
            addedTreeItem.FolderPermission = 7; //set "WellaNoShare" folder full control permission
            addedTreeItem.HasChildren = true;
            // Example: a storage node mapped at Z:\ gives Z:\ followed by the folder name, because
            // the trailing backslash is trimmed before one is added.
            addedTreeItem.MappedLocalPath = storageNode.MappedLocalPath.TrimEnd('\\') + "\\" + objKey;
            addedTreeItem.PropertyChanged += treeNode_PropertyChanged;
            storageNode.Items.Add(addedTreeItem);
        }
    }
    TreeViewWithIcons? FindRootTreeItem(string localPath)
    {
        // The walk calls this from a background thread, so tree access must be moved onto the UI
        // thread.
        if (Dispatcher.UIThread.CheckAccess())
        {
            // 当前线程是 UI 线程，直接操作
            return FindRootTreeItemInternal(localPath);
        }
        return Dispatcher.UIThread.Invoke(() =>
        {
            return FindRootTreeItemInternal(localPath);
        });
    }
    TreeViewWithIcons? FindRootTreeItemInternal(string localPath)
    {
        // Returns null when no roots have been built, for example when the drive list was null.
        if (treeView.ItemsSource is not IEnumerable<TreeViewWithIcons> rootTreeViewList)
        {
            return null;
        }
        foreach (TreeViewWithIcons rootNode in rootTreeViewList)
        {
            if (string.Equals(localPath,rootNode.MappedLocalPath, StringComparison.OrdinalIgnoreCase))
            {
                return rootNode;
            }
        }
        return null;
    }
    /// <summary>
    /// Searches depth-first, but only descends into loaded nodes, so it never triggers a server
    /// request; null means not found among what is loaded.
    /// </summary>
    TreeViewWithIcons? FindChildTreeViewItem(TreeViewWithIcons? parent, string localPath)
    {
        if (parent == null)
        {
            return FindRootTreeItem(localPath);
        }
        // A parent whose own path matches is returned itself, so asking for a node's own path
        // yields that node.
        if (string.Equals(parent.MappedLocalPath,localPath, StringComparison.OrdinalIgnoreCase))
        {
            return parent;
        }
        foreach (TreeViewWithIcons? node in parent.Items)
        {
            if (node != null)
            {
                if (string.Equals(node.MappedLocalPath, localPath, StringComparison.OrdinalIgnoreCase))
                {
                    return node;
                }
                else if (node.IsInit)
                {
                    TreeViewWithIcons? subNode = FindChildTreeViewItem(node, localPath);
                    if (subNode != null)
                    {
                        return subNode;
                    }
                }
            }
        }
        return null;
    }
    #endregion
    /// <summary>
    /// Refreshes a hidden, reused window: the OK flag is reset, stale drives are removed before new
    /// ones are added, and then the given path is opened.
    /// </summary>
    public void UpdateDrives(string inputPath)
    {
        bOKClick = false;
        DeleteRootItem();
        CheckNewDrive();
        if (!string.IsNullOrEmpty(inputPath))
        {
            ExplandInputPathThread(inputPath);
        }

    }
    private void CheckNewDrive()
    {
        var drives = MapPathConversionHelper.GetMappedDrives();
        if (drives == null)
            return;

        foreach (var item in drives)
        {
            // A drive whose letter stayed but whose cloud path changed was removed by
            // DeleteRootItem, so it is added back here with its new cloud path.
            if (IsNewDrive(item))
            {
                AddRootItem(item);
            }
        }
    }
    private void AddRootItem(DirInfo item)
    {
        if (item == null)
        {
            return;
        }

        TreeViewWithIcons addedTreeItem = new TreeViewWithIcons();
        addedTreeItem.HeaderText = item.driveLetter + ":";
        addedTreeItem.ServerPath = MapPathConversionHelper.ConvertMappedCloudPathToRealCloudPath(item.cloudPath);
        addedTreeItem.HasChildren = true;
        addedTreeItem.Icon = AvaloniaHelper.LoadBitmap("avares://SharedUI/Assets/Icons/Drive.png");
        addedTreeItem.MappedLocalPath = MapPathConversionHelper.GetDrivePathFromDriveLetter(item.driveLetter);

        // Creates the root collection when none exists yet, such as after InitTreeRoot got no
        // drive list.
        if (treeView.ItemsSource is not ObservableCollection<TreeViewWithIcons> rootTreeViewList)
        {
            rootTreeViewList = new ObservableCollection<TreeViewWithIcons>();
            treeView.ItemsSource = rootTreeViewList;
        }
        rootTreeViewList.Add(addedTreeItem);
        // Unlike InitTreeRoot, this does not change the default result in selectPathNode.
        addedTreeItem.PropertyChanged += treeNode_PropertyChanged;
    }
    /// <summary>
    /// A drive counts as new when no root node has its mapped path, compared case-insensitively;
    /// cloud paths are not compared here.
    /// </summary>
    private bool IsNewDrive(DirInfo driveInfo)
    {
        if (driveInfo == null)
        {
            return true;
        }
        string mappedDrive = MapPathConversionHelper.GetDrivePathFromDriveLetter(driveInfo.driveLetter);

        if (treeView.ItemsSource is not IEnumerable<TreeViewWithIcons> rootTreeViewList)
        {
            return true;
        }
        foreach (TreeViewWithIcons rootNode in rootTreeViewList)
        {
            if (string.Equals(mappedDrive, rootNode.MappedLocalPath, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
        }
        return true;
    }
    private void DeleteRootItem()
    {
        if (treeView.ItemsSource is not ObservableCollection<TreeViewWithIcons> rootTreeViewList)
        {
            return;
        }
        // Stale roots are collected first and removed afterwards, because removing from an
        // ObservableCollection while enumerating it throws.
        List<TreeViewWithIcons> list = new List<TreeViewWithIcons>();
        foreach (TreeViewWithIcons rootNode in rootTreeViewList)
        {
            if (!IsValidDeleteDrive(rootNode.MappedLocalPath, rootNode.ServerPath))
            {
                list.Add(rootNode);
            }
        }
        foreach (TreeViewWithIcons item in list)
        {
            rootTreeViewList.Remove(item);
        }
    }
    /// <summary>
    /// Returns true when a current drive has the same mapped path and real cloud path, meaning the
    /// root node stays; a null drive list makes every root stale.
    /// </summary>
    private bool IsValidDeleteDrive(string drive, string cloudPath)
    {
        var drives = MapPathConversionHelper.GetMappedDrives();
        if (drives == null)
            return false;

        foreach (var item in drives)
        {
            string mappedDrive = MapPathConversionHelper.GetDrivePathFromDriveLetter(item.driveLetter);
            string newCloudPath = MapPathConversionHelper.ConvertMappedCloudPathToRealCloudPath(item.cloudPath);
            if (string.Equals(drive, mappedDrive, StringComparison.OrdinalIgnoreCase) && string.Equals(newCloudPath, cloudPath, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Removes all root nodes; loaded children go with them, so the next walk loads again from the
    /// server.
    /// </summary>
    public void clearAllAfterLogoff()
    {
        if (treeView.ItemsSource is ObservableCollection<TreeViewWithIcons> rootTreeViewList)
        {
            rootTreeViewList.Clear();
        }
    }
    /// <summary>
    /// Returns the result object, holding the chosen local and cloud paths after OK, or empty
    /// strings after Cancel or any other close.
    /// </summary>
    public static async Task<SelectPathNode> ShowSelectSearchPathDialog(Window parentWindow, string path)
    {
        var newWindow = new SelectSearchPathWindow(path);
        newWindow.Owner = parentWindow; // 设置 Owner
        await newWindow.ShowDialog(parentWindow);

        return newWindow.selectPathNode;
    }   
}
