/*
 * Shows a waiting window with a loading indicator, an optional cancel button and an optional
 * countdown. ShowWindow or ShowTopMostNoActivate make the indicator visible, and the cancel button
 * shows only if a cancellation source was given through TokenOfCancellation. When IsTimer is set
 * before ShowWindow, a one-second DispatcherTimer counts down and rewrites the tip text; at zero
 * it reports Cancle(false) and closes the window. A click on the cancel button cancels the source,
 * reports Cancle(true) and closes the window, after which HideWindow no longer calls Close.
 */
using System;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using TALRORO.Common.Util;
using TALRORO.DriveMapping.Code;
using System.Threading;

namespace TALRORO.DriveMapping.UserControls
{
    public partial class MaskingBox : Window
    {
        private Loading? _loading;
        private Button? _cancelButton;

        /// <summary>
        /// Must be set before ShowWindow; it decides whether the countdown runs and whether an
        /// owned window opens as a dialog.
        /// </summary>
        public bool IsTimer = false;
        /// <summary>
        /// Receives true when the user presses cancel and false when the countdown runs out.
        /// </summary>
        public Action<bool>? Cancle;
        /// <summary>
        /// Set once the cancel click has closed the window, so a later HideWindow skips Close.
        /// </summary>
        private bool bClosedByCancellationToken = false;
        private CancellationTokenSource? _tokenOfCancellation = null;

        /// <summary>
        /// Format string whose placeholder receives the remaining-time text.
        /// </summary>
        private string? message = ResManager.GetResString("WaitingAuthentication");

        /// <summary>
        /// Seconds left in the countdown; 300 gives five minutes.
        /// </summary>
        private int time = 300;

        DispatcherTimer timer = new();

        private string mMsg = "Loading...";

        public MaskingBox()
        {
            InitializeComponent();
            _loading = this.FindControl<Loading>("loading");
            _cancelButton = this.FindControl<Button>("Cancel");
            this._loading!.IsVisible = false;
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        public string Message
        {
            get
            {
                return mMsg;
            }
            set
            {
                mMsg = value;
                if (_loading != null)
                {
                    _loading.LoadingTipMessage = mMsg;
                }
            }
        }

        private void timer_Tick(object? sender, EventArgs e)
        {
            // At zero the close waits one second in the background, so the "0 s" text stays
            // visible before Cancle(false) and Close run in the completion callback. Because time
            // drops to -1 below, this branch runs only once.
            if (time == 0)
            {
                AsyncUI.AsyncRun(() =>
                {
                    Thread.Sleep(1000);
                    return true;
                }, (bool res) =>
                {
                    timer.Stop();
                    if (Cancle != null)
                    {
                        Cancle(false);
                    }

                    Close();
                });
            }
            // Negative values are skipped, so ticks that arrive during the one-second wait change
            // nothing.
            if (time >= 0)
            {
                if (time < 60)
                {
                    if (_loading != null)
                    {
                        _loading.LoadingTipMessage = string.Format(message!, time.ToString() + " s");
                    }
                }
                else
                {
                    timeLeft(time);
                }
                time--;
            }
        }

        private void timeLeft(int timeLeft)
        {
            // Example: 125 gives 2 minutes and 5 seconds, so "2 mins 5 s"; 60 gives "1 min" with
            // no seconds part.
            int mins = timeLeft / 60;
            int seconds = timeLeft % 60;
            string timeStr;
            if (mins > 1)
            {
                timeStr = mins.ToString() + " mins";
            }
            else
            {
                timeStr = mins.ToString() + " min";
            }
            if (seconds > 1)
            {
                timeStr += " " + seconds.ToString() + " s";
            }
            else if (seconds == 1)
            {
                timeStr += " " + seconds.ToString() + " s";
            }
            if (_loading != null)
            {
                _loading.LoadingTipMessage = string.Format(message!, timeStr);
            }
        }

        public void ShowWindow(Window? owner = null)
        {
            if (_loading != null)
            {
                this._loading.IsVisible = true;
            }
            ShowCancelButton();
            if (IsTimer)
            {
                timer.Interval = TimeSpan.FromSeconds(1);
                timer.Tick += new EventHandler(timer_Tick);
                timer.Start();
            }
            if (owner != null)
            {
                if (IsTimer)
                {
                    // With a countdown the window opens as a dialog on the owner.
                    ShowDialog(owner);
                }
                else
                {
                    // Without a countdown the window is owned only by a visible owner; otherwise
                    // it opens unowned.
                    if (owner.IsVisible)
                    {
                        Show(owner);
                    }
                    else
                    {
                        Show();
                    }
                }

            }
            else
            {
                Show();
            }
        }

        public void ShowTopMost()
        {
            this.Topmost = true;
            if (!IsVisible)
            {
                Show();
            }
            // The native handle lets Win32 calls force the window to the top and activate it;
            // without a handle, Avalonia's Activate is used instead.
            IntPtr windowHandle = this.TryGetPlatformHandle()?.Handle ?? IntPtr.Zero;
            if (windowHandle != IntPtr.Zero)
            {
                Win32APIUtil.SetWindowTopMostAndActive(windowHandle);
            }
            else
            {
                this.Activate();
            }
        }

        public void ShowTopMostNoActivate()
        {
            if (_loading != null)
            {
                this._loading.IsVisible = true;
            }
            ShowCancelButton();

            this.Topmost = true;
            // Set before Show so the window appears without taking focus.
            this.ShowActivated = false;
            if (!IsVisible)
            {
                Show();
            }
            IntPtr windowHandle = this.TryGetPlatformHandle()?.Handle ?? IntPtr.Zero;
            if (windowHandle != IntPtr.Zero)
            {
                Win32APIUtil.SetWindowTopMostNoActivate(windowHandle);
            }
        }

        public void HideWindow()
        {
            if (IsTimer)
            {
                timer.Stop();
            }
            if (!bClosedByCancellationToken)
            {
                if (_loading != null)
                {
                    this._loading.IsVisible = false;
                }
                this.Close();
            }
        }

        public CancellationTokenSource? TokenOfCancellation
        {
            set
            {
                _tokenOfCancellation = value;
                ShowCancelButton();
            }
        }

        private void ShowCancelButton()
        {
            if (_cancelButton != null)
            {
                // The button is visible only while a cancellation source is held.
                _cancelButton.IsVisible = _tokenOfCancellation != null;
            }
        }

        private void Button_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (_tokenOfCancellation != null)
            {
                _tokenOfCancellation.Cancel();
            }

            if (Cancle != null)
            {
                Cancle(true);
            }

            HideWindow();

            // Set after HideWindow so this click still closes the window; setting it first would
            // leave the window open.
            bClosedByCancellationToken = true;
        }
    }
}
