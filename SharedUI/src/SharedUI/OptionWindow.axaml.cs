/*
 * Options dialog that shows one settings page at a time. Clicking a side tab picks the page.
 * SwitchTab puts the page control in Container and its matching button bar in btmButtons, wires
 * their events back to the handlers here, and retitles the window. Those handlers find the current
 * page by casting Container.Child, so each one acts only while its page is showing. A single
 * progressWindow field is shared by the loading, email and message paths, and each path closes the
 * previous dialog first. Regist must run before the window loads for it to center over the main
 * window and follow that window's activation; OnClose detaches it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using System;
using SharedUI.Resource;
using OBTARIO.SharedUI.MainUI;
using BusinessLogic;
using Avalonia.Threading;
using TALRORO.Common;
using TALRORO.Common.Share;
using PlatformAbstraction;
using System.Runtime.InteropServices;
using BusinessLogic.Utils;
using TALRORO.APILibrary;
using TALRORO.Common.Util;

namespace SharedUI
{
    public partial class OptionWindow : CustomizeWindowBase
    {
        /// <summary>
        /// Set only by Regist. While it is null, Window_Loaded leaves the position alone and
        /// Unregist does nothing.
        /// </summary>
        private MainWindow _mainWindow;
        /// <summary>
        /// Background of a tab's inner border, captured the first time a tab is drawn as selected
        /// and put back on every later selection.
        /// </summary>
        private IBrush savedBackground;
        /// <summary>
        /// Serves as a one-shot flag. While it is still red, the next selected tab has its
        /// background saved. UpdateTextBlockStatus then swaps it to blue, so every later selection
        /// restores instead. The brush is not painted onto any control here.
        /// </summary>
        private SolidColorBrush backgroundColor = new SolidColorBrush(Colors.Red);
        /// <summary>
        /// The progress dialog most recently opened, if any. Each show path closes it before
        /// opening a new one, and ShowMessageBox and AddToDeviceList also close it.
        /// </summary>
        private ProgressWindow progressWindow;
        /// <summary>
        /// index uses SwitchTab's numbering: 0 account, 1 general, 2 security, 3 permission, 4
        /// video/audio, 5 event log, 6 about. Any other value shows no page.
        /// </summary>
        public OptionWindow(int index)
        {
            InitializeComponent();
            _bEnableMinimize = false;
            Border border = this.CreateTitle(false, "");
            // The title bar is attached only when the XAML root is a Border wrapping a Grid;
            // otherwise no custom title is added.
            if (Content is Border windowBorder && windowBorder.Child is Grid rootGrid)
            {
                rootGrid.Children.Add(border);
            }

            // On macOS a sandboxed build hides the audio tab.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                //check is sandbox apps from apple store
                if (XPCBridge.GetInstance().IsAppSandbox())
                {
                    AudioOption.IsVisible = false;
                }
            }

            // Runs before Closed and Loaded are hooked; SwitchTab only builds controls and sets
            // the title.
            SwitchTab(index);
            this.Closed += OnClose;
            // With no Customer the account tab is hidden, though an index of 0 passed to the
            // constructor still opens the account page.
            if (WellaNoSystem.Instance.Customer == null)
            {
                BdAccount.IsVisible = false;
            }

            // The permission tab is visible only on macOS, which matches the platform check
            // SwitchTab makes before stopping permission timers.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                BdPermission.IsVisible = false;
            }
            this.Loaded += Window_Loaded;
        }

        /// <summary>
        /// Gives keyboard focus to the pressed element, taking it away from whichever control held
        /// it.
        /// </summary>
        private void OnBackgroundClicked(object? sender, Avalonia.Input.PointerPressedEventArgs e)
        {
            (sender as Avalonia.Input.IInputElement)?.Focus(Avalonia.Input.NavigationMethod.Unspecified);
        }

        /// <summary>
        /// Centers this window over the main window's client area, using this window's set Width
        /// and Height.
        /// </summary>
        private void Window_Loaded(object? sender, RoutedEventArgs e)
        {
            if (this._mainWindow != null)
            {
                var pos = this._mainWindow.Position;
                var parentSize = this._mainWindow.ClientSize;

                double optionWidth = this.Width;
                double optionHeight = this.Height;

                // Example: main window at (100, 50) with a 1200x800 client area, and this window
                // 600x400, gives (100 + 300, 50 + 200) = (400, 250).
                int x = pos.X + (int)((parentSize.Width - optionWidth) / 2);
                int y = pos.Y + (int)((parentSize.Height - optionHeight) / 2);

                this.Position = new PixelPoint(x, y);
            }
        }

        /// <summary>
        /// The clicked tab's Grid.Row is used as the page index, so tab rows must follow
        /// SwitchTab's numbering. A sender that is not a Border is ignored, and any exception is
        /// only written to the console.
        /// </summary>
        private void TapClickEvent(object sender, RoutedEventArgs e)
        {
            try
            {
                Border myBorder = sender as Border;
                if (myBorder != null)
                {
                    if (myBorder != null)
                    {
                        // Get the Grid.Row value of the Border
                        int gridRow = Grid.GetRow(myBorder);
                        SwitchTab(gridRow);
                    }
                }
            }
            catch (Exception err)
            {

                Console.WriteLine("Grid.Row of myBorder: " + err.Message);
            }
        }

        /// <summary>
        /// Replaces the page and button bar for index. The tab highlight is updated first, even for
        /// an index that has no page. On macOS the timer of an outgoing permission page is stopped
        /// before that page is replaced.
        /// </summary>
        private void SwitchTab(int index)
        {
            UpdateTabStatus(index);
            // The sandbox flag decides which permission control type can be present; case 3 makes
            // the same choice when creating it.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                if (XPCBridge.GetInstance().IsAppSandbox())//appstore version
                {
                    StorePermissionControl storePermissionControl = Container.Child as StorePermissionControl;
                    if (storePermissionControl != null)
                    {
                        storePermissionControl.StopTimer();
                    }
                }
                else
                {
                    MacPermissionControl macPermissionControl = Container.Child as MacPermissionControl;
                    if (macPermissionControl != null)
                    {
                        macPermissionControl.StopTimer();
                    }
                }
            }
            switch (index)
            {
                case 0:
                    // The button bar receives the new page so its own actions can reach it. Its
                    // Refresh, Deposit, Delete and Close events come back to the handlers below.
                    Container.Child = new AccountUserControl();
                    AccountButtonsControl accountButtonsControl = new AccountButtonsControl((AccountUserControl)Container.Child);
                    accountButtonsControl.OnRefresh += OnRefresh;
                    accountButtonsControl.OnDeposit += OnDeposit;
                    accountButtonsControl.OnDelete += OnDelete;
                    accountButtonsControl.OnClose += OnClose;
                    btmButtons.Child = accountButtonsControl;
                    SetWindowTitle(AppResource.AppName + " - " + AppResource.AccountMenu);
                    break;
                case 3:
                    // Sandboxed builds get the store permission page and other builds the full
                    // one. Both report reset requests through ShowResetPermissionInfo.
                    if (XPCBridge.GetInstance().IsAppSandbox())//appstore version
                    {
                        StorePermissionControl storePermissionControl = new StorePermissionControl();
                        storePermissionControl.ShowResetPermissionInfo += ShowResetPermissionInfo;
                        Container.Child = storePermissionControl;
                    }
                    else
                    {
                        MacPermissionControl macPermissionControl = new MacPermissionControl();
                        macPermissionControl.ShowResetPermissionInfo += ShowResetPermissionInfo;
                        Container.Child = macPermissionControl;
                    }
                    GeneralButtonsControl generalButtonsControl3 = new GeneralButtonsControl();
                    generalButtonsControl3.OnClose += OnClose;
                    btmButtons.Child = generalButtonsControl3;
                    SetWindowTitle(AppResource.AppName + " - Permission");
                    break;
                case 1:
                    GeneralUserControl generalUserControl = new GeneralUserControl();
                    // Turning on service mode in the general page leads to the confirmation in
                    // OnServiceMode.
                    generalUserControl.OnEnableService += OnServiceMode;
                    Container.Child = generalUserControl;
                    GeneralButtonsControl generalButtonsControl = new GeneralButtonsControl();
                    generalButtonsControl.OnClose += OnClose;
                    btmButtons.Child = generalButtonsControl;
                    SetWindowTitle(AppResource.AppName + " - " + AppResource.SettingsMenu);
                    break;
                case 2:
                    SecurityUserControl securityUserControl = new SecurityUserControl();
                    // The security page reports messages and loading state through this window, so
                    // they appear as dialogs owned by it.
                    securityUserControl.showMessageBox += ShowMessageBox;
                    securityUserControl.showLoading += ShowLoading;
                    Container.Child = securityUserControl;
                    SecurityButtonsControl securityButtonsControl = new SecurityButtonsControl(securityUserControl);
                    securityButtonsControl.OnClose += OnClose;
                    btmButtons.Child = securityButtonsControl;
                    SetWindowTitle($"{AppResource.AppName} - {AppResource.SecurityMenu} {AppResource.SettingsMenu}");
                    break;
                case 4:
                    VideoAudioUserControl videoAudioUserControl = new VideoAudioUserControl();
                    // The video/audio page can jump directly to the permission page through
                    // OpenPermission.
                    videoAudioUserControl.OpenPermission += OpenPermission;
                    Container.Child = videoAudioUserControl;
                    VideoAudioButtonsControl videoAudioButtonsControl = new VideoAudioButtonsControl(videoAudioUserControl);
                    videoAudioButtonsControl.OnClose += OnClose;
                    btmButtons.Child = videoAudioButtonsControl;
                    SetWindowTitle($"{AppResource.AppName} - {AppResource.AudioMenu} {AppResource.SettingsMenu}");
                    break;
                case 5:
                    EventLogUserControl eventLogUserControl = new EventLogUserControl();
                    // Email progress and results come back here. Both handlers marshal onto the UI
                    // thread, so they can be raised from another thread.
                    eventLogUserControl.ShowProgress += showProgress;
                    eventLogUserControl.SendEmailResult += sendEmailResult;
                    Container.Child = eventLogUserControl;
                    EventLogButtonsControl eventLogButtonsControl = new EventLogButtonsControl(eventLogUserControl);
                    eventLogButtonsControl.OnClose += OnClose;
                    // Delete is shared with the account page; OnDelete tells the two apart by the
                    // type of the current page.
                    eventLogButtonsControl.OnSend += OnSend;
                    eventLogButtonsControl.OnReload += OnReload;
                    eventLogButtonsControl.OnDelete += OnDelete;
                    btmButtons.Child = eventLogButtonsControl;
                    SetWindowTitle(AppResource.AppName + " - " + AppResource.EventLogMenu);
                    break;
                case 6:
                    AboutUserControl aboutUserControl = new AboutUserControl();
                    // Version check results come back through CheckVersionBack, which offers the
                    // link only for a yes/no prompt.
                    aboutUserControl.CheckVersionBack += CheckVersionBack;
                    Container.Child = aboutUserControl;
                    AboutButtonsControl aboutButtonsControl = new AboutButtonsControl(aboutUserControl);
                    aboutButtonsControl.OnClose += OnClose;
                    btmButtons.Child = aboutButtonsControl;
                    SetWindowTitle($"{AppResource.AppName} - {AppResource.About} {AppResource.ProductName}");
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Index 3 is the permission page.
        /// </summary>
        private void OpenPermission()
        {
            SwitchTab(3);
        }

        /// <summary>
        /// type selects the prompt: 0 all, 1 screen, 2 microphone, 3 accessibility. Any other value
        /// leaves the message empty. The same type is passed to the reset only after the user
        /// answers yes.
        /// </summary>
        private async void ShowResetPermissionInfo(int type)
        {
            string msg = "";
            switch (type)
            {
                case 0:
                    msg = AppResource.ResetAllPermission;
                    break;
                case 1:
                    msg = AppResource.ResetScreenPermission;
                    break;
                case 2:
                    msg = AppResource.ResetMicPermission;
                    break;
                case 3:
                    msg = AppResource.ResetAccessibilityPermission;
                    break;
            }
            MessageBox msgBox = new MessageBox(msg, MessageBoxButtonType.enum_YESNO)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
            };
            // Awaited so that ReturnType holds the user's answer before it is read.
            await msgBox.ShowDialog(this);
            if (msgBox.ReturnType == MessageBoxRetunType.enum_RETURN_YES)
            {
                ResetAllPermission.ResetPermissionOption(type);
            }
        }

        /// <summary>
        /// Confirms service mode. On yes it saves RunAsService on, per-connection authentication
        /// off and password refresh off, then sets the run-at-load value of two launch agent plists
        /// to 1. Any other answer asks the general page to restore its service setting, so the page
        /// again shows the saved state.
        /// </summary>
        public async void OnServiceMode(object? sender, EventArgs e)
        {
            MessageBox msgBox = new MessageBox(AppResource.EnableServiceMode, MessageBoxButtonType.enum_EnableSerice)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
            };
            msgBox.ResetMessageBox();
            await msgBox.ShowDialog(this);
            if (msgBox.ReturnType == MessageBoxRetunType.enum_RETURN_YES)
            {
                AppDataPath.Instance.Setting.RunAsService = true;
                AppDataPath.Instance.Setting.EachConnectAuthentication = false;
                AppDataPath.Instance.Setting.RefreshType = TALRORO.Common.Share.Setting.RefreshPassword.NoRefresh;
                // The settings are written to storage before the plists are changed.
                AppDataPath.Instance.SaveSetting();
                XPCBridge.GetInstance().SetRunAtLoadOfPlist("/Library/LaunchAgents/com.WellaNo.TeamAnywhereService.agent.plist", 1);
                XPCBridge.GetInstance().SetRunAtLoadOfPlist("/Library/LaunchAgents/com.WellaNo.TeamAnywhere.agent.plist", 1);
            }
            else
            {
                GeneralUserControl? generalUserControl = Container.Child as GeneralUserControl;
                if (generalUserControl != null)
                {
                    generalUserControl.RestoreSeviceSetting();
                }
            }
        }

        /// <summary>
        /// A yes/no result is treated as an offer whose yes opens url in the browser. Any other
        /// button type is only shown.
        /// </summary>
        private async void CheckVersionBack(string msg, string url, MessageBoxButtonType type)
        {
            if (type == MessageBoxButtonType.enum_YESNO)
            {
                MessageBox msgBox = new MessageBox(msg, type)
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                };
                await msgBox.ShowDialog(this);
                if (msgBox.ReturnType == MessageBoxRetunType.enum_RETURN_YES)
                {
                    BrowserUtil.EVROVIAOpenUrl(url);
                }
            }
            else
            {
                var msgBox = new MessageBox(msg, type)
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                };
                await msgBox.ShowDialog(this);
            }
        }

        /// <summary>
        /// Handles both the Close buttons and the window's Closed event. It detaches from the main
        /// window and stops a permission page's timer before closing.
        /// </summary>
        private void OnClose(object? sender, EventArgs e)
        {
            this.Unregist();
            MacPermissionControl? macPermissionControl = Container.Child as MacPermissionControl;
            if (macPermissionControl != null)
            {
                macPermissionControl.StopTimer();
            }
            StorePermissionControl? storePermissionControl = Container.Child as StorePermissionControl;
            if (storePermissionControl != null)
            {
                storePermissionControl.StopTimer();
            }
            this.Close();
        }

        /// <summary>
        /// This handler and those after it act only when the matching page is currently in
        /// Container.
        /// </summary>
        private void OnRefresh(object? sender, EventArgs e)
        {
            AccountUserControl? accountUserControl = Container.Child as AccountUserControl;
            if (accountUserControl != null)
            {
                accountUserControl.RefreshAccount();
            }
        }

        private void OnDeposit(object? sender, EventArgs e)
        {
            AccountUserControl? accountUserControl = Container.Child as AccountUserControl;
            if (accountUserControl != null)
            {
                accountUserControl.Deposit();
            }
        }

        private void OnSend(object? sender, EventArgs e)
        {
            Control control = Container.Child;
            EventLogUserControl? eventLogUserControl = control as EventLogUserControl;
            if (eventLogUserControl != null)
            {
                // The email window is created fresh for each send request.
                EmailMessageWindow emailMessageWindow = new EmailMessageWindow()
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                };
                // The email window hands its text back through this callback, which starts sending
                // on the event log page captured here.
                emailMessageWindow.OnSetEmailInfo += (msg) =>
                {
                    eventLogUserControl.StartSendEmail(msg);
                };
                // Not awaited; sending starts from the callback rather than after the dialog
                // closes.
                emailMessageWindow.ShowDialog(this);
            }
        }

        private void OnReload(object? sender, EventArgs e)
        {
            EventLogUserControl? eventLogUserControl = Container.Child as EventLogUserControl;
            if (eventLogUserControl != null)
            {
                eventLogUserControl.Reload();
            }
        }

        /// <summary>
        /// On the event log page, Delete removes the local log files. On the account page it opens
        /// the account deletion address in the browser.
        /// </summary>
        private void OnDelete(object? sender, EventArgs e)
        {
            EventLogUserControl? eventLogUserControl = Container.Child as EventLogUserControl;
            if (eventLogUserControl != null)
            {
                eventLogUserControl.DeleteLocalLogFiles();
            }
            AccountUserControl? accountUserControl = Container.Child as AccountUserControl;
            if (accountUserControl != null)
            {
                BrowserUtil.EVROVIAOpenUrl(WellaNoSystem.Instance.GetDeleteAccount());
            }
        }

        /// <summary>
        /// Shows or hides the email progress dialog on the UI thread. Showing replaces any earlier
        /// dialog, and the dialog's stop action cancels sending on the event log page.
        /// </summary>
        private void showProgress(bool isShow)
        {
            Dispatcher.UIThread.Invoke(() =>
            {
                if (isShow)
                {
                    if (progressWindow != null)
                    {
                        progressWindow.Close();
                    }
                    progressWindow = new ProgressWindow(AppResource.SendingEmail, 0)
                    {
                        WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    };
                    progressWindow.StopWaiting += (sender, e) =>
                    {
                        stopSendEmail();
                    };
                    // ShowDialog is not awaited, so Invoke returns while the dialog is still open.
                    progressWindow.ShowDialog(this);
                }
                else
                {
                    if (progressWindow != null)
                    {
                        progressWindow.Close();
                    }
                }
            });
        }
        /// <summary>
        /// Does nothing if the event log page has already been replaced.
        /// </summary>
        private void stopSendEmail()
        {
            EventLogUserControl? eventLogUserControl = Container.Child as EventLogUserControl;
            if (eventLogUserControl != null)
            {
                eventLogUserControl.StopSendEmail();
            }
        }

        /// <summary>
        /// On success, msg is replaced by the standard success text. On failure, the caller's msg
        /// is shown unchanged.
        /// </summary>
        private void sendEmailResult(bool result, string msg)
        {
            Dispatcher.UIThread.Invoke(() =>
            {
                if (result)
                {
                    //show result message box
                    msg = AppResource.SuccessSendLog;
                }

                var msgBox = new MessageBox(msg, MessageBoxButtonType.enum_OK)
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                };
                msgBox.ShowDialog(this);
            });
        }

        /// <summary>
        /// Highlights the tab whose Tag parses to index and clears the rest. Borders without a
        /// string Tag are skipped, and a Tag that is not a number makes int.Parse throw.
        /// </summary>
        private void UpdateTabStatus(int index)
        {
            foreach (Control control in ButtonContainer.Children)
            {
                if (control is Border myBorder)
                {
                    string? value = myBorder.Tag as string;
                    if (value != null)
                    {
                        if (int.Parse(value) == index)
                        {
                            UpdateTextBlockStatus(myBorder, true);
                        }
                        else
                        {
                            UpdateTextBlockStatus(myBorder);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the tab's inner Border is painted, and unselected tabs become transparent. For a
        /// selected tab, the first call finds backgroundColor still red, swaps it to blue and saves
        /// the tab's current background. Every later selected call puts that saved brush back.
        /// Example: opening on tab 1 saves tab 1's XAML background; clicking tab 2 then clears tab
        /// 1 and gives tab 2 the saved brush.
        /// </summary>
        private void UpdateTextBlockStatus(Border border, bool bSelected = false)
        {
            if (border.Child is Border childBorder)
            {
                if (bSelected)
                {
                    if (backgroundColor.Color == Colors.Red)
                    {
                        backgroundColor = new SolidColorBrush(Colors.Blue);
                        savedBackground = childBorder.Background;
                    }
                    else
                    {
                        childBorder.Background = savedBackground;
                    }
                }
                else
                {
                    childBorder.Background = new SolidColorBrush(Colors.Transparent);
                }
            }
        }

        /// <summary>
        /// Links this window to mainWindow for centering on load and for re-activation whenever the
        /// main window is activated. A null argument is ignored.
        /// </summary>
        public void Regist(MainWindow mainWindow)
        {
            if (mainWindow != null)
            {
                this._mainWindow = mainWindow;
                mainWindow.MainWindowActivatedEvent += OnWindowActivated;
            }
        }

        /// <summary>Keeps this window above the main window when that one is activated.</summary>
        private void OnWindowActivated(object? sender, EventArgs e)
        {
            Activate();
        }

        /// <summary>
        /// Removes the activation handler but keeps the _mainWindow reference.
        /// </summary>
        public void Unregist()
        {
            if (_mainWindow != null && _mainWindow.MainWindowActivatedEvent != null)
            {
                _mainWindow.MainWindowActivatedEvent -= OnWindowActivated;
            }
        }
        /// <summary>
        /// Runs through Dispatcher.UIThread.Invoke, so it can be called from any thread. It closes
        /// any progress dialog first, then shows the message without waiting for it to close.
        /// </summary>
        public void ShowMessageBox(string message, MessageBoxButtonType messageBoxButtonType = MessageBoxButtonType.enum_OK)
        {
            Dispatcher.UIThread.Invoke(() =>
            {
                if (progressWindow != null)
                {
                    progressWindow.Close();
                }
                var msgBox = new MessageBox(message, messageBoxButtonType)
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                };
                msgBox.ShowDialog(this);
            });
        }

        /// <summary>
        /// Replaces any progress dialog with one showing msg. It stays open until another show,
        /// ShowMessageBox or AddToDeviceList closes it.
        /// </summary>
        public void ShowLoading(string msg)
        {
            Dispatcher.UIThread.Invoke(() =>
            {
                if (progressWindow != null)
                {
                    progressWindow.Close();
                }
                progressWindow = new ProgressWindow(msg, 0)
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                };
                progressWindow.ShowDialog(this);
            });
        }

        /// <summary>
        /// Ends the loading dialog and, if the security page is showing, adds id to its list.
        /// </summary>
        public void AddToDeviceList(string id)
        {
            Dispatcher.UIThread.Invoke(() =>
            {
                if (progressWindow != null)
                {
                    progressWindow.Close();
                }
                SecurityUserControl? securityUserControl = this.Container.Child as SecurityUserControl;
                if (securityUserControl != null)
                {
                    securityUserControl.AddToList(id);
                }
            });
        }

        /// <summary>
        /// Moves the security page to its internal index 2, only if that page is showing. Unlike
        /// the other public methods it does not go through the dispatcher and runs on the caller's
        /// thread.
        /// </summary>
        public void ShowPassword()
        {
            SecurityUserControl? securityUserControl = this.Container.Child as SecurityUserControl;
            if (securityUserControl != null)
            {
                securityUserControl.ChangeIndex(2);
            }
        }
    }
}
