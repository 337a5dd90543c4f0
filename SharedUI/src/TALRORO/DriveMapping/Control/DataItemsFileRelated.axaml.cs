using System;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.VisualTree;
using DataContract.Command;
using TALRORO.DriveMapping.Code;

namespace TALRORO.DriveMapping.Control
{
    /// <summary>
    /// A transfer row of the transfer list (ListDataView) for a file or folder: name, size,
    /// action icon, speed, percentage and, on failure, the message.
    /// </summary>
    public partial class DataItemsFileRelated : DataItems
    {
        public DataItemsFileRelated(TransferItem listitem)
        {
            // The item must be stored before LoadData runs, because LoadData reads it.
            _listItem = listitem;
            InitializeComponent();
            LoadData();
        }

        public override void LoadData()
        {
            string name = string.IsNullOrEmpty(_listItem.ObjName) ? _listItem.ObjPath : _listItem.ObjName;
            tbName.Text = name;
            ToolTip.SetTip(tbName, "File path: " + _listItem.ObjPath);

            // Only uploads and downloads carry a size; -1 stands for an unknown one.
            if (_listItem.Action == TransferAction.Upload || _listItem.Action == TransferAction.Download)
            {
                tbSize.Text = _listItem.ObjSize != -1 ? TALRORO.Common.Util.StringUtil.FormatSize(_listItem.ObjSize, "B") : "Unknown";
            }
            else
            {
                tbSize.Text = "";
            }

            imgAction.Source = LoadBitmap(GetActionIconUri(_listItem.Action));
            ToolTip.SetTip(imgAction, _listItem.Action.ToString());

            tbSpeed.Text = _listItem.Speed;
            prbProgress.Value = Math.Max(0, Math.Min(100, _listItem.Precentage));
            // The cast truncates, so 99.7 shows as "99%".
            tbCompleted.Text = ((int)_listItem.Precentage).ToString() + "%";

            if (!string.IsNullOrEmpty(_listItem.Message))
            {
                tbErrMsg.Text = _listItem.Message.Replace("\r\n", " ");
                ToolTip.SetTip(tbErrMsg, _listItem.Message);
                tbErrMsg.IsVisible = true;
                tbSpeed.IsVisible = false;
                prbProgress.Foreground = Brushes.Red;
                imgCompleted.Source = LoadBitmap("avares://SharedUI/Resources/transferlist/error.png");
                imgCompleted.IsVisible = true;
            }
            else if (_listItem.Precentage >= 100)
            {
                tbErrMsg.IsVisible = false;
                tbSpeed.IsVisible = false;
                prbProgress.Foreground = Brushes.Green;
                imgCompleted.Source = LoadBitmap("avares://SharedUI/Resources/transferlist/finish.png");
                imgCompleted.IsVisible = true;
            }
            else
            {
                tbErrMsg.IsVisible = false;
                tbSpeed.IsVisible = true;
                prbProgress.Foreground = Brushes.Green;
                imgCompleted.IsVisible = false;
            }
        }

        private static string GetActionIconUri(TransferAction action)
        {
            if (action == TransferAction.Upload)
            {
                return "avares://SharedUI/Resources/transferlist/upload.png";
            }
            if (action == TransferAction.Download)
            {
                return "avares://SharedUI/Resources/transferlist/download.png";
            }
            if (action == TransferAction.Delete)
            {
                return "avares://SharedUI/Resources/transferlist/delete.png";
            }
            if (action == TransferAction.Copy)
            {
                return "avares://SharedUI/Resources/transferlist/copy.png";
            }
            if (action == TransferAction.Move)
            {
                return "avares://SharedUI/Resources/transferlist/move.png";
            }
            return null;
        }

        /// <summary>
        /// A click on a row with a message shows the whole message.
        /// </summary>
        private void tbErrMsg_MouseLeftButtonDown(object sender, PointerPressedEventArgs e)
        {
            Window screen = this.FindAncestorOfType<Window>();
            if (!string.IsNullOrEmpty(_listItem.Message) && screen != null)
            {
                CustomMsgBox.Show(_listItem.Message, screen, "");
            }
        }

        private static Bitmap LoadBitmap(string uri)
        {
            if (string.IsNullOrEmpty(uri))
            {
                return null;
            }
            try
            {
                using (var stream = Avalonia.Platform.AssetLoader.Open(new Uri(uri)))
                {
                    return Bitmap.DecodeToWidth(stream, 20);
                }
            }
            catch
            {
                // A missing or unreadable asset leaves the icon empty instead of throwing.
                return null;
            }
        }
    }
}
