/*
 * Shows whether screen and audio recording, microphone and accessibility permissions are granted,
 * and lets the user open the matching system settings or ask for a reset. When the control loads,
 * it reads all three permissions through CheckPermission, draws them with ShowStatus, stores them
 * as a snapshot in the three now* fields and starts a one-second timer. Each tick reads them
 * again, redraws only the entries whose value differs from the snapshot, and updates the snapshot.
 * The refresh button redraws everything at once and resets the snapshot. The reset buttons do no
 * work here; they pass a code to the ShowResetPermissionInfo callback that the host assigns.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using TALRORO.Common.Share;
using System;
using System.Timers;
using BusinessLogic.Utils;
using Avalonia.Threading;
using Avalonia.Media;
using Avalonia.Controls.Primitives;
namespace SharedUI
{
    public partial class MacPermissionControl : UserControl
    {
        /// <summary>
        /// Last permission values drawn on screen; timer_Tick compares new readings against these
        /// so it only touches a text block when a value changes.
        /// </summary>
        private bool nowScreenPermission;
        private bool nowAccessibilityPermission;
        /// <summary>
        /// Raw microphone status from CheckMicPermission; only the value 3 is shown as granted.
        /// </summary>
        private int nowMicPermissionStatus;
        /// <summary>
        /// Assigned in Window_Loaded, so it is null until the control has loaded.
        /// </summary>
        public System.Timers.Timer timer;
        public MacPermissionControl()
        {
            InitializeComponent();
            this.Loaded += Window_Loaded;
        }
        /// <summary>
        /// System.Timers.Timer raises this on a thread-pool thread, so the permission checks run
        /// off the UI thread and every control change is marshalled with
        /// Dispatcher.UIThread.Invoke. Example: if the screen check returns true while
        /// nowScreenPermission is false, the field becomes true and only tbScreenStatus is redrawn
        /// green as Granted.
        /// </summary>
        private void timer_Tick(object sender, System.Timers.ElapsedEventArgs e)
        {
            bool isOpenScreen = CheckPermission.Instance.CheckScreenAndAudioPermission();
            int isOpenMicStatus = CheckPermission.Instance.CheckMicPermission();
            bool isOpenAccessibility = CheckPermission.Instance.CheckRemotePermission();

            if (nowScreenPermission != isOpenScreen)
            {
                // The field is set before the dispatch, so the lambda draws the new value.
                nowScreenPermission = isOpenScreen;
                Dispatcher.UIThread.Invoke(() =>
                {
                    this.tbScreenStatus.Text = nowScreenPermission ? "Granted" : "Not Granted";
                    this.tbScreenStatus.Foreground = nowScreenPermission ? new SolidColorBrush(Colors.Green) : new SolidColorBrush(Colors.Red);
                });
            }
            if (nowMicPermissionStatus != isOpenMicStatus)
            {
                nowMicPermissionStatus = isOpenMicStatus;
                Dispatcher.UIThread.Invoke(() =>
                {
                    this.tbMicStatus.Text = nowMicPermissionStatus == 3 ? "Granted" : "Not Granted";
                    this.tbMicStatus.Foreground = nowMicPermissionStatus == 3 ? new SolidColorBrush(Colors.Green) : new SolidColorBrush(Colors.Red);
                });
            }
            if (nowAccessibilityPermission != isOpenAccessibility)
            {
                nowAccessibilityPermission = isOpenAccessibility;
                Dispatcher.UIThread.Invoke(() =>
                {
                    this.tbAccessibilityStatus.Text = nowAccessibilityPermission ? "Granted" : "Not Granted";
                    this.tbAccessibilityStatus.Foreground = nowAccessibilityPermission ? new SolidColorBrush(Colors.Green) : new SolidColorBrush(Colors.Red);
                });
            }
        }

        /// <summary>
        /// Requires Window_Loaded to have run first, since that is where timer is assigned; calling
        /// this ends the polling.
        /// </summary>
        public void StopTimer()
        {
            timer.Stop();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            bool isOpenScreen = CheckPermission.Instance.CheckScreenAndAudioPermission();
            int isOpenMicStatus = CheckPermission.Instance.CheckMicPermission();
            bool isOpenAccessibility = CheckPermission.Instance.CheckRemotePermission();
            // Seeding the snapshot from the values just drawn means the first tick redraws nothing
            // unless a permission changed in between.
            ShowStatus(isOpenScreen, isOpenMicStatus, isOpenAccessibility);
            nowScreenPermission = isOpenScreen;
            nowMicPermissionStatus = isOpenMicStatus;
            nowAccessibilityPermission = isOpenAccessibility;
            // Interval in milliseconds: the permissions are polled once per second until
            // StopTimer.
            timer = new System.Timers.Timer(1000);
            timer.Elapsed += (timer_Tick);
            timer.Start();
        }
        //Open screensetting
        protected async void btnOpenScreenSetting_Click(object? sender, RoutedEventArgs re)
        {
            // While screen permission is not granted, IsFirstScreenPermission chooses between
            // OpenSystemScreenRecording and OpenScreenAndAudioSetting; once it is granted,
            // OpenScreenAndAudioSetting is used.
            if (!CheckPermission.Instance.CheckScreenAndAudioPermission())
            {
                if (AppDataPath.Instance.Conf.IsFirstScreenPermission)
                {
                    CheckPermission.Instance.OpenSystemScreenRecording();
                }
                else
                {
                    CheckPermission.Instance.OpenScreenAndAudioSetting();
                }
            }
            else
            {
                CheckPermission.Instance.OpenScreenAndAudioSetting();
            }
            // Reveals btScreenStatus after the settings were opened; btnRefresh_Click hides it
            // again.
            this.btScreenStatus.IsVisible = true;
        }

        //Open microphonesetting
        protected void btnOpenMicSetting_Click(object? sender, RoutedEventArgs re)
        {
            // A microphone status of 0 takes the OpenSystemMicSetting path; any other value,
            // including the granted value 3, goes through OpenMicSetting.
            if (CheckPermission.Instance.CheckMicPermission() == 0)
            {
                CheckPermission.Instance.OpenSystemMicSetting();
            }
            else
            {
                CheckPermission.Instance.OpenMicSetting();
            }
            this.btMicStatus.IsVisible = true;
        }

        //Open Accessibility
        protected async void btnOpenAccessibility_Click(object? sender, RoutedEventArgs re)
        {
            // Same choice as the screen button, keyed on IsFirstAccessibilityPermission, with
            // OpenRemoteSetting used once the permission is granted.
            if (!CheckPermission.Instance.CheckRemotePermission())
            {
                if (AppDataPath.Instance.Conf.IsFirstAccessibilityPermission)
                {
                    CheckPermission.Instance.OpenSystemAccessibility();
                }
                else
                {
                    CheckPermission.Instance.OpenRemoteSetting();
                }
            }
            else
            {
                CheckPermission.Instance.OpenRemoteSetting();
            }
            this.btAccessibilityStatus.IsVisible = true;
        }
        protected async void btnReset_Click(object? sender, RoutedEventArgs re)
        {
            // Code 0 is sent for the general reset; the buttons below send 1 for screen, 2 for
            // microphone and 3 for accessibility. With no callback assigned, the click does
            // nothing.
            if (ShowResetPermissionInfo != null)
            {
                ShowResetPermissionInfo(0);
            }
        }
        protected void btnRefresh_Click(object? sender, RoutedEventArgs re)
        {
            // Hides the three elements that the open-setting handlers revealed.
            this.btScreenStatus.IsVisible = false;
            this.btMicStatus.IsVisible = false;
            this.btAccessibilityStatus.IsVisible = false;
            var isOpenScreen = CheckPermission.Instance.CheckScreenAndAudioPermission();
            var isOpenMic = CheckPermission.Instance.CheckMicPermission();
            var isOpenAccessibility = CheckPermission.Instance.CheckRemotePermission();
            ShowStatus(isOpenScreen, isOpenMic, isOpenAccessibility);
            // Updating the snapshot keeps the next timer tick from redrawing the values just
            // shown.
            nowScreenPermission = isOpenScreen;
            nowMicPermissionStatus = isOpenMic;
            nowAccessibilityPermission = isOpenAccessibility;
        }
        /// <summary>
        /// Called on the UI thread from Loaded and refresh, and writes all three entries
        /// unconditionally, unlike timer_Tick, which writes only changed ones.
        /// </summary>
        public void ShowStatus(bool isOpenScreen, int isOpenMicStatus, bool isOpenAccessibility)
        {
            {

                this.tbScreenStatus.Text = isOpenScreen ? "Granted" : "Not Granted";
                this.tbScreenStatus.Foreground = isOpenScreen ? new SolidColorBrush(Colors.Green) : new SolidColorBrush(Colors.Red);
                this.tbMicStatus.Text = isOpenMicStatus == 3 ? "Granted" : "Not Granted";
                this.tbMicStatus.Foreground = isOpenMicStatus == 3 ? new SolidColorBrush(Colors.Green) : new SolidColorBrush(Colors.Red);
                this.tbAccessibilityStatus.Text = isOpenAccessibility ? "Granted" : "Not Granted";
                this.tbAccessibilityStatus.Foreground = isOpenAccessibility ? new SolidColorBrush(Colors.Green) : new SolidColorBrush(Colors.Red);
            }

        }
        protected void btnClose_Click(object? sender, RoutedEventArgs re)
        {

        }
        /// <summary>
        /// Set by the host; receives the reset codes 0 to 3 from the reset buttons.
        /// </summary>
        public Action<int> ShowResetPermissionInfo;
        protected void btnResetScreen_Click(object? sender, RoutedEventArgs re)
        {
            if (ShowResetPermissionInfo != null)
            {
                ShowResetPermissionInfo(1);
            }
        }
        protected void btnResetMicrophone_Click(object? sender, RoutedEventArgs re)
        {
            if (ShowResetPermissionInfo != null)
            {
                ShowResetPermissionInfo(2);
            }
        }
        protected void btnResetAccessibility_Click(object? sender, RoutedEventArgs re)
        {
            if (ShowResetPermissionInfo != null)
            {
                ShowResetPermissionInfo(3);
            }
        }
        public Action ShowMessage;
    }
}
