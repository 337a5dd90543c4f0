/*
 * Shows the drive mappings kept in the shared view-model list and lets the user open, check,
 * rename, connect or disconnect, repair and delete them. On load the list is rebuilt from the
 * local XML store. When the store is empty it is seeded from the server's default paths instead.
 * Each drive's isChecked flag is the source of truth for selection: grid selection is rebuilt from
 * those flags by SyncGridSelectionFromCheckedState, and three bool fields keep that rebuild from
 * re-entering itself or running during a name edit. Slow work runs through AsyncUI.AsyncRun or a
 * thread-pool item behind HostWindow's loading overlay. Every change is saved by writing the whole
 * MappedDriveList back with XMLHelper.WriteXML.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using TALRORO.Common.Util;
using TALRORO.Common.WebDAV;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.Code.Drive;
using TALRORO.DriveMapping.Code.WebDAV;
using TALRORO.DriveMapping.Control;
using TALRORO.DriveMapping.ViewModel;
using TALRORO.WindowsPhoneDataEntities.MOD;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DirInfo = TALRORO.DriveMapping.Code.WebDAV.DirInfo;

namespace TALRORO.DriveMapping
{
    /// <summary>
    /// RightUI, main UI window, only manage the drive mappings.
    /// </summary>
    public partial class DriveList : UserControl
    {
        /// <summary>
        /// Position of the drive-name column in DriveGrid. Every use first checks that the grid has
        /// more columns than this index.
        /// </summary>
        private const int DriveNameColumnIndex = 2;

        /// <summary>
        /// Set only while SyncGridSelectionFromCheckedState rewrites the grid selection, so the
        /// SelectionChanged events raised by those writes do not start another rebuild.
        /// </summary>
        private bool _syncingCheckedSelection;
        /// <summary>
        /// True while a drive name is being edited, so SelectionChanged leaves the grid selection
        /// alone. It is cleared by RestoreStateAfterEdit, by the finally block of the LostFocus
        /// handler, or when BeginEditDriveNameCell cannot start the edit.
        /// </summary>
        private bool _suspendCheckedSelectionSync;
        /// <summary>
        /// Read only in dtgDriveList_SelectionChanged; while it is true, that handler skips
        /// rebuilding the selection from the checked flags.
        /// </summary>
        private bool _allowContextMenuSelection;
        /// <summary>
        /// Set after Enter or Escape has already finished an edit, so the focus loss that follows
        /// does not validate and save a second time. The LostFocus handler clears it again on its
        /// first run.
        /// </summary>
        private bool _skipLostFocusSave;
        /// <summary>
        /// Text parts of the disconnect and delete buttons. UpdateContextMenuState recolors them,
        /// and also relabels the disconnect button.
        /// </summary>
        private TextBlock _disconnectBtnIcon;
        private TextBlock _disconnectBtnText;
        private TextBlock _deleteBtnIcon;
        private TextBlock _deleteBtnText;
        /// <summary>
        /// Drive name captured when an edit starts. It is put back on Escape or on an invalid name,
        /// and compared with the new name to detect that nothing changed.
        /// </summary>
        private string _originalDriveNameBeforeEdit;

        /// <summary>
        /// Controls looked up by name in the constructor.
        /// </summary>
        public StackPanel RootPanel { get; private set; }
        public DataGrid DriveGrid { get; private set; }
        public Button DeleteMappingButton { get; private set; }
        public Button DisconnectSelectedDriveButton { get; private set; }
        public MenuItem ConnectDisconnectMenuItem { get; private set; }
        public MenuItem RepairMenuItem { get; private set; }
        public MenuItem RenameMenuItem { get; private set; }
        public MenuItem DeleteMenuItem { get; private set; }
        /// <summary>
        /// Owner of the loading overlay and message boxes, and target of page switches. Most
        /// actions return early while it is null.
        /// </summary>
        public MainWindow HostWindow { get; set; }
        /// <summary>
        /// Only checked for null, by DeleteSelectedDrives, which does nothing while it is unset.
        /// </summary>
        public MapDrive MapDriveControl { get; set; }

        /// <summary>
        /// Creates the manager on first use and copies HostWindow into it at that moment; a
        /// HostWindow assigned later does not reach an already created manager.
        /// </summary>
        private TALRORO.DriveMapping.Code.Drive.DriveMgr driveMgr
        {
            get
            {
                if (_driveMgr == null)
                {
                    _driveMgr = new TALRORO.DriveMapping.Code.Drive.DriveMgr();
                    _driveMgr.HostWindow = HostWindow;
                }
                return _driveMgr;
            }
        }
        private TALRORO.DriveMapping.Code.Drive.DriveMgr _driveMgr;

        /// <summary>
        /// Binds the named XAML controls, sets the initial menu and button state, and attaches the
        /// grid to the shared drive collection.
        /// </summary>
        public DriveList()
        {
            InitializeComponent();
            // Each named control must exist in the XAML; a missing one throws
            // InvalidOperationException while the control is being constructed.
            RootPanel = this.FindControl<StackPanel>("stackPL_WebDAVListMsgr") ?? throw new InvalidOperationException("stackPL_WebDAVListMsgr not found.");
            DriveGrid = this.FindControl<DataGrid>("dtgDriveList") ?? throw new InvalidOperationException("dtgDriveList not found.");
            DeleteMappingButton = this.FindControl<Button>("btnDeleteMapping") ?? throw new InvalidOperationException("btnDeleteMapping not found.");
            DisconnectSelectedDriveButton = this.FindControl<Button>("btnDisconnectSelectedDrive") ?? throw new InvalidOperationException("btnDisconnectSelectedDrive not found.");
            _disconnectBtnIcon = this.FindControl<TextBlock>("tbDisconnectBtnIcon") ?? throw new InvalidOperationException("tbDisconnectBtnIcon not found.");
            _disconnectBtnText = this.FindControl<TextBlock>("tbDisconnectBtnText") ?? throw new InvalidOperationException("tbDisconnectBtnText not found.");
            _deleteBtnIcon = this.FindControl<TextBlock>("tbDeleteBtnIcon") ?? throw new InvalidOperationException("tbDeleteBtnIcon not found.");
            _deleteBtnText = this.FindControl<TextBlock>("tbDeleteBtnText") ?? throw new InvalidOperationException("tbDeleteBtnText not found.");
            ConnectDisconnectMenuItem = this.FindControl<MenuItem>("miConnectDisconnect") ?? throw new InvalidOperationException("miConnectDisconnect not found.");
            RepairMenuItem = this.FindControl<MenuItem>("miRepair") ?? throw new InvalidOperationException("miRepair not found.");
            RenameMenuItem = this.FindControl<MenuItem>("miRename") ?? throw new InvalidOperationException("miRename not found.");
            DeleteMenuItem = this.FindControl<MenuItem>("miDelete") ?? throw new InvalidOperationException("miDelete not found.");
            // Runs before ItemsSource is set, so the state comes only from drives already checked
            // in the shared list; with none checked, every action starts disabled and greyed.
            UpdateContextMenuState();
            // The grid shows the singleton collection itself, so adds and removes made anywhere in
            // this class appear directly as rows.
            DriveGrid.ItemsSource = MainWindowViewModel.GetInstance.MappedDriveList;
        }


        /// <summary>
        /// The list is rebuilt every time the control is loaded into the visual tree.
        /// </summary>
        protected override void OnLoaded(RoutedEventArgs e)
        {
            base.OnLoaded(e);
            InitDriveList();
        }

        /// <summary>
        /// init drive list to display, read from xml db
        /// </summary>
        public bool InitDriveList()
        {
            if (HostWindow == null)
            {
                return false;
            }
            HostWindow.ShowLoading("Initlizing drive list...", true);

            bool hasMapped = false;

            // An empty argument makes ReadXML return the full stored list.
            List<DirInfo> dirInfos = TALRORO.DriveMapping.Code.XMLHelper.ReadXML(string.Empty);
            hasMapped = dirInfos.Count > 0;
            MainWindowViewModel.GetInstance.MappedDriveList.Clear();
            LogUtil.LogInfo($"InitDriveList ==> Start to init drive list; read from local XML db, ( XMLHelper.ReadXML()); drive count={dirInfos.Count}");

            if (dirInfos != null && dirInfos.Count > 0)
            {
                RefreshDriveList();
            }
            else
            {                
                InitDefaultDrivesFromServer();
            }
            HostWindow.HideLoading();

            return hasMapped;
        }

        /// <summary>
        /// Rebuilds the shared list from the XML store, adding one entry per cloud path compared
        /// case-insensitively. For example, stored paths "\Team" and "\team" give one row, and the
        /// second entry only triggers another connection check on the first object. Each listed
        /// drive starts out enabled, and a thread-pool item later sets isEnabled from a live
        /// connection check.
        /// </summary>
        private void RefreshDriveList()
        {
            bool hasMapped = false;

            List<DirInfo> dirInfos = TALRORO.DriveMapping.Code.XMLHelper.ReadXML(string.Empty);
            hasMapped = dirInfos.Count > 0;

            MainWindowViewModel.GetInstance.MappedDriveList.Clear();
            LogUtil.LogInfo($"RefreshDriveList; drive count={dirInfos.Count}");

            if (dirInfos != null && dirInfos.Count > 0)
            {
                foreach (var di in dirInfos)
                {
                    // Duplicates are detected against what has already been added during this
                    // loop, because the list was cleared just above.
                    var driveListed = MainWindowViewModel.GetInstance.MappedDriveList.FirstOrDefault(d => string.Compare(d.cloudPath, di.cloudPath, true) == 0);
                    if (driveListed == null)
                    {
                        di.isEnabled = true;
                        driveListed = di;
                        MainWindowViewModel.GetInstance.MappedDriveList.Add(driveListed);
                    }

                    // Copied into a local so each queued work item checks the object listed for
                    // its own iteration.
                    DirInfo mappedDrive = driveListed;
                    // One work item per stored entry keeps slow network probes off the UI thread;
                    // isEnabled is then changed from the pool thread.
                    ThreadPool.QueueUserWorkItem(obj =>
                    {
                        bool isOnline = IsDriveConnected(mappedDrive);
                        if(!isOnline)
                        {
                            LogUtil.LogInfo($"InitDriveList ==> the drive {di.driveLetter} is not connected, drive info: driveLetter={di.driveLetter}, cloudPath={di.cloudPath}");
                            mappedDrive.isEnabled = false;
                        }
                        else
                        {
                            mappedDrive.isEnabled = true;
                            // This PC is refreshed once for every drive found online, not once per
                            // rebuild.
                            DriveMapping.Code.WebDAV.Windows.FileExplorerMgr.RefreshThisPC();//every time start the WindowsDriveMapping, need refresh this pc
                        }                        
                    });
                    
                }
            }
        }

        /// <summary>
        /// Seeds the list when nothing is stored locally. In the background it fetches the server
        /// settings and collects the default paths flagged for automatic mapping, skipping cloud
        /// paths already listed or already queued. When none qualify, it falls back to a single
        /// drive at cloud root "\" on the first free letter. Only if DriveMgr.MapDrive reports
        /// success are the drives added, the XML written and the PC marked as mapped.
        /// </summary>
        private void InitDefaultDrivesFromServer()
        {
            HostWindow.ShowLoading("Checking team drives from server...", true);
            MainWindowViewModel.GetInstance.MappedDriveList.Clear();
            
            AsyncResult<WebDAVSettings> asyncRet = new AsyncResult<WebDAVSettings>();
            AsyncUI.AsyncRun(
                () =>
                {
                    List<DirInfo> drivesToMap = new List<DirInfo>();
                    WebDAVSettings settings = Singleton<APIUtil>.Instance.GetSettings();
                    if (settings != null && settings.DefaultPathsToMap != null && settings.DefaultPathsToMap.Count > 0)
                    {
                        // The user name and sub-group values read here are not used further in
                        // this loop.
                        string userName = WebDAVConfigHelper.Singleleton.GetValue("Username");
                        string subGroupName = Singleton<WebDAVSystem>.Instance.CurrentCustomer.SubGroupNameBelongsTo;

                        foreach (DriveMapping.Code.WebDAVSettings drive in settings.DefaultPathsToMap)
                        {
                            DirInfo dir = new DirInfo();
                            dir.driveLetter = drive.Drive_Letter.ToString();
                            dir.driveName = drive.DriveName;
                            // Every '/' left after StringUtil.FormatPath becomes '\', so cloud
                            // paths compare in the backslash form used elsewhere in this class.
                            dir.cloudPath = StringUtil.FormatPath(drive.RemotePath).Replace('/', '\\');
                            dir.userType = drive.UserType;

                            dir.isChecked = false;
                            dir.isEnabled = true;
                            // isChecked is set only for defaults flagged for automatic mapping;
                            // unflagged defaults are built but dropped by the filter below.
                            if (drive.MapDefaultDrivesAutomatically)
                            {
                                dir.isChecked = true;
                            }

                            // Two defaults pointing at "\Team" and "\TEAM" produce a single queued
                            // mapping, because both comparisons ignore case.
                            if (drive.MapDefaultDrivesAutomatically && MainWindowViewModel.GetInstance.MappedDriveList.Count(va => string.Compare(va.cloudPath, dir.cloudPath, true) == 0) <= 0
                                && drivesToMap.FirstOrDefault(a => string.Compare(a.cloudPath, dir.cloudPath, true) == 0) == null)
                            {
                                drivesToMap.Add(dir);
                            }
                        }
                        LogUtil.LogInfo($"[DriveList] Map default drive from server, total to map={settings.DefaultPathsToMap.Count}, try to map={drivesToMap.Count}");
                    }

                    // The fallback also applies when the settings are null or list no default
                    // paths.
                    if (drivesToMap.Count == 0)
                    {
                        // With no free letter the worker returns null and nothing is mapped; the
                        // completion callback still hides the overlay.
                        List<char> availableLetters = DriveLetter.GetAvailableDriveLetter();
                        if (availableLetters == null || availableLetters.Count == 0)
                        {
                            LogUtil.LogError($"[DriveList] Map default drive from server failed, no available drive letter to map.");
                            return null;
                        }

                        DirInfo dir = new DirInfo();

                        // Takes the first letter in the order GetAvailableDriveLetter returns
                        // them.
                        dir.driveLetter = availableLetters.First().ToString();

                        string defaultDriveName = ResManager.GetResString("MapDriveDefaultName");
                        dir.driveName = defaultDriveName;
                        dir.cloudPath = "\\";
                        dir.userType = DriveMappingSettingUser.normal;

                        dir.isChecked = false;
                        dir.isEnabled = true;
                        drivesToMap.Add(dir);

                        HostWindow.ChangeLoadingText("Mapping default drive " + dir.driveLetter + "...\r\nPath: " + dir.cloudPath);
                        LogUtil.LogInfo($"[DriveList] Map default drive from server, drive={dir.driveLetter}, {dir.cloudPath}");
                    }

                    // On failure the list stays empty and the XML untouched, so the next load
                    // tries the server defaults again.
                    driveMgr.MapDrive(
                        drivesToMap,
                        result =>
                        {
                            if (result.Result)
                            {
                                foreach (var dir in drivesToMap)
                                {
                                    MainWindowViewModel.GetInstance.MappedDriveList.Add(dir);
                                }
                                // The XML is rewritten from the whole list, not only from the
                                // drives just added.
                                TALRORO.DriveMapping.Code.XMLHelper.WriteXML(MainWindowViewModel.GetInstance.MappedDriveList.ToList());
                                WebDAVConfigHelper.Singleleton.SetValue("MappedTimes", "1");//mark this PC had mapped
                            }
                        });
                    return settings;
                },
                result =>
                {
                    HostWindow.HideLoading();
                });
        }

        /// <summary>
        /// Copies the mapping fields into a new object with isChecked forced to false, so the copy
        /// never counts as a checked target.
        /// </summary>
        private static DirInfo CloneForMapped(DirInfo src)
        {
            return new DirInfo
            {
                cloudPath = src.cloudPath,
                driveLetter = src.driveLetter,
                driveName = src.driveName,
                driveURL = src.driveURL,
                driveType = src.driveType,
                customerID = src.customerID,
                isEnabled = src.isEnabled,
                isChecked = false,
                userType = src.userType
            };
        }

        public void SyncSelectionToMapDrive()
        {
        }

        /// <summary>
        /// Returns every checked drive. When none is checked it falls back to the grid's single
        /// SelectedItem, and to an empty list when that is not a DirInfo either. Example: two
        /// checked rows return both, whatever row is selected.
        /// </summary>
        private List<DirInfo> GetCheckedOrSelectedDrives()
        {
            var drives = MainWindowViewModel.GetInstance.MappedDriveList
                .Where(d => d.isChecked)
                .ToList();
            if (drives.Count == 0 && DriveGrid.SelectedItem is DirInfo selectedDrive)
            {
                drives.Add(selectedDrive);
            }

            return drives;
        }

        /// <summary>
        /// Compares by reference, so exactly the given object ends up checked; passing null
        /// unchecks every drive.
        /// </summary>
        private void CheckOnly(DirInfo selected)
        {
            foreach (var drive in MainWindowViewModel.GetInstance.MappedDriveList)
            {
                drive.isChecked = ReferenceEquals(drive, selected);
            }
        }

        /// <summary>
        /// Used from thread-pool items in RefreshDriveList and, before any action starts, to split
        /// targets in ConnectOrDisconnectSelectedDrive.
        /// </summary>
        private bool IsDriveConnected(DirInfo drive)
        {
            try
            {
                // A drive counts as connected when its root directory exists (off Windows, where
                // no letter is mounted: when the proxy serves its URL). Any exception counts as
                // disconnected.
                if (!OperatingSystem.IsWindows())
                {
                    return Code.WebDAV.ProxyServer.TryToSendMsgToProxyProfind(drive);
                }
                return Directory.Exists($"{drive.driveLetter}:\\");
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The optional argument overrides the computed "any target" flag; right-tap passes true so
        /// the menu is enabled before it opens. The label reads Connect only when there are targets
        /// and every one of them is disabled; otherwise it reads Disconnect. Example: one enabled
        /// and one disabled drive checked gives Disconnect.
        /// </summary>
        private void UpdateContextMenuState(bool? hasSelection = null)
        {
            var targets = GetCheckedOrSelectedDrives();
            bool hasDrives = targets.Count > 0;
            var hasSelectionValue = hasSelection ?? hasDrives;
            bool hasDisabledDrive = targets.Any(d => d.isEnabled);
            bool shouldConnect = hasSelectionValue && targets.All(d => !d.isEnabled);
            string routineText;
            string iconText;
            if (shouldConnect)
            {
                // Falls back to the English word when the resource lookup gives null, blank text,
                // or its own key back.
                routineText = ResManager.GetResString("MainUIConnect") ?? "Connect";
                iconText = "\uE67B";
                if (string.IsNullOrWhiteSpace(routineText) || routineText == "MainUIConnect")
                {
                    routineText = "Connect";
                }
            }
            else
            {
                routineText = ResManager.GetResString("MainUIDisconnect");
                if (string.IsNullOrWhiteSpace(routineText))
                {
                    routineText = "Disconnect";
                }

                iconText = "\uE67B";
            }

            // All six actions share one enabled state, taken from the override or from whether any
            // target exists.
            ConnectDisconnectMenuItem.IsEnabled = hasSelectionValue;
            RepairMenuItem.IsEnabled = hasSelectionValue;
            RenameMenuItem.IsEnabled = hasSelectionValue;
            DeleteMenuItem.IsEnabled = hasSelectionValue;
            DeleteMappingButton.IsEnabled = hasSelectionValue;
            DisconnectSelectedDriveButton.IsEnabled = hasSelectionValue;
            // The text blocks carry explicit foreground brushes, so they are recolored here to
            // look enabled or disabled.
            if (hasSelectionValue)
            {
                _disconnectBtnIcon.Foreground = Brushes.Black;
                _disconnectBtnText.Foreground = Brushes.Black;
                _deleteBtnIcon.Foreground = Brushes.Black;
                _deleteBtnText.Foreground = Brushes.Black;
            }
            else
            {
                _disconnectBtnIcon.Foreground = new SolidColorBrush(Color.Parse("#A5A5A5"));
                _disconnectBtnText.Foreground = new SolidColorBrush(Color.Parse("#A5A5A5"));
                _deleteBtnIcon.Foreground = new SolidColorBrush(Color.Parse("#A5A5A5"));
                _deleteBtnText.Foreground = new SolidColorBrush(Color.Parse("#A5A5A5"));
            }
            ConnectDisconnectMenuItem.Header = routineText;
            _disconnectBtnText.Text = routineText;
            _disconnectBtnIcon.Text = iconText;
        }

        /// <summary>
        /// True only when the given column is the same instance found at DriveNameColumnIndex;
        /// false for null or for a grid with fewer columns than that.
        /// </summary>
        private bool IsDriveNameColumn(DataGridColumn column)
        {
            return column != null && DriveGrid.Columns.Count > DriveNameColumnIndex && ReferenceEquals(column, DriveGrid.Columns[DriveNameColumnIndex]);
        }

        /// <summary>
        /// Clears the grid selection, then adds each checked drive in list order. The preferred
        /// item becomes SelectedItem when it is still checked; otherwise the first selected drive
        /// does, or null when nothing is checked. The guard flag is reset in finally, which also
        /// covers the early return below.
        /// </summary>
        private void SyncGridSelectionFromCheckedState(DirInfo preferredItem = null)
        {
            if (_syncingCheckedSelection)
            {
                return;
            }

            _syncingCheckedSelection = true;
            try
            {
                DriveGrid.SelectedItems.Clear();
                foreach (var drive in MainWindowViewModel.GetInstance.MappedDriveList.Where(d => d.isChecked))
                {
                    DriveGrid.SelectedItems.Add(drive);
                }

                if (preferredItem != null && preferredItem.isChecked)
                {
                    DriveGrid.SelectedItem = preferredItem;
                    return;
                }

                DriveGrid.SelectedItem = DriveGrid.SelectedItems
                    .OfType<DirInfo>()
                    .FirstOrDefault();
            }
            finally
            {
                _syncingCheckedSelection = false;
            }
        }

        /// <summary>
        /// Can check only this drive first. It then records the original name, suspends selection
        /// syncing, and posts the real edit start to the dispatcher at Input priority, so it runs
        /// after the current input event is done. If the name column or its TextBox cannot be
        /// found, the suspension is lifted and no edit begins.
        /// </summary>
        private void BeginEditDriveNameCell(DirInfo drive, bool ensureChecked = false, DataGridCell cell = null)
        {
            if (ensureChecked)
            {
                CheckOnly(drive);
                SyncGridSelectionFromCheckedState(drive);
            }

            _originalDriveNameBeforeEdit = drive.driveName;
            _suspendCheckedSelectionSync = true;
            _skipLostFocusSave = false;
            Dispatcher.UIThread.Post(() =>
            {
                if (DriveGrid.Columns.Count <= DriveNameColumnIndex)
                {
                    _suspendCheckedSelectionSync = false;
                    return;
                }

                DriveGrid.CurrentColumn = DriveGrid.Columns[DriveNameColumnIndex];
                cell?.Focus(NavigationMethod.Unspecified);
                DriveGrid.Focus(NavigationMethod.Unspecified);
                DriveGrid.BeginEdit();

                // The editor is located as the TextBox in the grid's visual tree whose DataContext
                // is this very drive object.
                TextBox editor = DriveGrid.GetVisualDescendants()
                    .OfType<TextBox>()
                    .FirstOrDefault(tb => ReferenceEquals(tb.DataContext, drive));
                if (editor == null)
                {
                    _suspendCheckedSelectionSync = false;
                    return;
                }

                editor.Focus(NavigationMethod.Unspecified);
                // A null Text is treated as length 0; after moving the caret the whole name is
                // selected, so typing replaces it.
                editor.CaretIndex = editor.Text?.Length ?? 0;
                editor.SelectAll();
            }, DispatcherPriority.Input);
        }

        /// <summary>
        /// Opens the drive root, for example "E:\", in the file explorer only when that directory
        /// exists; a null drive or a missing root does nothing.
        /// </summary>
        private void OpenSelectedDrive(DirInfo selectedInfo)
        {
            if (selectedInfo != null)
            {
                string letter = selectedInfo.driveLetter + ":\\";
                if (!Directory.Exists(letter))
                {
                    return;
                }
                Code.WebDAV.Windows.FileExplorerMgr.OpenFolder(letter);             
            }
        }

        /// <summary>
        /// Trims the name. If that leaves it blank, it takes the name stored in XML for the same
        /// letter and cloud path (both compared ignoring case), or keeps the current value when no
        /// stored entry matches. It then updates the mapping, rewrites the whole XML list and
        /// refreshes This PC. The rename handlers call it from a background worker when HostWindow
        /// is set.
        /// </summary>
        private void SaveDriveName(DirInfo drive)
        {
            string safeName = drive.driveName?.Trim() ?? string.Empty;
            if (string.IsNullOrWhiteSpace(safeName))
            {
                var persisted = TALRORO.DriveMapping.Code.XMLHelper.ReadXML(string.Empty)
                    .FirstOrDefault(d => string.Equals(d.driveLetter, drive.driveLetter, StringComparison.OrdinalIgnoreCase)
                        && string.Equals(d.cloudPath, drive.cloudPath, StringComparison.OrdinalIgnoreCase));
                safeName = persisted?.driveName ?? drive.driveName;
            }

            drive.driveName = safeName;
            DirInfoExtension.Update(drive);
            TALRORO.DriveMapping.Code.XMLHelper.WriteXML(MainWindowViewModel.GetInstance.MappedDriveList.ToList());
            SyncSelectionToMapDrive();
            DriveMapping.Code.WebDAV.Windows.FileExplorerMgr.RefreshThisPC();
        }

        #region Event Handler

        /// <summary>
        /// Unmaps the targets one by one in the background. A failed unmap still counts as deleted
        /// when the drive root no longer exists; an exception during that check keeps it as failed.
        /// The first real failure shows a message and stops the loop, while drives handled before
        /// it stay deleted. The completion callback removes the deleted drives from the list and
        /// writes the XML only when at least one was removed.
        /// </summary>
        public void DeleteSelectedMappings()
        {
            if (HostWindow == null)
            {
                return;
            }

            List<DirInfo> deleteList = GetCheckedOrSelectedDrives();
            if (deleteList.Count == 0)
            {
                CustomMsgBox.Show("Please select a drive mapping to delete.", HostWindow);
                return;
            }

            // The dialog returns a nullable bool; anything other than true cancels.
            if (CustomMsgBox.ShowYesOrNo("Delete the selected drive mapping(s)?", HostWindow) != true)
            {
                return;
            }

            HostWindow.ShowLoading("Deleting... ", true);

            AsyncUI.AsyncRun(
                () =>
                {
                    var deletedDirs = new List<DirInfo>();
                    foreach (var mappedDrive in deleteList)
                    {
                        FuncResult<bool> result = DirInfoExtension.Unmap(mappedDrive);
                        LogUtil.LogInfo($"[DriveList] delete maps, drive={mappedDrive.driveLetter}, {mappedDrive.cloudPath}, result={result.Result}, msg={result.Description}");
                        bool success = result.Result;
                        if (!success)
                        {
                            try
                            {
                                var drivePath = $"{mappedDrive.driveLetter}:\\";
                                bool exists = Directory.Exists(drivePath);
                                if (!exists)
                                {
                                    success = true;
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }

                        if (success)
                        {
                            deletedDirs.Add(mappedDrive);
                        }
                        else
                        {
                            CustomMsgBox.Show($"Failed to delete the drive {mappedDrive.driveLetter}, \r\nError:{result.Description}", HostWindow);
                            break;
                        }
                    }
                    return deletedDirs;
                },
                deletedDirs =>
                {
                    // The shared list is changed only in the completion callback, after the worker
                    // has finished.
                    foreach (var dir in deletedDirs)
                    {
                        MainWindowViewModel.GetInstance.MappedDriveList.Remove(dir);
                    }

                    if (deletedDirs.Count > 0)
                    {
                        TALRORO.DriveMapping.Code.XMLHelper.WriteXML(MainWindowViewModel.GetInstance.MappedDriveList.ToList());
                    }
                    DriveGrid.SelectedItem = null;
                    UpdateContextMenuState();
                    DriveMapping.Code.WebDAV.Windows.FileExplorerMgr.RefreshThisPC();
                    HostWindow.HideLoading();
                });
        }

        /// <summary>
        /// Splits the targets by a live connection check made before any work starts. Connected
        /// drives are unmapped in the background, and the others are remapped through
        /// DriveMgr.MapDrive, so both can run for a mixed selection. Example: E connected and F not
        /// means E is disconnected and F reconnected. Each path then clears all checks and the
        /// selection on the UI thread.
        /// </summary>
        private void ConnectOrDisconnectSelectedDrive()
        {
            var targets = GetCheckedOrSelectedDrives();
            if (targets.Count == 0)
            {
                return;
            }
            var drivesToDisconnect = targets.Where(d => IsDriveConnected(d)).ToList();
            var drivesToConnect = targets.Where(d => !IsDriveConnected(d)).ToList();
            if (drivesToDisconnect.Count > 0)
            {
                string driveNameText = string.Join(", ", drivesToDisconnect.Select(d => d.driveLetter));
                AsyncUI.AsyncRunWithMessage(() =>
                {
                    var disconnectedDrives = new List<DirInfo>();
                    foreach (var drive in drivesToDisconnect)
                    {
                        var ret = DirInfoExtension.Unmap(drive);
                        if (!ret.Result)
                        {
                            LogUtil.LogError("[DriveList], failed to disconnect the drive, drive letter=" + drive.driveLetter + ", path=" + drive.cloudPath + "");
                            // A drive that fails to unmap is only logged and keeps its isEnabled
                            // value.
                            continue;
                        }
                        drive.isEnabled = false;
                        disconnectedDrives.Add(drive);
                    }
                    if (disconnectedDrives.Count > 0)
                    {
                        // Writing the whole list stores isEnabled=false for the drives that were
                        // disconnected.
                        TALRORO.DriveMapping.Code.XMLHelper.WriteXML(MainWindowViewModel.GetInstance.MappedDriveList.ToList());
                        DriveMapping.Code.WebDAV.Windows.FileExplorerMgr.RefreshThisPC();
                    }
                    // The worker does not run on the UI thread, so grid and check resets are
                    // posted to the dispatcher.
                    Dispatcher.UIThread.Post(() =>
                    {
                        foreach (var drive in MainWindowViewModel.GetInstance.MappedDriveList)
                        {
                            drive.isChecked = false;
                        }
                        DriveGrid.SelectedItem = null;
                        DriveGrid.SelectedItems.Clear();
                        UpdateContextMenuState();
                    });
                }, "Disconnecting drive(s) " + driveNameText + ":... ");
            }
            if (drivesToConnect.Count > 0)
            {
                driveMgr.MapDrive(
                    drivesToConnect,
                    ret =>
                    {
                        // Whatever ret reports, the list is rebuilt from XML and every drive is
                        // probed again.
                        RefreshDriveList();
                        Dispatcher.UIThread.Post(() =>
                        {
                            foreach (var drive in MainWindowViewModel.GetInstance.MappedDriveList)
                            {
                                drive.isChecked = false;
                            }
                            DriveGrid.SelectedItem = null;
                            DriveGrid.SelectedItems.Clear();
                            UpdateContextMenuState();
                        });
                    });
            }
        }

        /// <summary>
        /// Unlike the other actions, this one uses only checked drives and has no fallback to the
        /// grid selection; miRepair_Click checks the selected drive first for that reason. After
        /// confirmation it tests the network, then repairs each drive through
        /// DriveMgr.RepairMappedDrive. Finally it reloads the list and shows any failures, one per
        /// line.
        /// </summary>
        public void RepairSelectedDrive()
        {
            if (HostWindow == null)
            {
                return;
            }

            List<DirInfo> checkedList = MainWindowViewModel.GetInstance.MappedDriveList.Where(d => d.isChecked).ToList();
            if (checkedList.Count == 0)
            {
                CustomMsgBox.Show(ResManager.GetResString("MsgSelectDriveRepair"), HostWindow);
                return;
            }

            bool ifFindEnabledDrive = false;
            // The confirm and cancel button texts come from resources; the listed letters are
            // joined with ", ", for example "E, F".
            bool bYesOrNo = CustomMsgBox.ShowYesOrNo(string.Format(ResManager.GetResString("DriveRepairAskMsg"), string.Join(", ", checkedList.Select(d => d.driveLetter))), HostWindow, ResManager.GetResString("MainUIRepair"), ResManager.GetResString("MainUITipCancel")).Value;

            if (!bYesOrNo)
            {
                return;
            }

            HostWindow.ShowLoading(ResManager.GetResString("MsgCheckNetWorkProgress"), true);
            AsyncUI.AsyncRun(
                () =>
                {
                    // When the network test returns in under one second, the worker also waits one
                    // full second on an event nobody sets. A test of 0.3 s therefore keeps the
                    // overlay up about 1.3 s.
                    var hangEvent = new ManualResetEvent(false);
                    DateTime begin = DateTime.Now;
                    bool boolRes = NetworkTest.TestNetworkConnected();
                    if (DateTime.Now.Subtract(begin).TotalSeconds < 1)
                    {
                        hangEvent.WaitOne(1000);
                    }
                    return boolRes;
                },
                boolRes =>
                {
                    HostWindow.HideLoading();
                    if (boolRes == false)
                    {
                        CustomMsgBox.Show(ResManager.GetResString("CheckNetWorkMsg"), HostWindow);
                        return;
                    }

                    HostWindow.ShowLoading(ResManager.GetResString("MsgRepairingTips"), true);
                    AsyncUI.AsyncRun(
                        () =>
                        {
                            List<string> failures = new List<string>();
                            foreach (DirInfo dir in checkedList)
                            {
                                string msg;
                                bool success = driveMgr.RepairMappedDrive(dir, out msg);
                                if (!success)
                                {
                                    // Uses the repair message, or the resource text formatted with
                                    // the drive letter when that message is blank.
                                    failures.Add(string.IsNullOrWhiteSpace(msg) ? string.Format(ResManager.GetResString("DriveRepairFailedMsg"), dir.driveLetter) : msg);
                                }
                                else
                                {
                                    // Only drives repaired successfully are marked enabled; failed
                                    // ones keep their previous flag.
                                    dir.isEnabled = true;
                                }
                            }

                            // The counts differ only when at least one repair succeeded, and only
                            // then are the XML and This PC refreshed.
                            if (checkedList.Count != failures.Count)
                            {                                                               
                                TALRORO.DriveMapping.Code.XMLHelper.WriteXML(MainWindowViewModel.GetInstance.MappedDriveList.ToList());
                                DriveMapping.Code.WebDAV.Windows.FileExplorerMgr.RefreshThisPC();
                            }    
                            return failures;
                        },
                        failures =>
                        {
                            // Reloading re-reads the XML and probes every drive again, so the
                            // flags set above get checked against the real connection state.
                            this.InitDriveList();

                            HostWindow.HideLoading();
                            if (failures.Count > 0)
                            {
                                CustomMsgBox.Show(string.Join("\r", failures), HostWindow);
                            }
                        });
                    return;
                });
        }

        /// <summary>
        /// Reads every stored drive and, on Windows NT, checks whether its root directory exists.
        /// An exception for one drive is logged with its letter, and the loop goes on to the next
        /// one.
        /// </summary>
        public void FindAndMapDisappearedDrive()
        {
            List<DirInfo> allDirInfos = TALRORO.DriveMapping.Code.XMLHelper.ReadXML(string.Empty);
            foreach (DirInfo drive in allDirInfos)
            {
                try
                {
                    bool doMap = false;
                    if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                    {
                        var driveInfo = new DirectoryInfo(drive.driveLetter + ":\\");
                        {
                            if (!driveInfo.Exists)
                            {
                                doMap = true;
                            }
                        }
                    }
                    bool doRemap= false;
                    LogUtil.LogInfo("");                     
                }
                catch (Exception ex)
                {
                    LogUtil.LogError("[FindAndMapDisappearedDrive], Drive=" + drive.driveLetter + ", "+ ex.Message);
                }
            }
        }

        /// <summary>
        /// Needs both HostWindow and MapDriveControl. Each target is matched to a stored XML entry
        /// by drive letter, ignoring case; a target with no match is reported instead of unmapped.
        /// Unmapped drives are removed from a copy of the stored list, and that copy is written
        /// back once after the loop. An exception skips that write and returns the failures
        /// gathered so far.
        /// </summary>
        public void DeleteSelectedDrives()
        {
            if (HostWindow == null || MapDriveControl == null)
            {
                return;
            }

            List<DirInfo> checkedList = GetCheckedOrSelectedDrives();
            if (checkedList.Count == 0)
            {
                CustomMsgBox.Show(ResManager.GetResString("MsgSelectDriveDisconnect"), HostWindow);
                return;
            }

            // The confirm text is formatted with an empty argument.
            bool userConfirmed = CustomMsgBox.ShowYesOrNo(string.Format(ResManager.GetResString("DriveDisconnectMsg"), ""), HostWindow) == true;
            if (!userConfirmed)
            {
                return;
            }

            HostWindow.ShowLoading("Disconnecting", true);

            AsyncUI.AsyncRun(
                () =>
                {
                    List<string> failures = new List<string>();
                    var saveMappedDrivesOnXml = TALRORO.DriveMapping.Code.XMLHelper.ReadXML(string.Empty);
                    string failureMessage = string.Empty;
                    try
                    {
                        foreach (DirInfo mappedDrive in checkedList)
                        {
                            DirInfo mappedOnServer = saveMappedDrivesOnXml.FirstOrDefault(a => string.Compare(mappedDrive.driveLetter, a.driveLetter, true) == 0);
                            if (mappedOnServer == null)
                            {
                                failures.Add(string.Format(ResManager.GetResString("DriveDisconnectByYourself"), mappedDrive.driveLetter));
                                continue;
                            }

                            FuncResult<bool> ret = DirInfoExtension.Unmap(mappedDrive);

                            if (!ret.Result)
                            {
                                failures.Add(string.Format(ResManager.GetResString("DriveDisconnectFailedMsg"), mappedOnServer.driveLetter));
                                continue;
                            }
                            saveMappedDrivesOnXml.Remove(mappedOnServer);
                        }
                        TALRORO.DriveMapping.Code.XMLHelper.WriteXML(saveMappedDrivesOnXml);
                    }
                    catch
                    {
                    }

                    return failures;
                },
                failures =>
                {
                    // The list is reloaded from the rewritten XML before DisconnectAfterAction
                    // checks whether any drive is left.
                    HostWindow.HideLoading();
                    this.InitDriveList();
                    DisconnectAfterAction(string.Join("\r", failures.Where(v => !string.IsNullOrWhiteSpace(v))));
                });
        }

        /// <summary>
        /// Clears the stored security-token value. When the reloaded list is empty, it runs the
        /// proxy's "DELETEREG" action and switches to the map-drive page. A non-blank message is
        /// shown only while HostWindow is set.
        /// </summary>
        private void DisconnectAfterAction(string msg)
        {
            WebDAVConfigHelper.Singleleton.SetValue(Code.WebDAV.ProxyServer.SecurityToken, string.Empty);
            if (MainWindowViewModel.GetInstance.MappedDriveList.Count == 0)
            {
                //we don't unmap all, because maybe this PC isn't mapped default drive, so we can't clear them.
                Code.WebDAV.ProxyServer.ProxyServerAction("DELETEREG");
                HostWindow?.ChangeUI(ConfigSettings.MainUIShowType.MapDrive);
            }
            if (!string.IsNullOrWhiteSpace(msg) && HostWindow != null)
            {
                CustomMsgBox.Show(msg, HostWindow);
            }
        }

        /// <summary>
        /// Unless a rebuild is already running, a name edit is active or the context-menu flag is
        /// set, the checked flags override whatever selection the grid just made. The menu state is
        /// refreshed in every case.
        /// </summary>
        private void dtgDriveList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_syncingCheckedSelection && !_suspendCheckedSelectionSync && !_allowContextMenuSelection)
            {
                SyncGridSelectionFromCheckedState();
            }

            SyncSelectionToMapDrive();
            UpdateContextMenuState();
        }

        /// <summary>
        /// Double taps inside a TextBox are ignored, so double-clicking text while renaming does
        /// not open the drive.
        /// </summary>
        private void dtgDriveList_DoubleTapped(object sender, TappedEventArgs e)
        {
            var source = e.Source as Avalonia.Controls.Control;
            if (source != null && source.FindAncestorOfType<TextBox>() != null)
            {
                return;
            }

            var row = (source as Avalonia.Controls.Control)?.FindAncestorOfType<DataGridRow>();
            var drive = row?.DataContext as DirInfo;
            if (drive == null)
            {
                return;
            }

            OpenSelectedDrive(drive);
            e.Handled = true;
        }

        /// <summary>
        /// After the row's drive is checked alone, the grid selection is rebuilt with that drive
        /// preferred. Clicks on the check box are left to DriveCheckBox_IsCheckedChanged instead.
        /// </summary>
        private void dtgDriveList_CellPointerPressed(object sender, DataGridCellPointerPressedEventArgs e)
        {
            // A left click on a row (not on its check box or name editor) checks that drive alone.
            var source = e.PointerPressedEventArgs.Source as Avalonia.Controls.Control;
            if (source?.FindAncestorOfType<CheckBox>() != null || source?.FindAncestorOfType<TextBox>() != null
                || !e.PointerPressedEventArgs.GetCurrentPoint(DriveGrid).Properties.IsLeftButtonPressed
                || !(e.Row?.DataContext is DirInfo drive))
            {
                return;
            }

            CheckOnly(drive);
            SyncGridSelectionFromCheckedState(drive);
            UpdateContextMenuState();
        }

        private void dtgDriveList_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            // A click on the grid outside any row unchecks every drive.
            if ((e.Source as Avalonia.Controls.Control)?.FindAncestorOfType<DataGridRow>() != null)
            {
                return;
            }

            // Passing null unchecks every drive.
            CheckOnly(null);
            SyncGridSelectionFromCheckedState();
            UpdateContextMenuState();
        }

        /// <summary>
        /// Checking a box adds that drive to the checked set and makes it the preferred selection.
        /// Unchecking lets the selection fall to the first drive still checked. An indeterminate
        /// (null) IsChecked is treated as unchecked.
        /// </summary>
        private void DriveCheckBox_IsCheckedChanged(object sender, RoutedEventArgs e)
        {
            if (!(sender is CheckBox checkBox) || !(checkBox.DataContext is DirInfo dirInfo))
            {
                return;
            }

            if (checkBox.IsChecked == true)
            {
                dirInfo.isChecked = true;
                SyncGridSelectionFromCheckedState(dirInfo);
            }
            else
            {
                dirInfo.isChecked = false;
                SyncGridSelectionFromCheckedState();
            }

            UpdateContextMenuState();
        }

        private void dtgDriveList_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
        }

        private void dtgDriveList_CellEditEnded(object sender, DataGridCellEditEndedEventArgs e)
        {
        }

        /// <summary>
        /// Enter cleans the name with DriveName.Sanitize. An empty result restores the original
        /// name and cancels the edit; an unchanged name commits without saving; otherwise the
        /// cleaned name is saved. Escape restores the original name and cancels. Each path sets
        /// _skipLostFocusSave before ending the edit, so the focus loss that follows does not save
        /// again.
        /// </summary>
        private void DriveNameTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (!(sender is TextBox tb) || !(tb.DataContext is DirInfo drive))
            {
                return;
            }

            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                string newDriveName = DriveName.Sanitize(drive.driveName);
                if (string.IsNullOrEmpty(newDriveName))
                {
                    CustomMsgBox.Show($"The drive name '{drive.driveName}' is invalid", HostWindow);
                    drive.driveName = _originalDriveNameBeforeEdit;
                    RestoreStateAfterEdit();
                    // RestoreStateAfterEdit runs first, lifting the edit suspension and rebuilding
                    // the selection before the edit is cancelled.
                    _skipLostFocusSave = true;
                    DriveGrid.CancelEdit();
                    return;
                }

                if (newDriveName == _originalDriveNameBeforeEdit)
                {
                    RestoreStateAfterEdit();
                    _skipLostFocusSave = true;
                    DriveGrid.CommitEdit();
                    return;
                }

                drive.driveName = newDriveName;
                // Without a host window there is no overlay, so the save runs at once on this
                // thread.
                if (HostWindow == null)
                {
                    SaveDriveName(drive);
                }
                else
                {
                    HostWindow.ShowLoading("Renaming...", true);
                    AsyncUI.AsyncRun(
                        () =>
                        {
                            SaveDriveName(drive);
                            return new FuncResult<bool>();
                        },
                        _ => HostWindow.HideLoading());
                }

                // Runs right after the background save has started, not after it finishes.
                RestoreStateAfterEdit();
                _skipLostFocusSave = true;
                DriveGrid.CommitEdit();
                return;
            }
            else if (e.Key == Key.Escape)
            {
                e.Handled = true;
                drive.driveName = _originalDriveNameBeforeEdit;
                RestoreStateAfterEdit();
                _skipLostFocusSave = true;
                DriveGrid.CancelEdit();
            }            
        }

        /// <summary>
        /// Ends the edit-time suspension, then rebuilds the selection and menu state from the
        /// checked flags.
        /// </summary>
        private void RestoreStateAfterEdit()
        {
            _suspendCheckedSelectionSync = false;
            SyncGridSelectionFromCheckedState();
            UpdateContextMenuState();
        }

        /// <summary>
        /// Does the same bookkeeping as BeginEditDriveNameCell, covering edits started by clicking
        /// straight into the name cell.
        /// </summary>
        private void DriveNameTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!(sender is TextBox textBox) || !(textBox.DataContext is DirInfo drive))
            {
                return;
            }
            _originalDriveNameBeforeEdit = drive.driveName;
            _suspendCheckedSelectionSync = true;
            _skipLostFocusSave = false;
        }

        /// <summary>
        /// If Enter or Escape already finished the edit, it just clears the skip flag. Otherwise it
        /// applies the same checks as Enter: an invalid name restores the original, and an
        /// unchanged name is not saved. The finally block lifts the suspension and rebuilds the
        /// selection on every path inside the try, including the early returns.
        /// </summary>
        private void DriveNameTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (_skipLostFocusSave)
            {
                _skipLostFocusSave = false;
                return;
            }
            try
            {
                if (!(sender is TextBox textBox) || !(textBox.DataContext is DirInfo drive))
                {
                    return;
                }

                string newDriveName = DriveName.Sanitize(drive.driveName);
                if (string.IsNullOrEmpty(newDriveName))
                {
                    CustomMsgBox.Show($"The drive name '{drive.driveName}' is invalid", HostWindow);
                    drive.driveName = _originalDriveNameBeforeEdit;
                    return;
                }

                // Only save if the name actually changed
                if (newDriveName == _originalDriveNameBeforeEdit)
                {
                    return;
                }

                drive.driveName = newDriveName;
                if (HostWindow == null)
                {
                    SaveDriveName(drive);
                }
                else
                {
                    HostWindow.ShowLoading("Renaming...", true);
                    AsyncUI.AsyncRun(
                        () =>
                        {
                            SaveDriveName(drive);
                            return new FuncResult<bool>();
                        },
                        _ => HostWindow.HideLoading());
                }
            }
            finally
            {
                _suspendCheckedSelectionSync = false;
                SyncGridSelectionFromCheckedState();
                UpdateContextMenuState();
            }
        }

        private void miConnectDisconnect_Click(object sender, RoutedEventArgs e)
        {
            ConnectOrDisconnectSelectedDrive();
        }

        /// <summary>
        /// Checks only the selected drive, because RepairSelectedDrive works from checked drives
        /// alone.
        /// </summary>
        private void miRepair_Click(object sender, RoutedEventArgs e)
        {
            if (DriveGrid.SelectedItem is DirInfo mappedDrive)
            {
                CheckOnly(mappedDrive);
                RepairSelectedDrive();
            }
        }

        /// <summary>
        /// Renaming first checks only this drive, then opens its name cell for editing.
        /// </summary>
        private void miRename_Click(object sender, RoutedEventArgs e)
        {
            if (DriveGrid.SelectedItem is DirInfo mappedDrive)
            {
                BeginEditDriveNameCell(mappedDrive, ensureChecked: true);
            }
        }

        /// <summary>
        /// Checks only the selected drive so that DeleteSelectedMappings targets it alone.
        /// </summary>
        private void miDelete_Click(object sender, RoutedEventArgs e)
        {
            if (DriveGrid.SelectedItem is DirInfo mappedDrive)
            {
                CheckOnly(mappedDrive);
                DeleteSelectedMappings();
            }
        }

        /// <summary>
        /// Repairs whatever is checked; with nothing checked, RepairSelectedDrive shows its prompt
        /// and stops.
        /// </summary>
        private void btnRepairSelectedDrive_Click(object sender, RoutedEventArgs e)
        {
            RepairSelectedDrive();
        }

        /// <summary>
        /// Goes through DeleteSelectedDrives, which works from the XML store, not through
        /// DeleteSelectedMappings like the delete-mapping button.
        /// </summary>
        private void btnDeleteSelectedDrive_Click(object sender, RoutedEventArgs e)
        {
            DeleteSelectedDrives();
        }

        private void btnDriveNew_Click(object sender, RoutedEventArgs e)
        {
            HostWindow?.ChangeUI(ConfigSettings.MainUIShowType.MapDrive);
        }

        private void btnDeleteMapping_Click(object sender, RoutedEventArgs e)
        {
            DeleteSelectedMappings();
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            HostWindow?.LogOffCommand();
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        /// <summary>
        /// Skips events already handled, for example an Enter the name TextBox has already handled,
        /// and any key pressed with a modifier. F2 or Enter starts a rename of the selected drive.
        /// Delete checks only that drive, then deletes its mapping.
        /// </summary>
        private void dtgDriveList_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Handled)
            {
                return;
            }
            if (e.KeyModifiers != KeyModifiers.None)
            {
                return;
            }
            if (e.Key == Key.F2 || e.Key == Key.Enter)
            {
                if (DriveGrid.SelectedItem is DirInfo mappedDrive)
                {
                    e.Handled = true;
                    BeginEditDriveNameCell(mappedDrive, ensureChecked: true);
                }
            }
            else if (e.Key == Key.Delete)
            {
                if (DriveGrid.SelectedItem is DirInfo drive)
                {
                    e.Handled = true;
                    CheckOnly(drive);
                    DeleteSelectedMappings();
                }
            }
        }

        /// <summary>
        /// Checks and selects only the right-tapped row's drive, then enables the menu by passing
        /// hasSelection: true. Taps outside any row leave the checks and selection as they are.
        /// </summary>
        private void dtgDriveList_RightTapped(object sender, TappedEventArgs e)
        {
            var source = e.Source as Avalonia.Controls.Control;
            if (source == null)
            {
                return;
            }

            var row = source.FindAncestorOfType<DataGridRow>();
            var drive = row?.DataContext as DirInfo;
            if (drive == null)
            {
                return;
            }

            CheckOnly(drive);
            SyncGridSelectionFromCheckedState(drive);
            UpdateContextMenuState(hasSelection: true);
        }
    }
}
