/*
 * A tray-balloon control that shows a live list of file transfers pushed over a notify client
 * connection. The constructor binds the grid to the shared observable collection, then connects
 * and subscribes to new-item events. Each pushed item is posted to the UI thread, matched by
 * TransferItemID, and either inserted at the top or copied field by field into the existing entry.
 */
using Avalonia.Controls;
using DataContract;
using DataContract.Command;
using TALRORO.Common.Util;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace TALRORO.DriveMapping.NotifyTrayIcon
{
    public partial class TransferListBaloon : UserControl
    {
        private ObservableCollection<TransferItem> listItem = new ObservableCollection<TransferItem>();

        public ObservableCollection<TransferItem> MyList { get { return listItem; } }

        NotifyClient _notifyClient = new NotifyClient();

        public TransferListBaloon()
        {
            InitializeComponent();
            // This must follow InitializeComponent, because dgTransferList is only set once the
            // markup has loaded.
            InitUI();
            InitDataConnection();
        }

        private void InitUI()
        {
            if (dgTransferList != null)
            {
                dgTransferList.ItemsSource = listItem;
            }

        }

        private void InitDataConnection()
        {
            bool bRet = _notifyClient.ConnectToProxy("127.0.0.1", 40960);
            // If the connection fails, no handler is attached, so the list stays empty and the
            // tips text stays visible.
            if (!bRet) return;

            _notifyClient.NewTransferItemHandler += (item) =>
            {
                // The grid is bound to listItem, so the collection is changed only on the UI
                // thread.
                Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                {
                    if (tbTips != null) tbTips.IsVisible = false;

                    TransferItem findItem = null;
                    try
                    {
                        findItem = listItem.Where(a => a.TransferItemID == item.TransferItemID).FirstOrDefault();
                    }
                    catch(Exception ex) {
                        // A failed lookup leaves findItem null, so the item falls through and is
                        // inserted as new.
                        LogUtil.LogError(ex.Message + "---" + ex.StackTrace);
                    }

                    if (findItem == null)
                    {
                        // The newest item goes first; if ID A arrives and then ID B, B is shown
                        // above A.
                        listItem.Insert(0, item);
                    }
                    else
                    {
                        // Updating the existing object in place keeps its row and position in the
                        // grid.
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
        }

        private void Image_PointerPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
        {

        }
    }

}
