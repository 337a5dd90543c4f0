/*
 * Builds one read-only row of a transfer list for a single item: it shows the item's message, a
 * status icon chosen by the item's action and, for lock and unlock actions, a timestamp. The
 * constructor stores the item, creates the XAML controls and then fills them, so the stored item
 * and the named controls both exist before LoadData reads them. Clicking the message opens a
 * detail dialog owned by the enclosing window.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.VisualTree;
using TALRORO.DriveMapping.Code;
using DataContract.Command;

namespace TALRORO.DriveMapping.Control
{
    public partial class DataItemsInfoOnly : DataItems
    {
        public DataItemsInfoOnly(TransferItem listitem)
        {
            _listItem = listitem;
            InitializeComponent();
            LoadData();
        }

        /// <summary>
        /// Load data
        /// </summary>
        public override void LoadData()
        {
            // Show table messages and replace picture
            this.tbErrMsg.IsVisible = true;
            this.imgCompleted.IsVisible = true;
            // The message is cut to 95 characters so it fits the row, and a null message shows as
            // empty text.
            tbErrMsg.Text = SubString(_listItem.Message, 95);

            // Show different image according to status
            if (_listItem.Action == TransferAction.Fail)
            {
                // Failed transfers get red text and the error icon; actions not matched by any
                // branch keep the XAML defaults for colour and icon.
                tbErrMsg.Foreground = Brushes.Red;
                imgCompleted.Source = LoadBitmap("avares://SharedUI/Resources/transferlist/error.png");
            }
            else if (_listItem.Action == TransferAction.LockedNotice 
                || _listItem.Action == TransferAction.LockFileRemind 
                || _listItem.Action == TransferAction.OfficeToLockedNotice)
            {
                tbErrMsg.Foreground = Brushes.Black;
                imgCompleted.Source = LoadBitmap("avares://SharedUI/Resources/transferlist/alert.png");
            }
            else if (_listItem.Action == TransferAction.LockFile
                || _listItem.Action == TransferAction.UnLockFile
                || _listItem.Action == TransferAction.UnLockFileRemind)
            {
                tbErrMsg.Foreground = Brushes.Black;
                // Lock and unlock actions are shown as finished, with a green progress bar
                // background and the finish icon.
                prbProgress.Background = Brushes.Green;
                imgCompleted.Source = LoadBitmap("avares://SharedUI/Resources/transferlist/finish.png");
            }
            // Show lock/unlock time for lock, unlock and their reminders
            if (_listItem.Action == TransferAction.UnLockFile || _listItem.Action == TransferAction.LockFile 
                || _listItem.Action == TransferAction.LockFileRemind
                || _listItem.Action == TransferAction.UnLockFileRemind)
            {
                // This test differs from the icon branches above: LockFileRemind gets the alert
                // icon and also the time, and UnLockFileRemind gets the finish icon and the time.
                // The message is narrowed to 425 and the icon is pushed right with a negative
                // margin to make room for the time text.
                this.locktimeTextBlock.IsVisible = true;
                tbErrMsg.Width = 425;
                imgCompleted.HorizontalAlignment = HorizontalAlignment.Right;
                imgCompleted.Margin = new Thickness(0, 0, -60, 0);
                locktimeTextBlock.Text = string.Format("{0:yyyy/MM/dd HH:mm:ss}", _listItem.TransferTime);
            }
        }

        /// <summary>
        /// Intercept some contents to avoid exceeding control range
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="maxLen"></param>
        /// <returns></returns>
        private string SubString(string msg, int maxLen)
        {
            if (string.IsNullOrEmpty(msg))
            {
                return string.Empty;
            }

            // Each CRLF pair becomes one space so the message stays on one line, and the length
            // test runs on the shortened text; a lone LF is left as it is.
            msg = msg.Replace("\r\n", " ");
            // The test is strict, so a message of exactly maxLen characters still gets "..."
            // appended; with maxLen 95, a 120-character message becomes its first 95 characters
            // plus "...".
            if (msg.Length < maxLen)
            {
                return msg;
            }

            return msg.Substring(0, maxLen) + "...";
        }

        /// <summary>
        /// Click message column to check detailed information
        /// </summary>
        private void tbErrMsg_MouseLeftButtonDown(object sender, PointerPressedEventArgs e)
        {
            // The dialog needs an owner window, so a click does nothing when the row is not inside
            // a window or the message is empty.
            Window screen = this.FindAncestorOfType<Window>();
            if (!string.IsNullOrEmpty(_listItem.Message) && screen != null)
            {
                // Lock/unlock time, lock reminder, unlock reminder
                if (_listItem.Action == TransferAction.UnLockFile || _listItem.Action == TransferAction.LockFile 
                    || _listItem.Action == TransferAction.LockFileRemind 
                    || _listItem.Action == TransferAction.UnLockFileRemind) 
                {
                    // Lock and lock-reminder actions use the lock title and pass true; both unlock
                    // actions switch to the unlock title and pass false.
                    bool isLocked = true;
                    string title = ResManager.GetResString("LockNotifyDlgTitle");
                    if (_listItem.Action == TransferAction.UnLockFile || _listItem.Action == TransferAction.UnLockFileRemind)
                    {
                        title = ResManager.GetResString("UnlockNotifyDlgTitle");
                        isLocked = false;
                    }
                    CustomMsgBox.ShowLockUnlockDetailMessage(_listItem.ObjName, _listItem.Speed, screen, title, isLocked, _listItem.ObjPath, _listItem.TransferTime);
                }
                else if (_listItem.Action == TransferAction.OfficeToLockedNotice)
                {
                    // For this notice the dialog shows the object name, not the message, under the
                    // reopen-file title.
                    CustomMsgBox.Show(_listItem.ObjName, screen, ResManager.GetResString("NeedToReopenFileTitle"));
                }
                else
                {
                    // Every other action shows the full message without truncation and with an
                    // empty title.
                    CustomMsgBox.Show(_listItem.Message, screen, "");
                }
            }
        }

        /// <summary>
        /// Load image
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        private static Bitmap LoadBitmap(string uri)
        {
            try
            {
                // The avares URI is read from the application's embedded assets; any failure (bad
                // URI, missing asset, undecodable image) returns null, which LoadData assigns as
                // the icon source.
                return new Bitmap(Avalonia.Platform.AssetLoader.Open(new Uri(uri)));
            }
            catch
            {
                return null;
            }
        }
    }
}
