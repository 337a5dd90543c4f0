/*
 * Builds a notification balloon from a numeric status. The constructor first looks up its named
 * child controls. It then uses the status range to choose the icon and title, and it shows an
 * action button only when the status is 0 or 1. The main window and URL are kept in fields for the
 * click handlers. Clicking the body asks the main window to show the transfer list, the button
 * opens the URL through the shell, and the close image hides the balloon.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using TALRORO.Common.Util;
using TALRORO.DriveMapping.Code;
using System;

namespace TALRORO.DriveMapping.NotifyTrayIcon
{
    public partial class WelcomeBalloon : UserControl
    {
        /// <summary>
        /// This can be null, and then clicking the body does nothing.
        /// </summary>
        MainWindow _mainW;
        int _status;
        string _url;
        /// <summary>
        /// The url parameter is optional; when it is null or empty, clicking the action button does
        /// nothing.
        /// </summary>
        public WelcomeBalloon(int status, string title, string message, MainWindow mainWindow, string url = null)
        {  
            InitializeComponent();
            // Each lookup throws if the named element is missing from the markup, so a renamed
            // element fails here at construction.
            imgIcon = this.FindControl<Image>("imgIcon") ?? throw new InvalidOperationException("imgIcon not found.");
            tbTitle = this.FindControl<TextBlock>("tbTitle") ?? throw new InvalidOperationException("tbTitle not found.");
            tbText = this.FindControl<TextBlock>("tbText") ?? throw new InvalidOperationException("tbText not found.");
            btnAction = this.FindControl<Button>("btnAction") ?? throw new InvalidOperationException("btnAction not found.");
            _mainW = mainWindow;
            _status = status;
            _url = url;
            
            // Statuses 0 to 299 get the alert icon, statuses above 500 get the info icon, and
            // everything else gets the error icon. That includes negative values and 300 to 500;
            // for example, 404 gets the error icon with the warning title.
            if (status >= 0 && status < 300)
            {
                try
                {
                    imgIcon.Source = LoadBitmap("avares://SharedUI/Resources/transferlist/alert.png");
                    tbTitle.Text = ResManager.GetResString("MsgWarningTitle");
                    tbText.Text = message;
                }
                catch (Exception ex)
                {
                    // If the resource lookup throws, the message text is never assigned, because
                    // the remaining steps of the branch are skipped.
                    LogUtil.LogError(ex.Message + "---" + ex.StackTrace);
                }
            }
            else if (status > 500)
            { // Normal notification
                try
                {
                    imgIcon.Source = LoadBitmap("avares://SharedUI/Resources/transferlist/info.png");
                    tbTitle.Text = ResManager.GetResString("MsgInfoTitle");
                    tbText.Text = message;
                }
                catch (Exception ex)
                {
                    LogUtil.LogError(ex.Message + "---" + ex.StackTrace);
                }
            }
            else 
            {
                try
                {
                    imgIcon.Source = LoadBitmap("avares://SharedUI/Resources/transferlist/error.png");
                    tbTitle.Text = ResManager.GetResString("MsgWarningTitle");
                    tbText.Text = message;
                }
                catch (Exception ex)
                {
                    LogUtil.LogError(ex.Message + "---" + ex.StackTrace);
                }
            }

            // Only statuses 0 and 1 show a labelled button; for example, status 2 hides it.
            if (status == 0)
            {
                btnAction.Content = "Deposit";
                btnAction.IsVisible= true;
            }
            else if (status == 1)
            {
                btnAction.Content = "Upgrade";
                btnAction.IsVisible = true;
            }
            else
            {
                btnAction.IsVisible = false;
                if (tbText != null)
                {
                    // When the button is hidden, the text gets a fixed width of 295.
                    tbText.Width = 295; 
                }
            }
        }

        private void grid_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            _mainW?.ShowTransferListCommand();
        }

        private void btnAction_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(_url))
            {
                try
                {
                    // UseShellExecute lets the operating system open the URL with its default
                    // handler, and a launch failure is only logged.
                    var psi = new System.Diagnostics.ProcessStartInfo(_url) { UseShellExecute = true };
                    System.Diagnostics.Process.Start(psi);
                }
                catch (Exception ex)
                {
                    LogUtil.LogError(ex.Message + "---" + ex.StackTrace);
                }
            }
        }

        private void imgClose_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            // The balloon is only hidden; it stays in the visual tree.
            this.IsVisible = false;
        }

        private static Avalonia.Media.Imaging.Bitmap? LoadBitmap(string uri)
        {
            // Returns null for a non-absolute URI, a missing asset or an undecodable image, so the
            // icon stays blank instead of the call throwing. The stream is disposed once the
            // Bitmap constructor returns.
            try { if (!System.Uri.TryCreate(uri, System.UriKind.Absolute, out var parsed)) return null; using var stream = Avalonia.Platform.AssetLoader.Open(parsed); return new Avalonia.Media.Imaging.Bitmap(stream); } catch { return null; }
        }
    }
}
