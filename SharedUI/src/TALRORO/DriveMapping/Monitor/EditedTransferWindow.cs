/*
 * A transfer-list window that shows transfer entries in a ListDataView, with a tips text when the
 * list is empty, a balloon-hiding checkbox bound to shared settings, and a Stop Transfer button.
 * AddTransferItem can be called from any thread: it reposts itself onto the UI thread, resyncs the
 * checkbox with the settings, adds the item and refreshes the tips. A close request only hides the
 * window until SendCloseNotify sets _closeWindow. Stopping gathers the transfer IDs of selected
 * uploads on the UI thread, then sends one STOPTRANSFER remote call per ID on a background task
 * and logs each reply or failure.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using DataContract.Command;
using TALRORO.Common.Util;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.Code.WebDAV;
using TALRORO.DriveMapping.Control;
using TALRORO.DriveMapping.Resources;
using TALRORO.DriveMapping.ViewModel;
using System;
using WindowBase = TALRORO.DriveMapping.Code.WindowBase;

namespace TALRORO.DriveMapping.Monitor
{
    public partial class EditedTransferWindow : WindowBase
    {
        /// <summary>
        /// Fallback limit that txtLimit_TextChanged writes back when the text does not parse as an
        /// integer.
        /// </summary>
        private int _limitQuntity = 100;
        TransferItem _item;

        ListDataView _ltdv;
        TextBlock _tbTips;
        CheckBox _chbIsHideBalloon;
        Button _btnStopTransfer;

        public EditedTransferWindow()
        {
            // While this stays false, OnClosing cancels the close and hides the window instead.
            _closeWindow = false;
            _enableMin = false;
            InitializeComponent();
            // The control fields are looked up by name after the markup loads. FindControl returns
            // null for a missing name, which is why every later use checks for null.
            InitializeControls();

            this.Loaded += (sender, e) =>
            {
            };

            Title = ResManager.GetResString("TransferListTitle");
        }

        private void InitializeControls()
        {
            _ltdv = this.FindControl<ListDataView>("ltdv");
            _tbTips = this.FindControl<TextBlock>("tbTips");
            _chbIsHideBalloon = this.FindControl<CheckBox>("chbIsHideBalloon");
            _btnStopTransfer = this.FindControl<Button>("btnStopTransfer");
        }

        protected override void OnLoaded(RoutedEventArgs e)
        {
            // Binding to the shared settings view model makes the checkbox reflect the saved
            // IsHideBalloon value.
            if (_chbIsHideBalloon != null)
                _chbIsHideBalloon.DataContext = StaticView.vmSettings;

            if (_ltdv != null)
            {
                _ltdv.SelectionChanged += Ltdv_SelectionChanged;
            }

            loadTips();
            UpdateStopTransferButtonState();
            base.OnLoaded(e);
        }

        private void Ltdv_SelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            UpdateStopTransferButtonState();
        }

        private void UpdateStopTransferButtonState()
        {
            if (_btnStopTransfer == null)
                return;
            // Enable "Stop Transfer" only if at least one selected item is an upload with a TransferItemID (standard sync)
            bool enable = false;
            // A null or empty selection leaves the button disabled. These conditions match the
            // filter in StopSelectedItems, so an enabled button means at least one ID will be
            // sent.
            if (_ltdv?.SelectedItems != null && _ltdv.SelectedItems.Count > 0)
            {
                foreach (var selected in _ltdv.SelectedItems)
                {
                    if (selected is DataItems di && di._listItem != null
                        && di._listItem.Action == TransferAction.Upload
                        && !string.IsNullOrEmpty(di._listItem.TransferItemID))
                    {
                        enable = true;
                        break;
                    }
                }
            }
            _btnStopTransfer.IsEnabled = enable;
        }

        private void loadTips()
        {
            if (_tbTips == null)
                return;

            // The tips text appears when the list control is missing or holds no items.
            _tbTips.IsVisible = _ltdv == null || _ltdv.ItemCount == 0;
        }

        public void AddTransferItem(TransferItem item)
        {
            // A caller off the UI thread gets its call queued onto the UI thread, so it returns
            // before the item is actually added.
            if (!Dispatcher.UIThread.CheckAccess())
            {
                Dispatcher.UIThread.Post(() => { AddTransferItem(item); });
                return;
            }

            _item = item;
            // The checkbox is resynced with the settings before the list changes.
            SyncData();

            if (_ltdv == null)
                return;

            _ltdv.CountAdd(item);
            loadTips();
        }

        protected override void OnClosing(WindowClosingEventArgs e)
        {
            this.Owner?.Activate();
            base.OnClosing(e);
            // Unless SendCloseNotify ran first, the close is cancelled and the window is hidden.
            // The window and its list survive and can be shown again.
            if (!_closeWindow)
            {
                e.Cancel = true;
                this.Hide();
            }
        }

        private void btnClearAll_Click(object sender, RoutedEventArgs e)
        {
            if (CustomMsgBox.ShowYesOrNo(GetResString("btnClearItems"), this).GetValueOrDefault())
            {
                // Clearing changes both the item count and the selection, so the tips and the
                // button state are recomputed.
                _ltdv?.Clear();
                loadTips();
                UpdateStopTransferButtonState();
            }
        }

        private void btnRefreshData_Click(object sender, RoutedEventArgs e)
        {
        }

        private void txtLimit_TextChanged(object sender, TextChangedEventArgs e)
        {
            int i = _limitQuntity;
            // The value is clamped to 10 through 1000. For example, "5" becomes 10, "2000" becomes
            // 1000, "abc" falls back to 100 and "250" is kept. The rewritten text is already in
            // range, so a repeated change event passes it through unchanged.
            bool b = int.TryParse(txtLimit.Text, out i);
            if (!b)
            {
                i = _limitQuntity;
                txtLimit.Text = i.ToString();
            }
            else if (i > 1000)
            {
                i = 1000;
                txtLimit.Text = i.ToString();
            }
            else if (i < 10)
            {
                i = 10;
                txtLimit.Text = i.ToString();
            }

            _ltdv?.SetLimitQutity(i);
        }

        /// <summary>
        /// Stop Transfer – send STOPTRANSFER to main service for each selected upload with sync info.
        /// </summary>
        private void btnStopTransfer_Click(object sender, RoutedEventArgs e)
        {
            if (!CustomMsgBox.ShowYesOrNo("Do you want to stop selected transfer(s)?", this).GetValueOrDefault())
                return;
            StopSelectedItems();
        }

        private void StopSelectedItems()
        {
            if (_ltdv?.SelectedItems == null || _ltdv.SelectedItems.Count == 0)
                return;
            // The IDs are copied out on the UI thread, so the background task never touches the
            // selection itself.
            var transferIDs = new System.Collections.Generic.List<string>();

            foreach (var selected in _ltdv.SelectedItems)
            {
                if (!(selected is DataItems di) || di._listItem == null)
                    continue;
                if (di._listItem.Action != TransferAction.Upload)
                    continue;
                if (string.IsNullOrEmpty(di._listItem.TransferItemID))
                    continue;
                transferIDs.Add(di._listItem.TransferItemID);
            }

            if (transferIDs.Count == 0)
                return;

            // This call does not wait for the task to finish. Each ID has its own try block, so
            // one failed call does not stop the rest, and results go only to the log, not back
            // into the window.
            System.Threading.Tasks.Task.Run(() =>
            {
                foreach (var id in transferIDs)
                {
                    try
                    {
                        string stopReply = ProxyServer.ExecRemoteMethod("STOPTRANSFER", id);
                        LogUtil.LogInfo("STOPTRANSFER reply for " + id + ": " + stopReply);
                    }
                    catch (Exception ex)
                    {
                        LogUtil.LogError($"STOPTRANSFER failed for {id}: {ex.Message}---{ex.StackTrace}");
                    }
                }
            });
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // The close button always hides the window, whatever _closeWindow holds.
            this.Owner?.Activate();
            this.Hide();
        }

        private void chbIsHideBalloon_Checked(object sender, RoutedEventArgs e)
        {
            // The new checkbox state is saved to the shared settings, and then the main window is
            // asked to close its balloon.
            if (_chbIsHideBalloon != null)
                StaticView.vmSettings.SaveDataBalloon(_chbIsHideBalloon.IsChecked.GetValueOrDefault());
            MainWindow._mainW?.CloseBalloon_Click();
        }

        public void SyncData()
        {
            // A missing checkbox counts as unchecked.
            bool isChecked = _chbIsHideBalloon != null && _chbIsHideBalloon.IsChecked.GetValueOrDefault();
            try
            {
                bool b = StaticView.vmSettings.IsHideBalloon;
                if (isChecked != b)
                {
                    // The checkbox is unbound before the settings refresh and rebound afterwards,
                    // so it picks up the refreshed values. If Refresh throws, the catch only logs
                    // the error and the checkbox stays unbound.
                    if (_chbIsHideBalloon != null)
                        _chbIsHideBalloon.DataContext = null;

                    StaticView.vmSettings.Refresh();

                    if (_chbIsHideBalloon != null)
                        _chbIsHideBalloon.DataContext = StaticView.vmSettings;
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex.Message);
            }
        }

        public void SendCloseNotify()
        {
            // Setting this lets the next close request actually close the window instead of hiding
            // it.
            _closeWindow = true;
        }
    }
}
