/*
 * Shows search results for a mapped drive in a sortable grid and opens the chosen file or its
 * folder. Reload turns each SearchResultInfo into a FileItem with a mapped local path, size text
 * and type label, and adds it to the observable items list. The grid reads that list through a
 * DataGridCollectionView, and a comparer is attached to each column once the control enters the
 * visual tree. Opening a file first asks the proxy's cache database whether the path is known. The
 * file or its containing folder is then launched, with OnShowLoopDlgEvent and OnHideLoopDlgEvent
 * raised around the work.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using TALRORO.APILibrary.MOD;
using TALRORO.Common.Util;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.Code.WebDAV;
using TALRORO.DriveMapping.Code.WebDAV.Windows;
using TALRORO.DriveMapping.Control;
using TALRORO.DriveMapping.Resources;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using WebDAVProxyCore.Command.ClientCommandHelper;
using WebDAVProxyCore.Util;

namespace TALRORO.DriveMapping.MainUI.Search
{
    public partial class SearchResultUserControl : UserControl
    {
        /// <summary>
        /// Set as the DataContext in the constructor, so XAML bindings on this control resolve
        /// against it.
        /// </summary>
        public ColumnViewModel ColumnViewModel { get; set; } = new ColumnViewModel();
        private DataGridCollectionView _collectionView;
        private ListSortDirection _lastDirection;

        public event EventHandler? OnShowLoopDlgEvent;
        public event EventHandler? OnHideLoopDlgEvent;
        public ObservableCollection<FileItem> items = new ObservableCollection<FileItem>();
        /// <summary>
        /// Maps each localized column header text to its sort key; filled once by
        /// InitCompareByDict.
        /// </summary>
        private Dictionary<string, CompareBy> compareByDict = new Dictionary<string, CompareBy>();

        private string upArrow = @" ^";
        private string downArrow = @" v";
        List<SearchResultType> loadedRecentList = new List<SearchResultType>();
        /// <summary>
        /// Type label shown for every folder row, computed once in the constructor.
        /// </summary>
        private string strFolderDescr;

        public event EventHandler? UpdateItemsCountEvent;

        public SearchResultUserControl()
        {
            InitializeComponent();

            // Bindings in the loaded XAML resolve only after this assignment, so it has to follow
            // InitializeComponent.
            this.DataContext = this.ColumnViewModel;

            // The shell description of an existing folder is used as the generic folder label, so
            // folders skip the per-item lookup in Reload.
            strFolderDescr = FileTypeDescription.GetFileTypeDescriptionEx(@"C:\ProgramData", true);

            InitCompareByDict();

            // The grid reads items through this view, so each Clear or Add on items shows up in
            // the grid without resetting ItemsSource.
            _collectionView = new DataGridCollectionView(items);
            fileListView.ItemsSource = _collectionView;

            fileListView.Sorting += FileListView_Sorting;
        }

        /// <summary>
        /// Load must run before the FindControl lookups, and fileListView must be found before its
        /// ContextMenu and SelectionChanged are used.
        /// </summary>
        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
            fileListView = this.FindControl<DataGrid>("fileListView");
            emptyMessage = this.FindControl<TextBlock>("emptyMessage");
            OverlayPanel = this.FindControl<Grid>("OverlayPanel");
            MessageText = this.FindControl<TextBlock>("MessageText");
            ContextMenu_RightMenu = fileListView.ContextMenu;
            fileListView.SelectionChanged += FileListView_SelectionChanged;
        }

        private void FileListView_Sorting(object? sender, DataGridColumnEventArgs e)
        {
        }

        /// <summary>
        /// Columns are created from XAML by the time the control is attached, so the comparers are
        /// set here rather than in the constructor; each attach replaces them with new comparers.
        /// </summary>
        protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnAttachedToVisualTree(e);
            SetupColumnComparers();
        }

        private void SetupColumnComparers()
        {
            // The comparers are tied to column positions, so the XAML column order must be Name,
            // InFolder, Size, Type, DateModified, DateCreated; with fewer than six columns none
            // are set.
            if (fileListView.Columns.Count >= 6)
            {
                fileListView.Columns[0].CustomSortComparer = new SearchDataComparer(CompareBy.Name);
                fileListView.Columns[1].CustomSortComparer = new SearchDataComparer(CompareBy.InFolder);
                fileListView.Columns[2].CustomSortComparer = new SearchDataComparer(CompareBy.Size);
                fileListView.Columns[3].CustomSortComparer = new SearchDataComparer(CompareBy.Type);
                fileListView.Columns[4].CustomSortComparer = new SearchDataComparer(CompareBy.DateModified);
                fileListView.Columns[5].CustomSortComparer = new SearchDataComparer(CompareBy.DateCreated);
            }
        }

        void InitCompareByDict()
        {
            // Dictionary.Add throws on a duplicate key, so two header resources with the same text
            // would make the constructor fail.
            compareByDict.Add(ResManager.GetResString("NameColumnHeader"), CompareBy.Name);
            compareByDict.Add(ResManager.GetResString("InFolderColumnHeader"), CompareBy.InFolder);
            compareByDict.Add(ResManager.GetResString("SizeColumnHeader"), CompareBy.Size);
            compareByDict.Add(ResManager.GetResString("TypeColumnHeader"), CompareBy.Type);
            compareByDict.Add(ResManager.GetResString("DateModifiedColumnHeader"), CompareBy.DateModified);
            compareByDict.Add(ResManager.GetResString("DateCreatedColumnHeader"), CompareBy.DateCreated);
        }

        private void FileListView_SelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            // The first two context menu entries are taken as Open and Open file location; they
            // change only when both are MenuItems.
            var copyItem = ContextMenu_RightMenu.Items;
            if (copyItem.Count >= 2)
            {
                if (copyItem[0] is MenuItem menuItem_OpenFile)
                {
                    if (copyItem[1] is MenuItem menuItem_OpenFileLocation)
                    {
                        // Both entries are enabled exactly when the grid has a selected row, so
                        // the menu never acts on an empty selection.
                        var enableFlag = fileListView.SelectedItem != null ? true : false;
                        menuItem_OpenFile.IsEnabled = enableFlag;
                        menuItem_OpenFileLocation.IsEnabled = enableFlag;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the whole result list: every call clears items first, even when reloadItems is
        /// null, and then refreshes the empty message and raises UpdateItemsCountEvent.
        /// </summary>
        public void Reload(List<SearchResultInfo> reloadItems, string cloudPath, string localPath, bool bIncludeSubFolder = false, bool bCloud = false)
        {
            items.Clear();

            // Chooses how each result path is mapped: a cloud share path maps straight onto
            // localPath, any other path first resolves its share's local root with
            // GetShareLocalPath.
            bool bCloudPath = MapPathConversionHelper.IsCloudSharePath(cloudPath);

            // Every row gets the same black text and the local search type label, whatever the
            // result's source.
            IBrush color = Brushes.Black;

            string searchResultType = ResManager.GetResString("SearchLocalType");

            if (reloadItems != null)
            {
                for (int i = 0; i < reloadItems.Count; i++)
                {
                    // A failure on one result is logged and only that row is dropped; the rest
                    // still load.
                    try
                    {
                        var item = reloadItems[i];
                        string name = item.ObjName;
                        string inFolder = "";

                        if (bCloudPath)
                        {
                            inFolder = MapPathConversionHelper.ConvertCloudPathToMappedLocalPath(item.ObjPath, cloudPath, localPath);
                        }
                        else
                        {
                            var localPath1 = MapPathConversionHelper.GetShareLocalPath(item.ObjPath, localPath);
                            inFolder = MapPathConversionHelper.ConvertCloudPathToMappedLocalPath(item.ObjPath, cloudPath, localPath1);
                        }

                        // In cloud mode a folder result's path gets its own name appended, so
                        // InFolder names the folder itself.
                        if (item.IsFolder && bCloud)
                        {
                            inFolder = Path.Combine(inFolder, name);
                        }

                        // Without subfolders, results whose mapped path is outside localPath are
                        // skipped, so they count toward neither items nor the total.
                        if (!bIncludeSubFolder && !MapPathConversionHelper.InCurrentPath(inFolder, localPath))
                            continue;

                        string type = "";
                        if (item.IsFolder)
                        {
                            type = strFolderDescr;
                        }
                        else
                        {
                            // Files get their type from the mapped path itself, for example its
                            // extension, rather than from the cloud data.
                            type = FileTypeDescription.GetFileTypeDescription(inFolder, true);
                        }
                        string size = StringUtil.FormatSize(item.ObjSize);

                        items.Add(new FileItem { Name = name, InFolder = inFolder, Size = size, Type = type, DateModified = item.ModifyTime, DateCreated = item.CreateTime, NameTextColor = color, InFolderTextColor = color, SearchType = searchResultType });
                    }
                    catch (Exception ex)
                    {
                        LogUtil.LogError(ex.Message);
                    }
                }
            }

            // Runs after the loop, so an empty or fully filtered result shows the message and
            // hides the grid.
            UpdateEmptyMessage(bCloud);

            if (UpdateItemsCountEvent != null)
            {
                UpdateItemsCountEvent(this, System.EventArgs.Empty);
            }
        }

        public int GetValidCount()
        {
            return items.Count();
        }

        /// <summary>
        /// Clears the rows and updates the count through the event; the empty message and grid
        /// visibility stay as they were.
        /// </summary>
        public void ClearWithDifferentPath()
        {
            items.Clear();

            if (UpdateItemsCountEvent != null)
            {
                UpdateItemsCountEvent(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Passing true makes an empty list show the NoItemsFound text.
        /// </summary>
        public void clearAllAfterLogoff()
        {
            items.Clear();

            UpdateEmptyMessage(true);
        }

        public int GetItmesCount()
        {
            return items.Count;
        }

        /// <summary>
        /// Handled is set even with nothing selected, so the double tap does not travel further up
        /// the tree.
        /// </summary>
        private void FileListView_DoubleTapped(object? sender, TappedEventArgs e)
        {
            if (fileListView.SelectedItem is FileItem selectedItem)
            {
                OpenFile(selectedItem.InFolder);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Walks up the Parent chain from current and returns the first control of type T, or null
        /// at the root; a parent that is not a Control makes the cast throw.
        /// </summary>
        private static T? FindAncestor<T>(Avalonia.Controls.Control? current) where T : Avalonia.Controls.Control
        {
            while (current != null)
            {
                if (current is T result)
                    return result;
                current = (Avalonia.Controls.Control?)current.Parent;
            }
            return null;
        }

        private void ShowOverlayMessage(string message)
        {
            MessageText.Text = message;
            var OverlayPanelEx = OverlayPanel as Visual;
            OverlayPanelEx.IsVisible = true;
        }

        private void HideOverlay()
        {
            var OverlayPanelEx = OverlayPanel as Visual;
            OverlayPanelEx.IsVisible = false;
        }

        /// <summary>
        /// Asks the proxy whether the path is known to its cache database by searching the parent
        /// folder for the file's name, with size and time filters off.
        /// </summary>
        private bool IsPathExistInCacheDB(string path)
        {
            string? localDir = Path.GetDirectoryName(path);

            string proxyDirPath = ProxyServer.ConvertExplorerPathToProxyPath(localDir);
            // The host name and port that own the path become the target of the search request.
            Tuple<string, int> host = ProxyServer.GetHostWithLocalPath(path);

            SearchConditionInfo searchInfo = new SearchConditionInfo();
            searchInfo.SearchName = Path.GetFileName(path);
            searchInfo.SearchFolderPath = MapPathConversionHelper.ConvertLocalPathToCloudPath(localDir);
            searchInfo.IsFilterSize = false;
            searchInfo.IsFilterTime = false;

            StringBuilder strBuilder = new StringBuilder();
            strBuilder.AppendLine(@"<HTML>");
            strBuilder.AppendLine(@"<body>");
            strBuilder.AppendLine(searchInfo.ToHtmlBody());
            strBuilder.AppendLine(@"</body>");
            strBuilder.AppendLine(@"</HTML>");


            LogUtil.LogInfo("[SearchResultUserControl] - request: " + strBuilder.ToString() + ".");
            // The request body is a minimal HTML page wrapping the condition's HTML; the reply is
            // parsed with the RETURN_ prefix.
            string sResult = ProxyServer.TryToSendMsgToProxyClientSearch(proxyDirPath, host.Item1, host.Item2, strBuilder.ToString());

            if (!string.IsNullOrEmpty(sResult))
            {
                ParseCommandHtmlString info = new ParseCommandHtmlString("RETURN_");
                info.ParseHtmlString(sResult);
                string sStatus = info.GetValue("RETURN_STATUS", 0);
                // Returns true only when RETURN_STATUS is "0" and RETURN_TOTAL is above zero:
                // status "0" with total "2" gives true, total "0" or a non-zero status gives
                // false, and so does an empty reply.
                if (!string.IsNullOrEmpty(sStatus) && (sStatus == "0"))
                {
                    string sTotal = info.GetValue("RETURN_TOTAL", 0);
                    if (!string.IsNullOrEmpty(sTotal))
                    {
                        int nTotal = StringUtil.StrToInt(sTotal);
                        if (nTotal > 0)
                        {
                            LogUtil.LogInfo("[SearchResultUserControl] - " + path + " exists in cache DB.");
                            return true;
                        }
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// Raises OnShowLoopDlgEvent first; the first delegate's result decides in the second
        /// whether the path itself or its parent folder is launched.
        /// </summary>
        private void OpenFile(string filePath)
        {
            if (OnShowLoopDlgEvent != null)
            {
                OnShowLoopDlgEvent(this, System.EventArgs.Empty);
            }

            AsyncUI.AsyncRun(
            () =>
            {
                bool bRes = true;

                try
                {
                    // Paths unknown to the cache lead to listing the containing folder's files; an
                    // exception in the check or the listing sets the result to false.
                    if (!IsPathExistInCacheDB(filePath))
                    {
                        string? localDir = Path.GetDirectoryName(filePath);

                        string[] files = System.IO.Directory.GetFiles(localDir);
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.LogError("[SearchResultUserControl] - Path: " + Path.GetDirectoryName(filePath) + ", ex:" + ex.Message);
                    return false;
                }
                return bRes;
            },
            (bRes) =>
            {
                // With a false result the parent folder is opened through the shell instead of the
                // file, and the handler returns before the file launch.
                if (!bRes)
                {
                    try
                    {
                        Process.Start(new ProcessStartInfo { FileName = Path.GetDirectoryName(filePath), UseShellExecute = true });
                    }
                    catch (Exception ex)
                    {
                        LogUtil.LogError("[SearchResultUserControl] - Path: " + Path.GetDirectoryName(filePath) + ", ex:" + ex.Message);
                    }
                    finally
                    {
                        // Hide is raised in finally on both paths, so each show from this method
                        // is paired with a hide once the second delegate runs.
                        if (OnHideLoopDlgEvent != null)
                        {
                            OnHideLoopDlgEvent(this, System.EventArgs.Empty);
                        }
                    }
                    return;
                }

                try
                {
                    // UseShellExecute hands the path to the shell, so the file opens in its
                    // associated application.
                    Process.Start(new ProcessStartInfo { FileName = filePath, UseShellExecute = true });
                }
                catch (Exception ex)
                {
                    if (ex is Win32Exception win32Exception)
                    {
                        // If the error code is ERROR_CANCELLED (1223),
                        // it means that there was no associated application and the user did not select one
                        if (win32Exception.NativeErrorCode != 1223)
                        {
                            LogUtil.LogError("[SearchResultUserControl] - Path: " + filePath + ", ex:" + ex.Message);

                            CustomMsgBox.Show(ex.Message, MainWindow._mainW, "");
                        }
                    }
                    else
                    {
                        LogUtil.LogError("[SearchResultUserControl] - Path: " + filePath + ", ex:" + ex.Message);

                        CustomMsgBox.Show(ex.Message, MainWindow._mainW, "");
                    }
                }
                finally
                {
                    if (OnHideLoopDlgEvent != null)
                    {
                        OnHideLoopDlgEvent(this, System.EventArgs.Empty);
                    }
                }

            });
        }

        /// <summary>
        /// Uses the same InFolder value as a double tap; nothing happens without a selected
        /// FileItem.
        /// </summary>
        private void OpenFileMenuItem_Click(object? sender, RoutedEventArgs e)
        {
            if (fileListView.SelectedItem is not FileItem selectedItem)
                return;

            OpenFile(selectedItem.InFolder);
        }

        private void OpenFileLocationMenuItem_Click(object? sender, RoutedEventArgs e)
        {
            if (fileListView.SelectedItem is not FileItem selectedItem)
                return;

            // The DirectoryInfo constructor runs outside the try, so an invalid InFolder value
            // throws from this handler.
            DirectoryInfo dInfo = new DirectoryInfo(selectedItem.InFolder);
            DirectoryInfo? parentInfo = dInfo.Parent;
            string localDir = parentInfo?.FullName ?? "";
            // A root path has no parent, so nothing opens for it; only errors from opening the
            // folder are caught and logged.
            if (parentInfo != null)
            {
                try
                {
                    FileExplorerMgr.OpenFolder(localDir);
                }
                catch (Exception ex)
                {
                    LogUtil.LogError("[SearchResultUserControl] - Path: " + parentInfo.FullName + ", ex:" + ex.Message);
                }
            }
        }
        /// <summary>
        /// Shows either the grid or the message, never both; bCloud picks the message: NoItemsFound
        /// for a finished search, SwitchToSearchClound otherwise.
        /// </summary>
        private void UpdateEmptyMessage(bool bCloud = true)
        {
            if (items.Count == 0)
            {
                emptyMessage.IsVisible = true;
                fileListView.IsVisible = false;
                if (bCloud)
                {
                    emptyMessage.Text = ResManager.GetResString("NoItemsFound");
                }
                else
                {
                    emptyMessage.Text = ResManager.GetResString("SwitchToSearchClound");
                }

            }
            else
            {
                emptyMessage.IsVisible = false;
                fileListView.IsVisible = true;
            }
        }
    }
}
