/*
 * Shows one TransferItem in the transfer-list balloon as a status message and an icon only. The
 * constructor stores the item, loads the markup and resolves three named controls, throwing if any
 * of them is missing. It then calls LoadData, the override, which picks the text color and icon
 * from the item's Action. Clicking the grid asks the main window to show the transfer list.
 */
using Avalonia.Controls;
using Avalonia.Media;
using DataContract.Command;
using TALRORO.DriveMapping.Code;
using System;
using System.Linq;
using TALRORO.Common.Util;

namespace TALRORO.DriveMapping.Control;

public partial class BalloonDataItemInfoOnly : BalloonDataItem
{
    /// <summary>
    /// The item must be stored before LoadData runs, because LoadData reads _listItem.
    /// </summary>
    public BalloonDataItemInfoOnly(TransferItem listitem)
    {
        _listItem = listitem;
        InitializeComponent();

        tbErrMsg = this.FindControl<TextBlock>("tbErrMsg") ?? throw new InvalidOperationException("tbErrMsg not found.");
        imgCompleted = this.FindControl<Image>("imgCompleted") ?? throw new InvalidOperationException("imgCompleted not found.");
        prbProgress = this.FindControl<ProgressBar>("prbProgress") ?? throw new InvalidOperationException("prbProgress not found.");
        LoadData();
    }

    public override void LoadData()
    {
        tbErrMsg.IsVisible = true;
        imgCompleted.IsVisible = true;
        // The message goes through StringUtil.SubString with a limit of 50 before it is displayed.
        tbErrMsg.Text = StringUtil.SubString(this._listItem.Message, 50);
        // Actions that match none of the branches still show the text and image, but keep their
        // earlier color and source.
        if (this._listItem.Action == TransferAction.Error)
        {
            tbErrMsg.Foreground = Brushes.Red;
            imgCompleted.Source = LoadBitmap("avares://SharedUI/Resources/transferlist/error.png");
        }
        else if (this._listItem.Action == TransferAction.Ignored ||
            this._listItem.Action == TransferAction.NotTransferred ||
            this._listItem.Action == TransferAction.Skip)
        {
            tbErrMsg.Foreground = Brushes.Black;
            imgCompleted.Source = LoadBitmap("avares://SharedUI/Resources/transferlist/alert.png");
        }
        else if (this._listItem.Action == TransferAction.Done ||
            this._listItem.Action == TransferAction.DoneTrash ||
            this._listItem.Action == TransferAction.Restored)
        {
            tbErrMsg.Foreground = Brushes.Black;
            // Only this branch changes the progress bar, setting its color to green.
            prbProgress.Foreground = Brushes.Green;
            imgCompleted.Source = LoadBitmap("avares://SharedUI/Resources/transferlist/finish.png");
        }
    }
    private Avalonia.Media.Imaging.Bitmap LoadBitmap(string uri)
    {
        using (var stream = Avalonia.Platform.AssetLoader.Open(new Uri(uri)))
        {
            // Decodes the asset scaled to a width of 20 pixels; the stream is disposed once
            // decoding returns.
            return Avalonia.Media.Imaging.Bitmap.DecodeToWidth(stream, 20);
        }
    }

    private void Grid_MouseLeftButtonDown(object sender, Avalonia.Input.PointerPressedEventArgs e)
    {
        // Does nothing when the static _mainW holds no window.
        if (MainWindow._mainW != null)
        {
            MainWindow._mainW.ShowTransferListCommand();
        }
    }
}
