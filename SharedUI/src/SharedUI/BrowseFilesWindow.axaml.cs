/*
 * Runs a two-pane file transfer window: the local list is loaded directly through
 * BrowseFilesViewModel, while the remote list, new folders, deletes and renames are requested
 * through SendFILECmdMessage with Base64-encoded paths and names. Replies come back through
 * ReloadRemoteList and GotFileCMDBack, which only accept results for the folder held in
 * remoteCurrentPath, the last remote path that listed successfully. Uploads, downloads and task
 * stop/resume/remove are handed to the owner through the public Action fields. The constructor
 * wires the input handlers, Loaded restores the saved local and remote paths and binds the
 * transfer list, Closing saves those paths, and OnClosed disposes the subscriptions.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using BusinessLogic.WebRTC.Transfer;
using BusinessLogic.WebRTC.Transfer.data;
using BusinessLogic.WebRTC.Transfer.filefolder;
using BusinessLogic.WebRTC.Transfer.util;
using TALRORO.Common.Util;
using ReactiveUI;
using SharedUI.Controls;
using SharedUI.MainUI;
using SharedUI.ViewModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace SharedUI
{
    public partial class BrowseFilesWindow : Window, IDisposable
    {

        /// <summary>
        /// Serves as the DataContext; every list, path, message and dialog shown in the window
        /// lives on this view model.
        /// </summary>
        BrowseFilesViewModel browseFilesViewModel = new BrowseFilesViewModel();
        UserTitleBar customTitleBar;
        /// <summary>
        /// Receives the IDs picked by SelectedTaskIDs plus the update type that the stop, resume
        /// and remove buttons map to.
        /// </summary>
        public Action<List<short>, TaskUpdateType> UpdateTaskState;
        /// <summary>
        /// The two auth codes key the saved path pair (read in Loaded, saved in Closing) and the
        /// per-remote transfer totals and history.
        /// </summary>
        string RemoteCode;
        string LocalCode;
        private ScrollBar _localVerticalScrollBar;
        private ScrollBar _remoteVerticalScrollBar;
        private ScrollBar _historyVerticalScrollBar;
        private ScrollBar _transferVerticalScrollBar;
        const int _dataGridRowHeight = 22; // 数据行高度
        /// <summary>
        /// Local back stack: pushed when a local folder is opened by double-click or Enter, popped
        /// by OnLocalBack.
        /// </summary>
        private readonly Stack<string> _history = new Stack<string>();
        /// <summary>
        /// Remote back stack: pushed only in ReloadRemoteList, and only when backPath was set by a
        /// remote double-click.
        /// </summary>
        private readonly Stack<string> _remoteHistory = new Stack<string>();
        /// <summary>
        /// Owner callbacks, set from outside; each call site uses ?. or a null check, so an unset
        /// one does nothing.
        /// </summary>
        public Action<List<DirectoryItem>, string, TransAction> FilesUpload;
        public Action<string, List<DirectoryItem>, TransAction> FilesDownload;
        public Action<TransAction, string, List<string>, string> SendFILECmdMessage;
        public Action CheckTransChnanelState;
        public Action CloseWindow;
        public string TokenID = "";
        /// <summary>
        /// Set only by a successful listing in ReloadRemoteList, so between a request and its reply
        /// it still names the folder on screen; it stays null until the first listing arrives.
        /// </summary>
        private string remoteCurrentPath;
        /// <summary>
        /// Folder being left by a remote double-click; ReloadRemoteList pushes it onto
        /// _remoteHistory on success and clears it.
        /// </summary>
        private string backPath = "";
        private string oldSelectedPath = "";
        private string oldRemoteSelectedPath = "";
        private bool _ascending = true;
        private bool _isEditing;
        private List<short> allDates = new List<short>();
        private Point _dragStart;
        private bool _isDragging;
        private bool _isSelecting;
        public MessageBox messageBox;

        /// <summary>
        /// The auth codes are stored here because BrowseFilesWindow_Loaded needs them to read the
        /// saved paths and transfer sets.
        /// </summary>
        public BrowseFilesWindow(string remoteAuthCode, string localAuthCode)
        {
            InitializeComponent();
        
            RemoteCode = remoteAuthCode;
            LocalCode = localAuthCode;

            WindowTracker.AddWindow(this);

            customTitleBar = this.FindControl<UserTitleBar>("CustomTitleBar");
            if (customTitleBar != null)
            {
                customTitleBar.WindowActionRequested += CustomTitleBar_WindowActionRequested;
            }

            customTitleBar.FullscreenButton.IsVisible = false;
            customTitleBar.setTitleBarName("File Transfer");
            this.customTitleBar.setCloseTip();
            // The DataContext is set before Loaded fires, so bindings are in place when the first
            // folders load.
            DataContext = browseFilesViewModel;
            this.Loaded += BrowseFilesWindow_Loaded;
            Closing += BrowseFilesWindow_Closing;
            // The local list stays hidden until Loaded has loaded its first folder and turns it
            // back on.
            browseFilesViewModel.LocalListVisibel = false;
            // Tunnel routing lets these handlers see presses and keys before the grids process
            // them; the false argument means events already marked handled are not delivered.
            FileGridGray.AddHandler(Avalonia.Input.InputElement.PointerPressedEvent, OnGridPointerPressed, Avalonia.Interactivity.RoutingStrategies.Tunnel, false);
            FileGridGray.AddHandler(Avalonia.Input.InputElement.PointerReleasedEvent, OnGridPointerReleased, Avalonia.Interactivity.RoutingStrategies.Tunnel, false);
            RemoteDataGrid.AddHandler(Avalonia.Input.InputElement.PointerPressedEvent, OnGridPointerPressed, Avalonia.Interactivity.RoutingStrategies.Tunnel, false);
            RemoteDataGrid.AddHandler(Avalonia.Input.InputElement.PointerReleasedEvent, OnGridPointerReleased, Avalonia.Interactivity.RoutingStrategies.Tunnel, false);
            TranslistDataGrid.AddHandler(Avalonia.Input.InputElement.PointerPressedEvent, TransferPointerPressed, Avalonia.Interactivity.RoutingStrategies.Tunnel, false);
            FileGridGray.AddHandler(Avalonia.Input.InputElement.KeyDownEvent, DataGridKeyDown, Avalonia.Interactivity.RoutingStrategies.Tunnel, false);
            RemoteDataGrid.AddHandler(Avalonia.Input.InputElement.KeyDownEvent, DataGridKeyDown, Avalonia.Interactivity.RoutingStrategies.Tunnel, false);

            // 添加类处理程序（所有 TextBox 自动应用）
            SelectAllOnFocusProperty.Changed.AddClassHandler<Avalonia.Controls.TextBox>((sender, e) =>
            {
                // Only a change to true attaches the focus handler; setting the property back to
                // false leaves it attached.
                if (e.NewValue is true)
                {
                    sender.GotFocus += (s, args) => sender.SelectAll();
                }
            });
        }

        /// <summary>
        /// Maximize toggles between maximized and normal, while DoubleClick also leaves full
        /// screen; both refresh the title bar icons so the restore/maximize glyph matches the new
        /// state.
        /// </summary>
        private async void CustomTitleBar_WindowActionRequested(UserTitleBar.WindowAction action, string[] args)
        {
            switch (action)
            {
                case UserTitleBar.WindowAction.Minimize:
                    this.WindowState = Avalonia.Controls.WindowState.Minimized;
                    break;

                case UserTitleBar.WindowAction.Maximize:
                    this.WindowState = this.WindowState == Avalonia.Controls.WindowState.Maximized
                        ? Avalonia.Controls.WindowState.Normal
                        : Avalonia.Controls.WindowState.Maximized;
                    customTitleBar.RefreshWindowIcos(this.WindowState);
                    break;

                case UserTitleBar.WindowAction.Fullscreen:
                    this.WindowState = Avalonia.Controls.WindowState.FullScreen;
                    break;

                case UserTitleBar.WindowAction.DoubleClick:
                    if (this.WindowState == Avalonia.Controls.WindowState.Maximized || this.WindowState == Avalonia.Controls.WindowState.FullScreen)
                        this.WindowState = Avalonia.Controls.WindowState.Normal;
                    else
                        this.WindowState = Avalonia.Controls.WindowState.Maximized;
                    customTitleBar.RefreshWindowIcos(this.WindowState);
                    break;

                case UserTitleBar.WindowAction.Close:
                    this.Close();
                    break;

                // The status-info action is accepted but changes nothing here.
                case UserTitleBar.WindowAction.ShowStausInfo:
                    break;
            }
        }

        /// <summary>
        /// create default setting for browse files windows
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BrowseFilesWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // These view model events are subscribed here and removed again in Dispose.
            browseFilesViewModel.ShowRenameDialog += BrowseFilesViewModel_ShowDialog;
            browseFilesViewModel.ReNameChangeRemoteName += ReNameChangeName;
            // Afterwards CurrentPath and RemoteCurrentPath are checked: both must be non-empty to
            // reopen the saved pair, otherwise both sides start from home.
            browseFilesViewModel.ReadTransferHistoryPath(RemoteCode, LocalCode);
            if (!string.IsNullOrEmpty(browseFilesViewModel.CurrentPath) && !string.IsNullOrEmpty(browseFilesViewModel.RemoteCurrentPath))
            {
                browseFilesViewModel.LoadFolder(this, browseFilesViewModel.CurrentPath);
                // This only sends a LIST request; remoteCurrentPath stays unset until the reply
                // reaches ReloadRemoteList.
                RequireList(browseFilesViewModel.RemoteCurrentPath);
            }
            else
            {
                string userPath = DirectoryHelper.GetStoreHomePath(browseFilesViewModel.fileIcon.GetWindowsUserProfile()); ;
                browseFilesViewModel.LoadFolder(this, userPath);
                RequireList(FolderType.Home);
                // Only the view model's path is set to Home here; the remoteCurrentPath field is
                // still null, so OnRemoteRefresh falls back to Home.
                browseFilesViewModel.RemoteCurrentPath = FolderType.Home;
            }
            LoadTransferList();
            // The remote list stays hidden until ReloadRemoteList gets a successful listing and
            // makes it visible.
            browseFilesViewModel.RemoteListVisibel = false;
            browseFilesViewModel.LocalListVisibel = true;
            // The local progress indicator is removed once the first local folder is loaded;
            // remoteProgress is removed the same way in ReloadRemoteList.
            localPan.Children.Remove(localProgress);

            // Posted to the UI queue, so the minimum height is applied after this handler returns
            // instead of during it.
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                MainContent.RowDefinitions[2].MinHeight = 130;
            });
            // This global subscription is removed in both Closing and Dispose.
            MessageBack.Instance.MessageReturnBack += MessageReturnBack;
            CheckTransChnanelState?.Invoke();

        }

        /// <summary>
        /// Any Refresh with a path reloads the local list at that path, even when it differs from
        /// the folder on screen, so the list moves there. The synchronous Invoke makes the calling
        /// thread wait until the load is done.
        /// </summary>
        private void MessageReturnBack(MessageBack.ActionBack back, string path)
        {
            if (back == MessageBack.ActionBack.Refresh && !string.IsNullOrEmpty(path))
            {
                Dispatcher.UIThread.Invoke(() =>
                {
                    browseFilesViewModel.LoadFolder(this, path);
                });
            }
        }

        /// <summary>
        /// The old and new names and the current remote folder are Base64-encoded, like every other
        /// file command; the outcome returns through GotFileCMDBack under RENAME.
        /// </summary>
        private void ReNameChangeName(string oldName, string newName)
        {
            List<string> names = new List<string>();
            names.Add(TransUtils.GetBase64String(oldName));
            SendFILECmdMessage?.Invoke(TransAction.RENAME, TransUtils.GetBase64String(remoteCurrentPath), names, TransUtils.GetBase64String(newName));
        }

        /// <summary>
        /// After the dialog closes, YES means overwrite; the choice is applied together with the
        /// local grid's selected row.
        /// </summary>
        private async void BrowseFilesViewModel_ShowDialog(MessageBoxButtonType type, string msg)
        {
            await browseFilesViewModel.showADialog(this, "", msg, type);
            bool isOverWrite = browseFilesViewModel.messageBox.ReturnType == MessageBoxRetunType.enum_RETURN_YES;
            browseFilesViewModel.OverWriteExitFolder(isOverWrite, FileGridGray.SelectedIndex);
        }

        /// <summary>
        /// Stops the shared MessageBack monitoring and saves the current local and remote paths
        /// under the two auth codes before the owner's CloseWindow runs.
        /// </summary>
        private void BrowseFilesWindow_Closing(object? sender, WindowClosingEventArgs e)
        {
            MessageBack.Instance.StopMonitoring();
            MessageBack.Instance.MessageReturnBack -= MessageReturnBack;
            browseFilesViewModel.SaveTransferHistoryPath(RemoteCode, LocalCode);
            if (CloseWindow != null)
            {
                CloseWindow();
            }
        }

        /// <summary>
        /// The waiting text appears only once the remote list is visible, which happens after the
        /// first successful listing. Paths containing Desktop or Documents get the permission-wait
        /// text, all others the loading text. ReloadRemoteList clears the flag on any reply.
        /// </summary>
        public void RequireList(string path)
        {
            if (browseFilesViewModel.RemoteListVisibel)
            {
                if (DirectoryHelper.IsContainDesktopOrDocuments(path))
                {
                    browseFilesViewModel.WaitRemotePermission = Resource.AppResource.WaitRemotePermission;
                }
                else
                {
                    browseFilesViewModel.WaitRemotePermission = Resource.AppResource.LoadRemotePath;
                }

                browseFilesViewModel.WaitingPermission = true;
            }

            // LIST carries only the encoded path; no names and an empty target.
            SendFILECmdMessage?.Invoke(TransAction.LIST, TransUtils.GetBase64String(path), null, "");

        }

        #region GotFileCMDBack

        /// <summary>
        /// A reply is dropped unless its folder equals remoteCurrentPath exactly. For example, if
        /// the user moves from /a to /b before a delete in /a is confirmed, the list of /b is left
        /// unchanged.
        /// </summary>
        public void GotFileCMDBack(TransAction transAction, DirectoryItem item, List<string> names, string targetFolder, bool result1, string result2)
        {
            if (!targetFolder.Equals(remoteCurrentPath))
            {
                return;
            }
            switch (transAction)
            {
                case TransAction.CREATEDIR:
                    {
                        if (item != null)
                        {
                            // A CallBackCode of 0 means success; any other code shows the returned
                            // text in a dialog.
                            if (item.CallBackCode == 0)
                            {
                                browseFilesViewModel.CreateRemoteNewFolder(item);
                                // After the new folder row is added and selected, its Name cell is
                                // opened for editing. RemoteCellEditEnded then sets the grid back
                                // to read-only and passes the committed name to
                                // CheckNewRemoteName.
                                AddEvent(RemoteDataGrid);
                                var dataGridColumn = GetDataGridColumn(RemoteDataGrid);
                                RemoteDataGrid.CurrentColumn = dataGridColumn;//设置列
                                RemoteDataGrid.ScrollIntoView(RemoteDataGrid.SelectedItem, null);   //设置行
                                RemoteDataGrid.IsReadOnly = false;                                  //设置可写
                                // BeginEdit only works after IsReadOnly has been cleared on the
                                // line above.
                                RemoteDataGrid.BeginEdit();
                            }
                            else
                            {
                                // The dialog task is not awaited, so the handler returns at once.
                                browseFilesViewModel.showADialog(this, @"Tips", item.CallBackStr, MessageBoxButtonType.enum_OK);
                            }
                        }
                        break;
                    }
                case TransAction.DELETE:
                    {
                        if (result1)
                        {
                            // A success with no message removes the names from the list locally; a
                            // success that carries a message requests the whole folder again.
                            if (string.IsNullOrEmpty(result2))
                            {
                                browseFilesViewModel.DeleteRemoteItems(names);
                            }
                            else
                            {
                                RequireList(remoteCurrentPath);
                            }
                        }
                        else
                        {
                            browseFilesViewModel.showADialog(this, @"Tips", result2, MessageBoxButtonType.enum_OK);
                        }
                        break;
                    }
                case TransAction.RENAME:
                    {
                        if (result1)
                        {
                            // Expects names to hold the old name at index 0 and the new name at
                            // index 1.
                            browseFilesViewModel.RenameRemoteName(remoteCurrentPath, names[0], names[1]);
                        }
                        else
                        {
                            browseFilesViewModel.showADialog(this, @"Tips", result2, MessageBoxButtonType.enum_OK);
                        }
                        break;
                    }
            }
        }
        #endregion

        #region ReloadRemoteList  RecieveLocalfile

        /// <summary>
        /// WaitingPermission is cleared on every reply, whether it succeeded or failed.
        /// </summary>
        public void ReloadRemoteList(DirectoryItem directoryItem)
        {
            browseFilesViewModel.WaitingPermission = false;
            if (directoryItem.CallBackCode == 0)
            {
                CloseDialog();
                // backPath is set only by a remote double-click, so only that navigation adds to
                // the back stack. For example, from /a a double-click on b sets backPath "/a", and
                // the reply for /a/b pushes "/a"; OnRemoteBack pops "/a" and requests it with
                // backPath empty, so nothing is pushed again.
                if (!string.IsNullOrEmpty(backPath))
                {
                    _remoteHistory.Push(backPath);
                    backPath = "";
                }
                else
                {
                    // A listing not started by a double-click (refresh, back, history, first load)
                    // also resets the remote selection.
                    browseFilesViewModel.RemoteSelectIndex = -1;
                }
                if (remoteCurrentPath != directoryItem.FullPath)
                {
                    remoteCurrentPath = directoryItem.FullPath;
                    browseFilesViewModel.RemoteCurrentPath = directoryItem.FullPath;
                }
                browseFilesViewModel.RemoteFilesInfoList.Clear();     
                // The "root" pseudo-path and empty paths are kept out of the remote history combo.
                if (directoryItem.FullPath != "root" && !string.IsNullOrEmpty(directoryItem.FullPath))
                {
                    browseFilesViewModel.UpdateRemoteHistoryList(directoryItem.FullPath);
                }
                foreach (var item in directoryItem.Children)
                {
                    // Icons are assigned before the new collection is built, so the rows bind with
                    // their icons already set.
                    item.Icon = browseFilesViewModel.GetFileIcon(item.Type, item.FullPath);
                }
                customTitleBar?.setStatusOn(true);
                browseFilesViewModel.RemoteFilesInfoList = new System.Collections.ObjectModel.ObservableCollection<DirectoryItem>(directoryItem.Children);

                browseFilesViewModel.Message = "Ready";

                browseFilesViewModel.RemoteListVisibel = true;
                // The progress indicator is removed on the UI thread; removing an element that is
                // already gone does nothing, so later listings pass harmlessly.
                Dispatcher.UIThread.Invoke(() =>
                {
                    remotePan.Children.Remove(remoteProgress);
                });
            }
            else
            {
                // On failure the previous remote list and remoteCurrentPath are left as they were.
                ShowADialog(this, directoryItem.CallBackStr, MessageBoxButtonType.enum_OK);
            }
        }

        #endregion

        #region ShowFechingDialog  ModuleStateChanged

        public void ShowFechingDialog(bool show)
        {
            browseFilesViewModel.IsBusy = show;
        }

        /// <summary>
        /// Any state other than Enable shows a dialog whose button exits the window.
        /// </summary>
        public void ModuleStateChanged(TransModuleState moduleState)
        {
            if (moduleState == TransModuleState.Enable)
            {
                browseFilesViewModel.CloseDialog();
            }
            else
            {
                browseFilesViewModel.showADialog(this, "Tips", Resource.AppResource.NeedTransferPermission, MessageBoxButtonType.enum_EXIT_Window);
            }
        }
        #endregion

        /// <summary>
        /// Shared by both grids and by the Enter key; the sender's name tells the sides apart. A
        /// local folder, disk or special folder opens in the list; a local file is handed to
        /// explorer.exe on Windows or open on macOS, and nothing happens on other systems. Any
        /// exception is logged and not rethrown.
        /// </summary>
        private void FileGrid_DoubleTapped(object? sender, RoutedEventArgs e)
        {
            try
            {
                DataGrid dataGrid = sender as DataGrid;
                if (dataGrid != null)
                {
                    if (dataGrid.Name == "FileGridGray")
                    {
                        var item = (DirectoryItem)dataGrid.SelectedItem;
                        if (item == null) return;

                        if (item.Type == FolderType.Folder || item.Type == FolderType.Disk || FolderType.IsUserSpecialFolder(item.Type))
                        {
                            // The current path is pushed only if it still exists or is the root
                            // pseudo-path, so a folder deleted meanwhile never lands in the back
                            // stack.
                            if (CheckIsExit(browseFilesViewModel.CurrentPath))
                            {
                                _history.Push(browseFilesViewModel.CurrentPath);
                            }
                            browseFilesViewModel.LoadFolder(this, item.FullPath);
                        }
                        else
                        {
                            var filePath = item.FullPath;
                            if (OperatingSystem.IsWindows())
                            {
                                Process.Start(new ProcessStartInfo("explorer.exe", "\"" + filePath + "\"") { UseShellExecute = true });
                            }
                            else if (OperatingSystem.IsMacOS())
                            {
                                var openInfo = new ProcessStartInfo("open");
                                openInfo.ArgumentList.Add(filePath);
                                Process.Start(openInfo);
                            }

                        }
                    }
                    else
                    {
                        var item = RemoteDataGrid.SelectedItem as DirectoryItem;
                        if (item != null)
                        {
                            // On the remote side an item with an empty Type is treated as a
                            // folder.
                            if (item.Type == FolderType.Folder || item.Type == FolderType.Disk || FolderType.IsUserSpecialFolder(item.Type) || string.IsNullOrEmpty(item.Type))
                            {
                                backPath = remoteCurrentPath;
                                RequireList(item.FullPath);
                            }
                            else
                            {
                                // A remote file is downloaded into the local folder on screen,
                                // without the target checks that OnDownload makes.
                                string path1 = browseFilesViewModel.CurrentPath;
                                List<DirectoryItem> directoryItems = new List<DirectoryItem>() { item };
                                if (FilesDownload != null)
                                {
                                    FilesDownload.Invoke(path1, directoryItems, TransAction.DOWNLOAD);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex);
            }
        }

        #region Transfer list, refreshes and the handlers the window's markup names

        /// <summary>
        /// Created in LoadTransferList and disposed and nulled in Dispose.
        /// </summary>
        private TransferTaskManager transferTaskManager;

        /// <summary>Set on a TextBox (true): the box selects all its text when it gets the focus.</summary>
        public static readonly AttachedProperty<bool> SelectAllOnFocusProperty =
            AvaloniaProperty.RegisterAttached<BrowseFilesWindow, TextBox, bool>("SelectAllOnFocus");
        public static bool GetSelectAllOnFocus(TextBox box) => box.GetValue(SelectAllOnFocusProperty);
        public static void SetSelectAllOnFocus(TextBox box, bool value) => box.SetValue(SelectAllOnFocusProperty, value);

        /// <summary>Binds the session's task list, totals and history (shared per remote device by TransferTaskManager).</summary>
        public void LoadTransferList()
        {
            // The task list comes from the manager instance, while totals and history come from
            // static sets keyed by RemoteCode; a remote with no entry leaves the view model's
            // values unchanged.
            transferTaskManager = new TransferTaskManager(LocalCode, RemoteCode);
            browseFilesViewModel.TransferList = transferTaskManager._taskList;
            if (TransferTaskManager._totalParamsSets.TryGetValue(RemoteCode, out var total))
                browseFilesViewModel.TotalTransParam = total;
            if (TransferTaskManager._CachedhistoryTaskSets.TryGetValue(RemoteCode, out var history))
                browseFilesViewModel.TransferHistoryList = history;
        }

        /// <summary>A finished task shows up in the folder it went to, when that folder is on screen.</summary>
        public void TaskFinishRefresh(TransferTask task)
        {
            // Only an Upload is matched by name; every other action goes to the local branch.
            if (task.TransAction == TransAction.Upload.ToString())
            {
                if (TransUtils.ArePathsEqual(task.GetToSavePath(), remoteCurrentPath))
                    RequireList(remoteCurrentPath);
            }
            else if (TransUtils.ArePathsEqual(task.GetToSavePath(), browseFilesViewModel.CurrentPath))
            {
                // A finished download is added as a single row built from save path plus file name
                // and stamped with the current time, instead of reloading the folder. For example,
                // a.txt saved to C:\x while C:\x is shown adds C:\x\a.txt.
                var item = DirectoryHelper.GetItemByFullPath(System.IO.Path.Combine(task.GetToSavePath(), task.FileName), task.IsFile, DateTime.Now);
                browseFilesViewModel.InsertOneItem(TransAction.DOWNLOAD.ToString(), item);
            }
        }

        /// <summary>
        /// Unlike TaskFinishRefresh, the paths are compared as plain strings, so a path that
        /// differs only in form does not trigger a reload.
        /// </summary>
        public void ForceRefresh(bool isRemoteSource, string path)
        {
            if (isRemoteSource)
            {
                if (path == remoteCurrentPath)
                    RequireList(path);
            }
            else if (path == browseFilesViewModel.CurrentPath)
            {
                browseFilesViewModel.LoadFolder(this, path);
            }
        }

        /// <summary>
        /// The type argument is ignored; true shows the text in black, false in red.
        /// </summary>
        public void NotifyCenter(string type, bool state, string des)
        {
            browseFilesViewModel.MsgColor = new Avalonia.Media.SolidColorBrush(state ? Avalonia.Media.Colors.Black : Avalonia.Media.Colors.Red);
            browseFilesViewModel.Message = des;
        }

        private bool CheckIsExit(string path)
        {
            // The root pseudo-path counts as existing even though it is not a real directory.
            return path == FolderType.Root || System.IO.Directory.Exists(path);
        }

        private void ShowADialog(Window window, string msg, MessageBoxButtonType type)
        {
            // The dialog task is discarded, so callers continue without waiting for it.
            _ = browseFilesViewModel.showADialog(window, "Tips", msg, type);
        }

        private void CloseDialog()
        {
            browseFilesViewModel.CloseDialog();
        }

        private DataGridColumn GetDataGridColumn(DataGrid dataGrid)
        {
            // Matches the column by its header text "Name"; if no such column exists this returns
            // null.
            return dataGrid.Columns.FirstOrDefault(c => (c.Header as string) == "Name");
        }

        /// <summary>The end of editing a new remote folder's name renames it on the remote side.</summary>
        private void AddEvent(DataGrid dataGrid)
        {
            // Removing first and then adding keeps exactly one subscription, although this runs
            // for every new remote folder.
            dataGrid.CellEditEnded -= RemoteCellEditEnded;
            dataGrid.CellEditEnded += RemoteCellEditEnded;
        }

        private void RemoteCellEditEnded(object? sender, DataGridCellEditEndedEventArgs e)
        {
            // The grid goes back to read-only whether the edit was committed or cancelled; only a
            // commit sends the name on for checking.
            RemoteDataGrid.IsReadOnly = true;
            if (e.EditAction == DataGridEditAction.Commit && e.Row.DataContext is DirectoryItem item)
                browseFilesViewModel.CheckNewRemoteName(remoteCurrentPath, item);
        }

        private void OnGridPointerPressed(object? sender, PointerPressedEventArgs e)
        {
            // Records where a press on a file grid started and marks a selection as in progress;
            // release clears both flags.
            _dragStart = e.GetPosition(this);
            _isSelecting = true;
        }

        private void OnGridPointerReleased(object? sender, PointerReleasedEventArgs e)
        {
            _isSelecting = false;
            _isDragging = false;
        }

        /// <summary>A press on the transfer list leaves the file lists' selections alone.</summary>
        private void TransferPointerPressed(object? sender, PointerPressedEventArgs e)
        {
            _isSelecting = false;
        }

        /// <summary>Enter opens, Delete deletes (remote: on the remote side), F5 lists again.</summary>
        private void DataGridKeyDown(object? sender, KeyEventArgs e)
        {
            // Keys of a name being edited belong to its text box.
            if (sender is not DataGrid grid || _isEditing || e.Source is TextBox) return;
            // Enter reuses the double-tap handler with this grid as sender, so its name check
            // picks the right side.
            bool remote = grid == RemoteDataGrid;
            if (e.Key == Key.Enter)
            {
                FileGrid_DoubleTapped(grid, e);
                e.Handled = true;
            }
            else if (e.Key == Key.Delete)
            {
                // A remote delete becomes a DELETE command; a local delete goes straight to the
                // view model with the selected rows.
                if (remote) OnRemoteDelete(grid, e);
                else browseFilesViewModel.DeleteItems(grid.SelectedItems.Cast<DirectoryItem>().ToList());
                e.Handled = true;
            }
            else if (e.Key == Key.F5)
            {
                if (remote) OnRemoteRefresh(grid, e);
                else OnLocalRefresh(grid, e);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Needs at least one local row selected and a real remote folder; the root pseudo-path and
        /// an unset remoteCurrentPath (before the first listing) are both rejected.
        /// </summary>
        private void OnUpload(object? sender, RoutedEventArgs e)
        {
            var items = FileGridGray.SelectedItems.Cast<DirectoryItem>().ToList();
            if (items.Count == 0)
                ShowADialog(this, TransResource.SelectFileFolderFirstlyLocal, MessageBoxButtonType.enum_OK);
            else if (string.IsNullOrEmpty(remoteCurrentPath) || remoteCurrentPath == FolderType.Root)
                ShowADialog(this, TransResource.SelectTragetFirstly_up, MessageBoxButtonType.enum_OK);
            else
                FilesUpload?.Invoke(items, remoteCurrentPath, TransAction.Upload);
        }

        /// <summary>
        /// Needs at least one remote row selected and a local folder that exists and is not the
        /// root pseudo-path.
        /// </summary>
        private void OnDownload(object? sender, RoutedEventArgs e)
        {
            var items = RemoteDataGrid.SelectedItems.Cast<DirectoryItem>().ToList();
            if (items.Count == 0)
                ShowADialog(this, TransResource.SelectFileFolderFirstlyRemote, MessageBoxButtonType.enum_OK);
            else if (!CheckIsExit(browseFilesViewModel.CurrentPath) || browseFilesViewModel.CurrentPath == FolderType.Root)
                ShowADialog(this, TransResource.SelectTragetFirstly_down, MessageBoxButtonType.enum_OK);
            else
                FilesDownload?.Invoke(browseFilesViewModel.CurrentPath, items, TransAction.DOWNLOAD);
        }

        private void OnLocalRefresh(object? sender, RoutedEventArgs e)
        {
            browseFilesViewModel.LoadFolder(this, browseFilesViewModel.CurrentPath);
        }

        private void OnLocalBack(object? sender, RoutedEventArgs e)
        {
            // An empty back stack makes this a no-op.
            if (_history.Count > 0)
                browseFilesViewModel.LoadFolder(this, _history.Pop());
        }

        private void OnRemoteRefresh(object? sender, RoutedEventArgs e)
        {
            // Before the first successful listing remoteCurrentPath is null, so the home folder is
            // requested.
            RequireList(remoteCurrentPath ?? FolderType.Home);
        }

        private void OnRemoteBack(object? sender, RoutedEventArgs e)
        {
            if (_remoteHistory.Count > 0)
                RequireList(_remoteHistory.Pop());
        }

        private void OnRemoteNewFolder(object? sender, RoutedEventArgs e)
        {
            // Only the current folder is sent; the new folder's row comes back through
            // GotFileCMDBack under CREATEDIR.
            SendFILECmdMessage?.Invoke(TransAction.CREATEDIR, TransUtils.GetBase64String(remoteCurrentPath), null, "");
        }

        private void OnRemoteDelete(object? sender, RoutedEventArgs e)
        {
            // Names are Base64-encoded one by one; with nothing selected no command is sent.
            var names = RemoteDataGrid.SelectedItems.Cast<DirectoryItem>().Select(i => TransUtils.GetBase64String(i.Name)).ToList();
            if (names.Count > 0)
                SendFILECmdMessage?.Invoke(TransAction.DELETE, TransUtils.GetBase64String(remoteCurrentPath), names, "");
        }

        private void OnLocalHistorySelected(object? sender, SelectionChangedEventArgs e)
        {
            // Picking the path already shown does nothing, so selecting it again does not reload
            // the list.
            if ((sender as ComboBox)?.SelectedItem is string path && path != browseFilesViewModel.CurrentPath)
                browseFilesViewModel.LoadFolder(this, path);
        }

        private void OnRemoteHistorySelected(object? sender, SelectionChangedEventArgs e)
        {
            if ((sender as ComboBox)?.SelectedItem is string path && path != remoteCurrentPath)
                RequireList(path);
        }

        /// <summary>The selected tasks, or all of them when none is selected.</summary>
        private List<short> SelectedTaskIDs()
        {
            var tasks = TranslistDataGrid.SelectedItems.Cast<TransferTask>().ToList();
            // Null entries are left out of the fallback list before their IDs are read.
            if (tasks.Count == 0)
                tasks = browseFilesViewModel.TransferList.Where(t => t != null).ToList();
            return tasks.Select(t => t.TransTaskID).ToList();
        }

        /// <summary>
        /// Stop sends Issue, resume sends Progress and remove sends Finish for the same set of task
        /// IDs.
        /// </summary>
        private void OnTaskStop(object? sender, RoutedEventArgs e) => UpdateTaskState?.Invoke(SelectedTaskIDs(), TaskUpdateType.Issue);

        private void OnTaskResume(object? sender, RoutedEventArgs e) => UpdateTaskState?.Invoke(SelectedTaskIDs(), TaskUpdateType.Progress);

        private void OnTaskRemove(object? sender, RoutedEventArgs e) => UpdateTaskState?.Invoke(SelectedTaskIDs(), TaskUpdateType.Finish);

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Dispose runs after the base close handling; it can also be called from outside.
            Dispose();
        }

        public void Dispose()
        {
            browseFilesViewModel.ShowRenameDialog -= BrowseFilesViewModel_ShowDialog;
            browseFilesViewModel.ReNameChangeRemoteName -= ReNameChangeName;
            MessageBack.Instance.MessageReturnBack -= MessageReturnBack;
            // The manager is set to null after disposal, so a second Dispose call skips it;
            // removing the event handlers again does nothing.
            transferTaskManager?.Dispose();
            transferTaskManager = null;
        }
        #endregion
    }
}
