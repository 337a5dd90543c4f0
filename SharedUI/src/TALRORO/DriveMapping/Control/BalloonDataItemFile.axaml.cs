/*
 * Shows one transfer item (upload, download, delete, copy or move) as a balloon row. The
 * constructor stores the item and calls LoadData, which fills the name, path, size, action icon,
 * progress bar, speed, percent and error text from it. LoadData runs again when the control's
 * Loaded handler fires. For a download whose Status is 1 or 2, it also removes the item's
 * converted cloud path from the download tracker. Pressing on the grid asks the main window to
 * show the transfer list.
 */
using Avalonia.Controls;
using DataContract.Command;
using TALRORO.Common;
using TALRORO.Common.Util;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.MainUI;
using TALRORO.DriveMapping.MainUI.Search;
using System;
using System.IO;
using Avalonia.Media.Imaging;
using Avalonia.Interactivity;
using Avalonia.Animation;
using Avalonia.Input;
using TALRORO.DriveMapping.MainUI.ShellMenu;
using Avalonia.Media;

namespace TALRORO.DriveMapping.Control
{
    public partial class BalloonDataItemFile : BalloonDataItem
    {
        public BalloonDataItemFile(TransferItem listitem)
        {
            // The item is stored first and the controls are built next, because LoadData reads
            // both and checks neither for null.
            _listItem = listitem;
            InitializeComponent();
            LoadData();
        }
        public override void LoadData()
        {
            tbID.Text = _listItem.TransferItemID;
            string filename = "";
            if(string.IsNullOrEmpty(_listItem.ObjName))
            {
                // With no ObjName, the name is taken from the text after the last '/'. For
                // "/a/b.txt", startIndex is 2 and length is 8, so Substring(3, 5) gives "b.txt".
                // With no '/', startIndex is -1 and the whole path is used.
                int startIndex= _listItem.ObjPath.LastIndexOf('/');
                int length = _listItem.ObjPath.Length;
                filename = _listItem.ObjPath.Substring(startIndex + 1, length - startIndex - 1);

            }
            else
            {
                filename = _listItem.ObjName;
            }

            ToolTip.SetTip(tbName, "File name: " + filename);
            tbPath.Text = _listItem.ObjPath;
            ToolTip.SetTip(tbPath, "File path:" + tbPath.Text);

            if (_listItem.Action == TransferAction.Upload || _listItem.Action == TransferAction.Download)
            {
                // A size of -1 is shown as "(Unknown)" instead of being formatted.
                if (_listItem.ObjSize != -1)
                {
                    tbSize.Text = string.Format("({0})", StringUtil.FormatSize(_listItem.ObjSize, "B"));
                    ToolTip.SetTip(tbSize, "Size: " + tbSize.Text);
                }
                else
                {
                    tbSize.Text = string.Format("({0})", "Unknown");
                    ToolTip.SetTip(tbSize, "Size: " + tbSize.Text);
                }
            }
            else
            {
                // Any other action shows no size, and this empty text chooses the layout below.
                tbSize.Text = "";
            }
            tbAction.Text = _listItem.Action.ToString();
            ToolTip.SetTip(imgAction, _listItem.Action.ToString());

            if (_listItem.Action == TransferAction.Upload)
            {
                imgAction.Source = LoadBitmap("avares://SharedUI/Resources/transferlist/upload.png");
            }
            else if (_listItem.Action == TransferAction.Download)
            {
                imgAction.Source = LoadBitmap("avares://SharedUI/Resources/transferlist/download.png");
            }
            else if (_listItem.Action == TransferAction.Delete)
            {
                imgAction.Source = LoadBitmap("avares://SharedUI/Resources/transferlist/delete.png");
            }
            else if (_listItem.Action == TransferAction.Copy)
            {
                imgAction.Source = LoadBitmap("avares://SharedUI/Resources/transferlist/copy.png");
            }
            else if (_listItem.Action == TransferAction.Move)
            {
                imgAction.Source = LoadBitmap("avares://SharedUI/Resources/transferlist/move.png");
            }
            else
            {
                imgAction.Source = null;
            }

            // The name width depends on what else is shown: 235 with no size and no icon, 215 with
            // an icon but no size, and 150 with both. Only Upload and Download set a size, and
            // both also set an icon.
            if (string.IsNullOrEmpty(tbSize.Text) && imgAction.Source == null)
            {
                tbSize.IsVisible = false;
                imgAction.IsVisible = false;
                tbName.Width = 235;
                tbName.Text = filename;
            }
            else if (string.IsNullOrEmpty(tbSize.Text))
            {
                tbSize.IsVisible = false;
                tbName.Width = 215;
                tbName.Text = filename;
            }
            else
            {
                tbSize.IsVisible = true;
                imgAction.IsVisible = true;
                tbName.Width = 150;
                tbName.Text = filename;
            }

            // Green is set only when there is no message. Otherwise the bar keeps its current
            // brush until the error branch below sets it to red.
            if (string.IsNullOrEmpty(_listItem.Message))
            {
                prbProgress.Foreground = Brushes.Green;
            }
            // If setting the value throws, the bar falls back to 50.
            try
            {
                prbProgress.Value = _listItem.Precentage;
            }
            catch
            {
                prbProgress.Value = 50;
            }
            tbSpeed.Text = _listItem.Speed;
            ToolTip.SetTip(tbSpeed, "Speed: " + tbSpeed.Text);
            // If Precentage has a fraction, the cast drops it, so 99.7 shows "99%".
            tbCompleted.Text = ((int)_listItem.Precentage).ToString()+ "%";

            if (!string.IsNullOrEmpty(_listItem.Message))
            {
                tbErrMsg.Text = _listItem.Message;
            }

            // The tracker entry is removed by the real cloud path converted from ObjPath, not by
            // ObjPath itself.
            if (_listItem.Action == TransferAction.Download && (_listItem.Status == 1 || _listItem.Status == 2))
            {
                string path = MapPathConversionHelper.ConvertMappedCloudPathToRealCloudPath(_listItem.ObjPath);
                DownloadFileTrackerHelper.downloadTracker.Remove(path);
                tbSpeed.IsVisible = false;
                imgCompleted.IsVisible = true;
                imgCompleted.Source = LoadBitmap("avares://SharedUI/Resources/transferlist/alert.png");
            }
            else
            {
                // tbErrMsg is written only when Message is non-empty, so this checks that text
                // rather than Message.
                if (!string.IsNullOrEmpty(tbErrMsg.Text))
                {
                    tbSpeed.IsVisible = false;
                    imgCompleted.IsVisible = true;
                    prbProgress.Foreground = Brushes.Red;
                    imgCompleted.Source = LoadBitmap("avares://SharedUI/Resources/transferlist/error.png");
                }
                else
                {
                    imgCompleted.IsVisible = false;

                }
            }
            // This runs after the branches above. A finished item with no error text shows the
            // finish icon, and this also replaces the alert icon of a finished download.
            if (_listItem.Precentage >= 100 && string.IsNullOrEmpty(tbErrMsg.Text))
            {
                tbSpeed.IsVisible = false;
                imgCompleted.IsVisible = true;
                imgCompleted.Source = LoadBitmap("avares://SharedUI/Resources/transferlist/finish.png");
            }
        }


        /// <summary>
        /// Reloading on Loaded refreshes every field from the same stored item.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            LoadData();
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Each call opens the asset, decodes it to 20 pixels wide and disposes the stream once
        /// decoding is done.
        /// </summary>
        private Bitmap LoadBitmap(string uri)
        {
            using (var stream = Avalonia.Platform.AssetLoader.Open(new Uri(uri)))
            {
                return Bitmap.DecodeToWidth(stream, 20, Avalonia.Media.Imaging.BitmapInterpolationMode.HighQuality);
            }
        }

        private void Grid_MouseLeftButtonDown(object sender, PointerPressedEventArgs e)
        {
            // Does nothing when no main window instance is set.
            if (MainWindow._mainW is not null)
            {
                MainWindow._mainW.ShowTransferListCommand();
            }
        }
    }
}
