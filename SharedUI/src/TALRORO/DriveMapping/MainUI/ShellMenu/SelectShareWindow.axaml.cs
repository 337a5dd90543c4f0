/*
 * Shows a selectable list of shares read from the local share store and copies the chosen share's
 * URL to the clipboard. The three-argument constructor stores the path, reshare flag and object
 * ID, then fills the grid. In reshare mode it lists only matching shares not created by their
 * customer, fetching missing paths from the API. Otherwise it lists the shares for the path. OK
 * copies a URL and leaves the window open, Add and Cancel really close it, and any other close
 * only hides the window.
 */
using Avalonia.Controls;
using TALRORO.DriveMapping.Code;
using WebDAV.SQLiteClient;
using Avalonia.Markup.Xaml;
using System;
using System.Collections.Generic;
using TALRORO.Common.Util;
using Avalonia.Interactivity;
using TALRORO.DriveMapping.Control;
using WindowBase = TALRORO.DriveMapping.Code.WindowBase;
using Avalonia.Input.Platform;

namespace TALRORO.DriveMapping.MainUI.ShellMenu
{
    public partial class SelectShareWindow : WindowBase
    {
        String _path;
        bool _bReshare;
        long _objID;
        private DataGrid _dataGridShares;
        private Button _buttonOK;
        public ShareItem SelectedShare { get; private set; }
        public bool bAdd { get; private set; }
        public SelectShareWindow()
        {
            // Cleared so that closes not started by Add or Cancel are turned into a hide in
            // OnClosing.
            _closeWindow = false;
            _enableMin = false;
            _path = String.Empty;
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the XAML and control lookups are done
        /// before LoadShareList binds the grid. The parameterless constructor alone leaves the grid
        /// unfilled.
        /// </summary>
        public SelectShareWindow(String path, bool bReshare, long objID):this()
        {
            _path = path;
            _objID = objID;            
            _bReshare = bReshare;
            LoadShareList();
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
            _dataGridShares = this.FindControl<DataGrid>("DataGrid_Shares");
            _buttonOK = this.FindControl<Button>("Button_OK");
        }

        private void LoadShareList()
        {
            List<ShareFileInfo> shareList = new List<ShareFileInfo>();
            // Reshare mode reads every share of the current customer and filters by object ID
            // below. Normal mode asks the store for the shares under _path.
            if (_bReshare)
            {
                shareList = DBShareFileWriterHelper.InstanceShareFileWriter.GetShareListWithCurrentUserID(Singleton<WebDAVSystem>.Instance.CurrentCustomer.CustomerID);
            }
            else
            {                
                shareList = DBShareFileWriterHelper.InstanceShareFileWriter.GetShareListByPath(_path, Singleton<WebDAVSystem>.Instance.CurrentCustomer.CustomerID);
            }

            List<ShareItem> shareItemList = new List<ShareItem>();           
            foreach (ShareFileInfo share in shareList)
            {                
                if (_bReshare)
                {
                    // Keeps only rows for the requested object whose customer differs from the
                    // creator.
                    if (share.CustomerID != share.CreatorID && share.ObjID == _objID)
                    {
                        String path = "";
                        // With no stored path, the path is fetched once by ShareID and written
                        // back to the store under the customer ID and share name, so later loads
                        // take the else branch.
                        if(String.IsNullOrEmpty(share.ObjPath))
                        {
                            TALRORO.WindowsPhoneDataEntities.MOD.FuncResult<TALRORO.WindowsPhoneDataEntities.MOD.ShareListDetail> result = null;
                            TALRORO.APILibrary.APIUtil api = new TALRORO.APILibrary.APIUtil();
                            try
                            {
                                //Use ShareID instead of ObjID for finding more info
                                LogUtil.LogInfo($"Get reshare path: ShareID={share.ShareID}, ObjID:{share.ObjID}");
                                result = api.APIGetShareMoreInfo(share.ShareID, "", "", "");
                                // On a failed result or an exception, path stays empty, and the
                                // row is still added with a blank SharePath.
                                if (result != null && result.Result && result.ObjValue != null)
                                {
                                    path = result.ObjValue.ObjPath;
                                    DBShareFileWriterHelper.InstanceShareFileWriter.UpdateObjPath(Singleton<WebDAVSystem>.Instance.CurrentCustomer.CustomerID, share.ShareName, path);
                                }                                
                            }
                            catch(Exception ex)
                            {
                                LogUtil.LogError(ex);
                            }
                        }
                        else
                        {
                            path = share.ObjPath;
                        }
                        shareItemList.Add(
                            new ShareItem
                            {                             
                                ShareName = share.ShareName,
                                SharePath = path,
                                Permission = GetPermissionName(share.PermissionID),
                                ShareTo = share.Users,
                                ShareDetail = share
                            }
                        );
                    }
                }                                
                else if (String.Compare(share.Users, "ALL_MEMBERS", true) != 0)
                {
                    shareItemList.Add(
                        new ShareItem
                        {
                            ShareName = share.ShareName,
                            SharePath = share.ObjPath,
                            Permission = GetPermissionName(share.PermissionID),
                            ShareTo = share.Users,
                            ShareDetail = share
                        }
                    );
                }
            }

            // Null only if the XAML lacks DataGrid_Shares; the list is then built but not shown.
            if (_dataGridShares != null)
            {
                _dataGridShares.ItemsSource = new Avalonia.Collections.DataGridCollectionView(shareItemList);
            }
        }

        /// <summary>
        /// Maps the numeric permission IDs to labels by exact equality, including the fractional
        /// 6.5. Any other value, such as 1 or 8, gives "Unknown".
        /// </summary>
        private string GetPermissionName(double permissionID)
        {
            if (permissionID == 2)
            {
                return "View file / subfolder list only";
            }
            else if (permissionID == 3)
            {
                return "Read / download files only";
            }
            else if (permissionID == 4)
            {
                return "View comment & rate";
            }
            else if (permissionID == 5)
            {
                return "Comment and rate";
            }
            else if (permissionID == 6)
            {
                return "Add / upload Files";
            }
            else if (permissionID == 6.5)
            {
                return "Add & edit files";
            }
            else if (permissionID == 7)
            {
                return "Full access";
            }

            return "Unknown";
        }

        private void DataGrid_Shares_SelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            if(_buttonOK != null && _dataGridShares != null)
            {
                // OK is enabled only while at least one row is selected.
                _buttonOK.IsEnabled = _dataGridShares.SelectedItems.Count > 0;
            }
        }

        private async void Button_OK_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (_dataGridShares != null && _dataGridShares.SelectedItem != null)
            {
                ShareItem item = _dataGridShares.SelectedItem as ShareItem;
                if (item != null)
                {
                    // SelectedShare is set before the ShareDetail check, so it holds the row even
                    // when no URL is produced.
                    SelectedShare = item;
                    if (item.ShareDetail == null) return;
                    
                    string strURL = GetShareURL(item.ShareDetail.ShareID, item.ShareDetail.SharePassword);
                    // The clipboard may be unavailable. The message below still shows the URL so
                    // it can be copied by hand.
                    var clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
                    if (clipboard != null)
                    {
                        await clipboard.SetTextAsync(strURL);
                    }

                    // OK does not close the window; the caller reads SelectedShare after Add or
                    // Cancel closes it.
                    CustomMsgBox.Show($"The Share URL was copied successfully. You can paste it into your other applications.\n\r{strURL}", this, "");
                }
            }
        }

        private void Button_Add_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // bAdd tells the caller that Add, not Cancel, ended the dialog.
            bAdd = true;
            _closeWindow = true;
            this.Close();
        }

        /// <summary>
        /// Returns an empty string when no API host is set. With host H and ID 42, no password
        /// gives "H/folder/p42" and password pw gives "H/sharing/ShareLogon.aspx?key=42/pw".
        /// </summary>
        public String GetShareURL(long shareID, String strPassword)
        {
            String shareURL = string.Empty;

            String host = APIUtil.api_host;
            if (string.IsNullOrEmpty(host))
                return shareURL;

            if (String.IsNullOrEmpty(strPassword))
                shareURL = String.Format("{0}/folder/p{1}", host, shareID);
            else
                shareURL = String.Format("{0}/sharing/ShareLogon.aspx?key={1}/{2}", host, shareID, strPassword);
            return shareURL;
        }
        private void Button_Cancel_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            _closeWindow = true;
            this.Close();
        }

        /// <summary>
        /// Reactivates the owner and clears the title on every close attempt, including ones that
        /// end in a hide.
        /// </summary>
        protected override void OnClosing(WindowClosingEventArgs e)
        {
            if (Owner != null)
                Owner.Activate();
            this.Title = "";
            base.OnClosing(e);
            // Without the Add or Cancel flag, the close is cancelled and the window is hidden
            // instead, so the same instance can be shown again.
            if (!_closeWindow)
            {
                e.Cancel = true;
                this.Hide();
            }
        }
    }
}
