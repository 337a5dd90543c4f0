/*
 * Shows a picker that loads the current session's group member list through APIUtil and lists each
 * member as a name and email row in a DataGrid. The constructor loads the XAML, finds the grid and
 * OK button, then fills the grid. OK copies the chosen rows into SelectedGroups and closes, while
 * Cancel closes without touching them. Any other close is cancelled and the window is hidden
 * instead, as decided in OnClosing from the _closeWindow flag.
 */
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using TALRORO.APILibrary;
using TALRORO.APILibrary.MOD;
using TALRORO.Common;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.Resources;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using WindowBase = TALRORO.DriveMapping.Code.WindowBase;
using APIUtil = TALRORO.DriveMapping.Code.APIUtil;
using TALRORO.Common.Util;

namespace TALRORO.DriveMapping.MainUI.ShellMenu
{
    public partial class SelectGroupWindow : WindowBase
    {
        private DataGrid _dataGridGroups;
        private Button _buttonOK;

        /// <summary>
        /// Rebuilt from the grid selection on each OK click; Cancel leaves it as it was.
        /// </summary>
        public List<GroupItem> SelectedGroups { get; private set; } = new List<GroupItem>();
        /// <summary>
        /// Raw API entries kept beside the grid rows and appended to on each successful load.
        /// </summary>
        public List<GroupMemberInfo> groupMemberList = new List<GroupMemberInfo>();

        public SelectGroupWindow()
        {
            // Starts false so that a close not triggered by OK or Cancel becomes a hide in
            // OnClosing.
            _closeWindow = false;
            _enableMin = false;
            this.InitializeComponent();
            // Has to run after InitializeComponent, because LoadGroupList writes into the grid
            // found there.
            LoadGroupList();
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
            _dataGridGroups = this.FindControl<DataGrid>("DataGrid_Groups");
            _buttonOK = this.FindControl<Button>("Button_OK");
        }

        private void LoadGroupList()
        {
            APIUtil apiUtil = new APIUtil();
            var getGroupMemberListResult = apiUtil.APIGetGroupMemberList(Singleton<WebDAVSystem>.Instance.SessionID);

            // On a failed call or null data, no items source is set and groupMemberList stays
            // empty.
            if (getGroupMemberListResult.Result && getGroupMemberListResult.ObjValue != null)
            {
                var dataSource = new List<GroupItem>();
                foreach (var item in getGroupMemberListResult.ObjValue)
                {
                    dataSource.Add(new GroupItem() { Name = item.UserName, Email = item.EmailAddress });
                }
                if (_dataGridGroups != null)
                {
                    _dataGridGroups.ItemsSource = new DataGridCollectionView(dataSource);
                }

                groupMemberList.AddRange(getGroupMemberListResult.ObjValue);
            }
        }

        private void DataGrid_Groups_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(_buttonOK != null && _dataGridGroups != null)
            {
                // For example, selecting two rows enables OK, and clearing the selection disables
                // it again.
                _buttonOK.IsEnabled = _dataGridGroups.SelectedItems.Count > 0;
            }
        }

        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            SelectedGroups.Clear();

            if (_dataGridGroups != null)
            {
                foreach (var item in _dataGridGroups.SelectedItems)
                {
                    // Selected items that are not GroupItem rows are skipped.
                    if(item is GroupItem groupItem)
                    {
                        SelectedGroups.Add(groupItem);
                    }
                }
            }

            // Set before Close so that OnClosing lets the close go through.
            _closeWindow = true;
            this.Close();
        }

        private void Button_ManageContacts_Click(object sender, RoutedEventArgs e)
        {
            // The session ID is passed in the autologon query string, and the target page is
            // fixed.
            Uri link = new Uri(String.Format(WellaNoSystem.Instance.UrlBase + "/secure/autologon.aspx?sesID={0}&gotoURL=/msg/ContactGroupList.aspx", Singleton<WebDAVSystem>.Instance.SessionID));
            // Any exception from starting the browser is caught and ignored, so the window stays
            // open.
            try
            {
                ProcessStartInfo processStartInfo = new ProcessStartInfo(link.AbsoluteUri);
                processStartInfo.UseShellExecute = true;
                Process.Start(processStartInfo);
            }
            catch { }
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            _closeWindow = true;
            this.Close();
        }

        protected override void OnClosing(WindowClosingEventArgs e)
        {
            // Hands focus back to the owner before this window closes or hides.
            if (this.Owner != null)
            {
                this.Owner.Activate();
            }

            this.Title = "";
            base.OnClosing(e);

            // A close not started by OK or Cancel is cancelled and the window is only hidden, so
            // the instance keeps its state.
            if (!_closeWindow)
            {
                e.Cancel = true;
                this.Hide();
            }
        }
    }
}
