/*
 * Shows transfer jobs reported by a local notification proxy in a DataGrid, and lets the user stop
 * the selected job, clear the list or change how many rows are kept. The constructor resolves the
 * grid and limit box, binds the grid to the observable list, and then connects. A handler that
 * merges each incoming item by TransferItemID is attached only if the connection succeeds. New
 * items go to the top, and the bottom row is dropped once the count passes the limit. Redraws are
 * posted to the UI thread at background priority.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Utilities;
using DataContract;
using DataContract.Command;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.Control;
using TALRORO.DriveMapping.Monitor;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Avalonia.Threading;
using TextCopy;
using DataContract.ClientProxy;
using Avalonia.Controls.Primitives;
using WindowBase = TALRORO.DriveMapping.Code.WindowBase;
using TALRORO.Common.Util;

namespace TALRORO.DriveMapping.Monitor
{
    /// <summary>
    /// A summary page to show all transfer job status details - showing and changing status.
    /// </summary>
    public partial class TransferWindow : WindowBase
    {
        /// <summary>
        /// Returns the same collection the grid is bound to, so changes made through it appear in
        /// the grid.
        /// </summary>
        public ObservableCollection<TransferItem> MyList
        {
            get { return listItem; }
        }

        private DispatcherTimer? _timer;

        ObservableCollection<TransferItem> listItem = new ObservableCollection<TransferItem>();

        private NotifyClient _notifyClient = new NotifyClient();

        /// <summary>
        /// Checked only when a new item is inserted, and each insert removes at most one row: with
        /// 150 rows and the limit lowered to 100, the count stays at 150 after the next insert.
        /// </summary>
        private int _limitQuntity = 100;

        public TransferWindow()
        {
            InitializeComponent();
            // Throws here if the markup lacks the control, so the handlers below can use these
            // fields without null checks.
            this.dgTransferList = this.FindControl<DataGrid>("dgTransferList") ?? throw new InvalidOperationException("dgTransferList not found.");
            this.txtLimit = this.FindControl<TextBox>("txtLimit") ?? throw new InvalidOperationException("txtLimit not found.");
            // The grid is bound before connecting, so items arriving from the proxy land in a list
            // the grid already shows.
            InitUI();
            InitDataConnection();
        }

        private void InitUI()
        {
            dgTransferList.ItemsSource = this.listItem;
        }

        private void InitTimer()
        {
            _timer = new DispatcherTimer(DispatcherPriority.Background);      
            _timer.Interval = TimeSpan.FromMilliseconds(100);    
            _timer.Tick += timer_Tick;
            _timer.Start();
        }

        private void timer_Tick(object? sender, EventArgs e)
        {
            Avalonia.Threading.Dispatcher.UIThread.Post(() =>
            {
                dgTransferList.InvalidateVisual();
            },DispatcherPriority.Background);
        }

        private void DataSourceRefresh()
        {
            Avalonia.Threading.Dispatcher.UIThread.Post(() =>
            {
                dgTransferList.InvalidateVisual();
            },DispatcherPriority.Background);
        }

        private void InitDataConnection()
        {
            // Whether a handler gets attached depends on this result; on failure the list stays
            // empty and nothing retries.
            var _connected = _notifyClient.ConnectToProxy("127.0.0.1", 40960);

            if (_connected)
            {
                _notifyClient.NewTransferItemHandler += (item) =>
                {
                    DataSourceRefresh();
                    AsyncUI.AsyncRun(() =>
                    {
                        return true;

                    }, (obj) =>
                    {
                        // The match is on TransferItemID, with a linear scan over at most about
                        // the limit's worth of rows.
                        var findItem = listItem.Where(a => a.TransferItemID == item.TransferItemID).FirstOrDefault();
                        if (findItem == null)
                        {
                            // Inserting at index 0 keeps the newest first, so the trim below
                            // removes the earliest remaining arrival.
                            this.listItem.Insert(0, item);
                            if (listItem.Count > _limitQuntity)
                                listItem.Remove(listItem[listItem.Count - 1]);
                        }
                        else
                        {
                            // Copies fields onto the existing object instead of replacing it, so
                            // the row keeps its position in the list.
                            findItem.Message = item.Message;
                            findItem.ObjDoneSize = item.ObjDoneSize;
                            findItem.ObjName = item.ObjName;
                            findItem.ObjPath = item.ObjPath;
                            findItem.ObjSize = item.ObjSize;
                            findItem.Precentage = item.Precentage;
                            findItem.Speed = item.Speed;
                            findItem.Status = item.Status;
                            findItem.TransferTime = item.TransferTime;
                        }

                    });
                    

                };
                DataSourceRefresh();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is -1 with no selection, which the range check turns into an early
            // return.
            var index = dgTransferList.SelectedIndex;
            if (index < 0 || index >= this.listItem.Count)
                return;
            var item = this.listItem[index];
            string id = item.TransferItemID;
            if (this.listItem.Where(va => va.TransferItemID != null).Count() > 0)
            {
                // The row is not changed here; only a later notification with the same ID updates
                // it.
                _notifyClient.SendMessage<StopTransfer>(new StopTransfer()
                {
                    TransferItemID = id,
                    TransStopAct = StopAction.Stop,
                });
                DataSourceRefresh();
                CustomMsgBox.Show("Stop upload test.", this, "");
            }
        }

        private void btnClearAll_Click(object? sender, RoutedEventArgs e)
        {
            var bRet = CustomMsgBox.ShowYesOrNo("Do you want to show all items?", this);
            // A null result, from the dialog closing without an answer, counts as No.
            if (bRet ?? false) 
            {
                // Only the local list is emptied; items the proxy reports again come back as new
                // rows.
                listItem.Clear();
                DataSourceRefresh();
            }
        }

        private void btnRefreshData_Click(object? sender, RoutedEventArgs e)
        {
            DataSourceRefresh();
        }

        private void txtLimit_TextChanged(object? sender, TextChangedEventArgs e)
        {
            var text = txtLimit.Text;
            // Text that is empty, non-numeric or outside int range is reverted to the current
            // limit. Zero or negative values parse and are kept: with a limit of 0, each new
            // insert brings the count to 1, which is above 0, so that row is removed again.
            bool bRet = int.TryParse(text, out var limit);
            if (bRet)
            {
                _limitQuntity = limit;
            }
            else
            {
                txtLimit.Text = _limitQuntity.ToString();
            }
        }

    }
}
