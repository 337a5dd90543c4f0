/*
 * Shows one file-transfer notification in a tray balloon and closes it on its own through a
 * fade-out. AddBalloonTransferItem sets the title from the item's action and either starts the
 * fade (transfer at 100%) or keeps the balloon fully visible. The fade and the 10-second idle
 * timer share state: starting a fade stops the timer, and breaking a fade cancels it and restarts
 * the timer, so an untouched balloon still fades later. An options panel lets the user hide
 * balloons, and the result is written to the shared settings view model and the main window.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Media.Transformation;
using System;
using Avalonia.Layout;
using System.Collections.Generic;
using TALRORO.DriveMapping.Control;
using DataContract.Command;
using TALRORO.DriveMapping.ViewModel;
using TALRORO.DriveMapping.Code;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Controls.ApplicationLifetimes;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;


namespace TALRORO.DriveMapping.NotifyTrayIcon
{
    public partial class EditedTransferBalloon : UserControl
    {
        MainWindow _mainW;
        TransferItem _item;
        BalloonListItem _ltdv;
        /// <summary>
        /// Token source of the fade that is running; each new fade cancels the previous one, so
        /// only one loop changes the opacity at a time.
        /// </summary>
        private CancellationTokenSource? _fadeAnimationCts;
        private DispatcherTimer? _idleCloseTimer;
        /// <summary>
        /// Set to true only by SendCloseNotify, and reported by IsAllowToCloseWindow.
        /// </summary>
        protected bool _closeWindow = false;

        public EditedTransferBalloon(MainWindow window)
        {
            InitializeComponent();
            _closeWindow = false;
            _mainW = window;
            _ltdv = ltdv;
            if (cbIsHideBalloon != null && StaticView.vmSettings != null)
            {
                // Gives the hide checkbox the shared settings object as its binding source, but
                // only when both it and the control exist.
                cbIsHideBalloon.DataContext = StaticView.vmSettings;
            }

            // If no new item or break arrives for 10 seconds, the balloon starts its fade, so it
            // closes about 5 seconds later plus the fade time.
            _idleCloseTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(10) };
            _idleCloseTimer.Tick += (sender, e) =>
            {
                // Stopped first so the tick fires once. Animation_Click also stops the timer, and
                // a later break starts it again.
                _idleCloseTimer.Stop();
                if (grid != null && grid.IsVisible)
                {
                    Animation_Click();
                }
            };
        }

        public void AddBalloonTransferItem(TransferItem item)
        {
            _item = item;
            // Stop then Start restarts the full 10-second countdown for each new item.
            _idleCloseTimer?.Stop();
            _idleCloseTimer?.Start();
            // Default title for actions not matched below, such as "Files " followed by the enum
            // name.
            tbTitle.Text = "Files " + item.Action.ToString();
            if (item.Action == TransferAction.INFO_SERVICE_LOCKING_NOT_COMPLETE)
            {
                tbTitle.Text = ResManager.GetResString("LockNotifyDlgTitle");
            }
            else if (item.Action == TransferAction.INFO_SERVICE_UNLOCKING_NOT_COMPLETE)
            {
                tbTitle.Text = ResManager.GetResString("UnlockNotifyDlgTitle");
            }
            else if (item.Action == TransferAction.INFO_SERVICE_NEED_TO_REOPEN_FILE)
            {
                tbTitle.Text = ResManager.GetResString("NeedToReopenFileTitle");
            }
            else if (item.Action == TransferAction.INFO_MANUAL_LOCKING_NOT_COMPLETE)
            {
                tbTitle.Text = ResManager.GetResString("LockNotifyDlgTitle");
            }
            else if (item.Action == TransferAction.INFO_MANUAL_UNLOCKING_NOT_COMPLETE)
            {
                tbTitle.Text = ResManager.GetResString("UnlockNotifyDlgTitle");
            }
            else if (item.Action == TransferAction.UPLOAD)
            {
                tbTitle.Text = ResManager.GetResString("UploadNotifyDlgTitle");
            }

            // A fade in progress is cancelled at once so the new item shows at full opacity.
            if (grid != null && grid.Opacity < 1)
            {
                AnimationBreak_Click();
            }
            _ltdv?.CountAdd(item);
            // A finished transfer (100 or above) starts the fade. A transfer still running cancels
            // any fade and stays visible until the idle timer fires.
            if (item.Precentage >= 100)
            {
                Animation_Click();
            }
            else
            {
                AnimationBreak_Click();
            }
        }
        private async void Animation_Click()
        {
            _idleCloseTimer?.Stop();
            _fadeAnimationCts?.Cancel();
            _fadeAnimationCts = new CancellationTokenSource();
            var token = _fadeAnimationCts.Token;

            if (grid == null) return;
            // Opacity is reset to 1 here, before the wait, so a fade that was cut off does not
            // leave the grid half transparent.
            grid.Opacity = 1;

            try
            {
                // Fully visible for 5 seconds. Mouse-enter only breaks the fade once opacity has
                // dropped below 1, so hovering during this wait does not stop it.
                await Task.Delay(5000, token);

                double d = 1;
                // Steps 1.0 down by 0.01 every 10 ms, about 100 steps. A cancel during a delay
                // throws and is caught below.
                while (d >= 0)
                {
                    if (token.IsCancellationRequested) break;
                    grid.Opacity = d;
                    await Task.Delay(10, token);
                    d -= 0.01;
                }

                if (!token.IsCancellationRequested)
                {
                    // Sets exactly 0 wherever the stepped value ended, then asks the main window
                    // to close the balloon. This is skipped if the fade was cancelled.
                    grid.Opacity = 0;
                    _mainW?.CloseBalloon_Click();
                }
            }
            catch (OperationCanceledException)
            {
            }
        }


        private void AnimationBreak_Click()
        {
            // Cancelling makes the pending delay in Animation_Click throw, which ends that fade
            // without closing the balloon.
            _fadeAnimationCts?.Cancel();
            _idleCloseTimer?.Stop();
            _idleCloseTimer?.Start();
            if (grid != null) grid.Opacity = 1;
        }

        private void grid_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            _mainW?.ShowTransferListCommand();
        }

        private void imgClose_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            _mainW?.CloseBalloon_Click();
        }
        private void imgShowOption_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            // Opening the options panel disables the main content and greys the border until Yes
            // or No restores them.
            if (grid_Main != null) grid_Main.IsEnabled = false;
            if (grid_Option != null) grid_Option.IsVisible = true;
            if (border != null) border.Background = new SolidColorBrush(Colors.Gray);
        }


        private void cbIsHideBalloon_Checked(object? sender, RoutedEventArgs e)
        {
            if (StaticView.vmSettings != null && cbIsHideBalloon != null)
            {
                // Saves the checkbox state either way, and closes the balloon only when it became
                // checked.
                StaticView.vmSettings.SaveDataBalloon(cbIsHideBalloon.IsChecked.GetValueOrDefault());
                if (cbIsHideBalloon.IsChecked.GetValueOrDefault())
                {
                    _mainW?.CloseBalloon_Click();
                }
            }
        }

        private void rdbNeverShowBalloon_Checked(object? sender, RoutedEventArgs e)
        {
            if (rdbNeverShowBalloon?.IsChecked != true)
            {
                return;
            }

            // The two radio buttons are kept exclusive by hand: checking one clears the other.
            if (rdbHideBalloon != null) rdbHideBalloon.IsChecked = false;
        }

        private void rdbHideBalloon_Checked(object? sender, RoutedEventArgs e)
        {
            if (rdbHideBalloon?.IsChecked != true)
            {
                return;
            }

            if (rdbNeverShowBalloon != null) rdbNeverShowBalloon.IsChecked = false;
        }

        private void grid_MouseEnter(object? sender, PointerEventArgs e)
        {
            if (grid != null)
            {
                // Only a fade already under way is broken. A fully visible balloon is left as it
                // is.
                if (grid.Opacity < 1)
                {
                    AnimationBreak_Click();
                }
            }
        }
        private void grid_MouseLeave(object? sender, PointerEventArgs e)
        {
            if (_item != null)
            {
                // Leaving the balloon restarts the fade only for a finished transfer. Unfinished
                // ones wait for the idle timer.
                if (_item.Precentage >= 100)
                {
                    Animation_Click();
                }
            }
        }

        private void btnYes_Click(object? sender, RoutedEventArgs e)
        {
            if (grid_Main != null) grid_Main.IsEnabled = true;
            if (grid_Option != null) grid_Option.IsVisible = false;
            if (border != null) border.Background = new SolidColorBrush(Colors.White);
            _mainW?.CloseBalloon_Click();
            // Balloon hiding is saved only when one option was picked. The hide option also
            // records the flag and the current time in evtCenter before the main window syncs.
            if (rdbNeverShowBalloon?.IsChecked == true || rdbHideBalloon?.IsChecked == true)
            {
                StaticView.vmSettings?.SaveDataBalloon(true);
                if (rdbHideBalloon?.IsChecked == true)
                {
                    if (_mainW != null)
                    {
                        _mainW.evtCenter.isHideBalloon5mins = true;
                        _mainW.evtCenter.now = System.DateTime.Now;
                    }
                }
                _mainW?.SyncData();
            }

            _mainW?.CloseBalloon_Click();
        }

        private void btnNo_Click(object? sender, RoutedEventArgs e)
        {
            if (grid_Main != null) grid_Main.IsEnabled = true;
            if (grid_Option != null) grid_Option.IsVisible = false;
            if (border != null) border.Background = new SolidColorBrush(Colors.White);
        }
        public void SendCloseNotify()
        {
            _closeWindow = true;
            // The timer is stopped so an idle tick cannot start a fade or a close after closing
            // has been signalled.
            _idleCloseTimer?.Stop();
        }
        public bool IsAllowToCloseWindow()
        {
            return _closeWindow;
        }
        
    }
}
