/*
 * A drive-picker user control that fetches WebDAV settings and fills an observable list of DirInfo
 * rows bound to a data grid. On first load it shows a loading indicator and runs LoadData through
 * AsyncUI.AsyncRun. The callback then rebuilds the list from DefaultPathsToMap, filtering by
 * map_Drive_Type and pre-checking entries. Checkbox changes update each row's isChecked and copy
 * the checked rows into the grid selection. GetDrives returns the rows that are both enabled and
 * checked. A subclass can skip XAML loading and override LoadData.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.Code.WebDAV;
using TALRORO.DriveMapping.ViewModel;
using TALRORO.DriveMapping.Resources;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using WebDAVProxyCore.Util;
using TALRORO.WindowsPhoneDataEntities.MOD;
using TALRORO.Common.Util;

namespace TALRORO.DriveMapping {
    public partial class TeamDrives : Control.MapDrive.MapUserControlBase {
        /// <summary>
        /// Drives the filter in RefreshDriveList: HistoryDrive keeps only Group_DummyFileExist
        /// entries, LocalDrive drops them, and any other value keeps every entry.
        /// </summary>
        protected Map_Drive_Type map_Drive_Type;
        public ObservableCollection<DirInfo> lstDrives = new ObservableCollection<DirInfo>();
        /// <summary>
        /// Stays null when the constructor gets loadXaml false, so the checkbox handler's grid
        /// access then throws inside its try block and is ignored.
        /// </summary>
        private DataGrid? DriveGrid;
        /// <summary>
        /// Makes OnLoaded fetch the list only on the first load. Later loads keep the current rows,
        /// and only the refresh button reloads them.
        /// </summary>
        private bool initialized;

        public bool ManageTeamDrives { get; }

        public TeamDrives() : this(true) {
        }

        /// <summary>MapHistory passes false: it loads its own XAML and finds its own grid.</summary>
        protected TeamDrives(bool loadXaml) {
            if (loadXaml) {
                InitializeComponent();
            }
            // True only when a current customer exists and its CustomerID equals its GroupID. It
            // is computed once here and cannot change afterwards.
            ManageTeamDrives = Singleton<WebDAVSystem>.Instance.CurrentCustomer != null
                && Singleton<WebDAVSystem>.Instance.CurrentCustomer.CustomerID == Singleton<WebDAVSystem>.Instance.CurrentCustomer.GroupID;
            // Points XAML bindings at this control's own members, such as ManageTeamDrives.
            DataContext = this;
            // With loadXaml true, a missing dtgDriveList throws at once. With false, the grid
            // stays null and the ItemsSource assignment below is skipped.
            DriveGrid = !loadXaml ? null : this.FindControl<DataGrid>("dtgDriveList")
                        ?? throw new System.InvalidOperationException("dtgDriveList not found.");
            if (DriveGrid != null) {
                DriveGrid.ItemsSource = lstDrives;
            }
        }

        /// <summary>
        /// Builds a new list on each call, so callers cannot change lstDrives through the result.
        /// </summary>
        public override System.Collections.Generic.List<DirInfo> GetDrives() {
            var list = new System.Collections.Generic.List<DirInfo>();
            foreach (var item in lstDrives) {
                if (item.isEnabled && item.isChecked) {
                    list.Add(item);
                }
            }
            return list;
        }

        public bool GetTeamDrives() {
            // Always returns false and does no work.
            return false;
        }

        protected override void OnLoaded(RoutedEventArgs e) {
            base.OnLoaded(e);
            if (initialized) {
                return;
            }

            initialized = true;
            RefreshDriveList();
        }

        protected void RefreshDriveList() {
            AsyncResult<WebDAVSettings> result = new AsyncResult<WebDAVSettings>();
            HostWindow.ShowLoading("Check Drive List...", true);
            AsyncUI.AsyncRun(
                    () => {
                        var rt = this.LoadData();
                        return rt;
                    },
                    (result) => {
                        HostWindow.HideLoading();
                        // If the result is null or has no default paths, the existing rows are
                        // left as they are. The list is cleared only when new entries are about to
                        // be added.
                        if (result.Result != null) {
                            if (result.Result.DefaultPathsToMap != null && result.Result.DefaultPathsToMap.Count > 0) {
                                //這裡為避免重複新增，直接清空掉
                                this.lstDrives.Clear();
                                var nCurClientID = TALRORO.Common.Util.WebDAVConfigHelper.Singleleton.GetValue("Username");
                                var nGroupName = Singleton<WebDAVSystem>.Instance?.CurrentCustomer?.SubGroupNameBelongsTo;

                                foreach (var pathsToMap in result.Result.DefaultPathsToMap) {
                                    if (map_Drive_Type == Map_Drive_Type.HistoryDrive && pathsToMap.UserType != TALRORO.Common.WebDAV.DriveMappingSettingUser.Group_DummyFileExist) {
                                        continue;
                                    }
                                    if (map_Drive_Type == Map_Drive_Type.LocalDrive && pathsToMap.UserType == TALRORO.Common.WebDAV.DriveMappingSettingUser.Group_DummyFileExist) {
                                        continue;
                                    }


                                    DirInfo dir = new DirInfo();
                                    dir.driveLetter = pathsToMap.Drive_Letter + "";
                                    dir.driveName = pathsToMap.DriveName;
                                    dir.cloudPath = WebDAVProxyCore.Util.Utility.ConvertWellaNoSharePathToShortPath(pathsToMap.RemotePath);
                                    dir.userType = pathsToMap.UserType;
                                    dir.isChecked = false;
                                    dir.isEnabled = true;

                                    // Order matters here. Auto-map checks the row first, then the
                                    // already-mapped test below can uncheck it. So an automatic
                                    // path that is already mapped ends up unchecked.
                                    if (pathsToMap.MapDefaultDrivesAutomatically) {
                                        dir.isChecked = true;
                                    }
                                    // Matches against the main view model's mapped drives by the
                                    // shortened cloudPath, ignoring case, so paths that differ
                                    // only in letter case count as already mapped.
                                    if (TALRORO.DriveMapping.ViewModel.MainWindowViewModel.GetInstance.MappedDriveList.Where((va) => string.Compare(va.cloudPath, dir.cloudPath, true) == 0).Count() > 0) {
                                        dir.isChecked = false;
                                    }
                                    this.lstDrives.Add(dir);
                                }
                            }
                        }
                        HostWindow.HideLoading();
                        return;
                    }
                );
        }

        /// <summary>
        /// Fetches settings synchronously from the APIUtil singleton and wraps them in an
        /// AsyncResult. It is virtual so a subclass can supply a different source.
        /// </summary>
        protected virtual AsyncResult<WebDAVSettings> LoadData() {
            AsyncResult<WebDAVSettings> result = new AsyncResult<WebDAVSettings>();
            WebDAVSettings settings = Singleton<APIUtil>.Instance.GetSettings();
            result.Result = settings;
            return result;
        }
        private void refreshBtn_Click(object? sender, RoutedEventArgs e) {
            RefreshDriveList();
        }
        private void Button_Click(object sender, RoutedEventArgs e) {

        }
        private void btnMgrTeamDrives_Click(object? sender, RoutedEventArgs e) {
        }

        private void DriveCheckBox_IsCheckedChanged(object? sender, RoutedEventArgs e) {
            var checkBox = sender as CheckBox;
            if (checkBox is not { DataContext: DirInfo dirInfo }) {
                return;
            }
            //判斷Checked or UnChecked
            if (checkBox.IsChecked == true) {
                dirInfo.isChecked = true;
            }
            else {
                dirInfo.isChecked = false;
            }

            try {
                // Rebuilds the whole selection from every checked row instead of toggling just the
                // clicked one, so the grid highlight always matches the checked rows. Any
                // exception here is swallowed.
                DriveGrid!.SelectedItems.Clear();
                foreach (var d in lstDrives.Where((d) => d.isChecked)) {
                    DriveGrid!.SelectedItems.Add(d);
                }
            } catch (Exception) { /* nothing to do */ }
        }

    }
}
