/*
 * Main window of the drive-mapping client. It draws its own title bar, swaps its content panel
 * between the drive list and the map-drive view, and hides to the system tray instead of closing.
 * Once loaded, it waits for the local proxy service and then starts thread-pool loops that watch
 * the proxy, reconnect or repair drives from the saved drive list, poll for updates and refresh
 * open Explorer windows; every loop stops once `_isShoutingdown` is set. Shell-extension commands
 * arrive as launch arguments or as WM_COPYDATA messages and run only while a session ID is stored.
 * Log-off unmaps drives, clears credentials and returns to the logon window, while Exit from the
 * tray closes and ends the process.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Threading;
using MainUI;
using WebDAVProxyCore.Util;
using static TALRORO.DriveMapping.Control.CustomMsgBox;
using static TALRORO.DriveMapping.Code.WindowBase;
using TALRORO.Common;
using TALRORO.Common.Util;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.Code.WebDAV;
using TALRORO.DriveMapping.Code.WebDAV.Windows;
using TALRORO.DriveMapping.MainUI.Search;
using Avalonia.Rendering;
using Avalonia.Styling;
using TALRORO.DriveMapping.Code.Drive;
using TALRORO.WindowsPhoneDataEntities.MOD;
using TALRORO.DriveMapping.ViewModel;
using TALRORO.DriveMapping.UserControls;
using TALRORO.APILibrary.MOD;
using TALRORO.DriveMapping.Options;
using System.ComponentModel;
using TALRORO.DriveMapping.MainUI.ShellMenu;
using Avalonia.Platform;
using Button = Avalonia.Controls.Button;
using MenuItem = Avalonia.Controls.MenuItem;
using Path = System.IO.Path;

namespace TALRORO.DriveMapping;

public partial class MainWindow : TALRORO.DriveMapping.Code.WindowBase
{
    /// <summary>
    /// Points at the most recently constructed main window, because the constructor overwrites it
    /// on every construction. Code elsewhere can reach the live window through it without holding a
    /// reference.
    /// </summary>
    public static MainWindow _mainW;
    private readonly MainWindowViewModel _vm;
    public Action<bool> MapDriveRetAtion;
    private readonly Image _imgBanner;
    private readonly Image _imgTitleIcon;
    private readonly TextBlock _tbTitle;
    private readonly TextBlock _tbWelcome;
    private readonly TextBlock _tbWarning;
    private readonly TextBlock _tbDeposit;
    private readonly TextBlock _tbDepositLink;
    private readonly TextBlock _tbUpdateTips;
    private readonly Image _imgRefresh;
    private readonly DockPanel _infoDockPanel;
    private readonly Panel _container;

    #region Fields

    /// <summary>
    /// Target opened by Hyperlink_Click. RefreshAccountSummaryUI resets it to the default site on
    /// every refresh, then replaces it with an auto-logon deposit or subscribe address when the
    /// balance is negative or storage use exceeds 90%.
    /// </summary>
    private string _depositNavigateUrl = "https://www.wellano.com/";
    private MapDrive _mapDriveControl;
    private DriveList _driveListControl;
    private TrayIcon _sysTaskbar;
    private TrayIcons _trayIcons;
    public EventCenter evtCenter;
    private TALRORO.Common.Util.Windows.NativeMessageHandler nativeMessageHandler;
    /// <summary>
    /// Set only in OnClosed in this class. Every background loop here checks it between waits so
    /// that pool threads wind down when the window closes, and OnClosing lets a close through once
    /// it is set.
    /// </summary>
    private bool _isShoutingdown;
    /// <summary>
    /// Set when the user has explicitly requested app shutdown
    /// (Exit menu item). Once true, OnClosing lets the close proceed
    /// instead of being intercepted to minimise to tray.
    /// </summary>
    private bool _appShutdownRequested;

    /// <summary>
    /// One-time guard for <see cref="Window_Opened"/>, which may be raised
    /// more than once for the same window.
    /// </summary>
    private bool _windowOpenedDone;
    /// <summary>
    /// Re-entry guard for LogOff. It is true only while the modal confirmation is open and is
    /// cleared as soon as the dialog returns, before any log-off work starts, so a second tray or
    /// preview request during the dialog is ignored.
    /// </summary>
    private bool _logOffInProgress;
    /// <summary>
    /// Set by the LogOff worker. Like `_isShoutingdown`, it stops the service monitor loop, the
    /// drive repair passes and DelayedRefreshDriveName workers, but it leaves the window open and
    /// does not stop the Explorer refresh loop.
    /// </summary>
    private bool _monitorServiceStopRequested;
    /// <summary>
    /// Signalled by the monitor loop as its last act. LogOff waits on it for up to 15 seconds after
    /// requesting the stop, so drives are unmapped only after the monitor has exited or that time
    /// has passed.
    /// </summary>
    private readonly ManualResetEventSlim _monitorServiceExited = new(false);
    /// <summary>
    /// Drive letters that were re-enabled or repaired and still await an Explorer refresh. The
    /// comparer makes "x" and "X" one entry. Several DelayedRefreshDriveName workers and the
    /// monitor thread share it, so every access goes through `_pendingRefreshLock`.
    /// </summary>
    private readonly HashSet<string> _pendingRefreshDriveLetters = new(StringComparer.OrdinalIgnoreCase);
    private readonly object _pendingRefreshLock = new();
    /// <summary>
    /// The one preview dialog: created on the first preview request, then reused and reloaded with
    /// new content. OnClosed unhooks and disposes it.
    /// </summary>
    private PreviewDlg _previewDlg;
    /// <summary>
    /// Replaced in Window_Loaded with the entry assembly version. It is compared with server
    /// versions in CheckForUpdates and UpdateDMT, and it forms part of the registry value name in
    /// SetCheckeUpdateTime.
    /// </summary>
    private Version ver = new(1, 1, 1, 1);
    /// <summary>
    /// Download address of a newer version, written by UpdateDMT on the monitor thread. When it is
    /// empty, a click on the update tip does nothing.
    /// </summary>
    private string download = "";
    /// <summary>
    /// Driven once a second by the Explorer refresh worker and reset when that worker ends.
    /// </summary>
    private AutoRefreshExplorerMgr autoRefreshExplorerMgr;

    #endregion

    #region Constructor

    /// <summary>
    /// Loads the markup, then resolves every named element; a missing name throws
    /// InvalidOperationException, which aborts construction. The lookups must come before ChangeUI,
    /// because ChangeUI fills `_container`.
    /// </summary>
    public MainWindow()
    {
        InitializeComponent();

        _mainW = this;
        // Inherited flag read by OnClosing. While it is true, a close request turns into
        // HideToTray; LogOff and the tray Exit command clear it before calling Close.
        _enableNeedConfirmClose = true;
        _vm = MainWindowViewModel.GetInstance;

        // Get references to XAML elements
        _imgBanner = this.FindControl<Image>("imgBanner") ?? throw new InvalidOperationException("imgBanner not found.");
        _imgTitleIcon = this.FindControl<Image>("imgTitleIcon") ?? throw new InvalidOperationException("imgTitleIcon not found.");
        _tbTitle = this.FindControl<TextBlock>("tbTitle") ?? throw new InvalidOperationException("tbTitle not found.");
        _tbWelcome = this.FindControl<TextBlock>("tbWelcome") ?? throw new InvalidOperationException("tbWelcome not found.");
        _tbWarning = this.FindControl<TextBlock>("tbWarning") ?? throw new InvalidOperationException("tbWarning not found.");
        _tbDeposit = this.FindControl<TextBlock>("tbDeposit") ?? throw new InvalidOperationException("tbDeposit not found.");
        _tbDepositLink = this.FindControl<TextBlock>("tbDepositLink") ?? throw new InvalidOperationException("tbDepositLink not found.");
        // The markup name carries a _W suffix, unlike the field name.
        _tbUpdateTips = this.FindControl<TextBlock>("tbUpdateTips_W") ?? throw new InvalidOperationException("tbUpdateTips_W not found.");
        _imgRefresh = this.FindControl<Image>("imgRefresh") ?? throw new InvalidOperationException("imgRefresh not found.");
        _infoDockPanel = this.FindControl<DockPanel>("InfoDockPanel") ?? throw new InvalidOperationException("InfoDockPanel not found.");
        _container = this.FindControl<Panel>("container") ?? throw new InvalidOperationException("container not found.");

        // Initialize images
        _imgBanner.Source = AvaloniaHelper.LoadBitmap("avares://SharedUI/Resources/en-us/MainPageBanner.png");
        _imgRefresh.Source = AvaloniaHelper.LoadBitmap("avares://SharedUI/Assets/Icons/refresh_24px.png");
        _imgTitleIcon.Source = AvaloniaHelper.LoadBitmap("avares://SharedUI/Assets/Icons/Drive.png");

        // Set title + the app-build version
        _tbTitle.Text = $"{ResManager.GetResString("MainWindowTitle")} {TALRORO.Common.Share.AppDataPath.Instance.AssemVersion}";

        // No system decorations - the window draws its own title bar
        WindowDecorations = WindowDecorations.None;
        
        // With client-area extension turned off, the title-bar height hint has no effect; -1 is
        // the value Avalonia uses for the system default height.
        ExtendClientAreaToDecorationsHint = false;
        ExtendClientAreaTitleBarHeightHint = -1;

        // Initial UI mode - DriveList
        ChangeUI(ConfigSettings.MainUIShowType.DriveList);

        // Created here, but used only once the Explorer refresh worker starts after the proxy
        // check finishes.
        autoRefreshExplorerMgr = new AutoRefreshExplorerMgr();
    }

    /// <summary>
    /// Refreshes the account summary / balance row on the UI thread.
    /// </summary>
    public void MyaccountRefresh()
    {
        // Callers include background completions such as the settings and account loaders. Invoke
        // blocks the calling thread until the UI update has run, while a call already on the UI
        // thread runs the update inline.
        if (Dispatcher.UIThread.CheckAccess())
        {
            RefreshAccountSummaryUI();
        }
        else
        {
            Dispatcher.UIThread.Invoke(() => { RefreshAccountSummaryUI(); });
        }
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// Event handler for AXAML-attached events
    /// </summary>
    protected void Window_Opened(object sender, EventArgs e)
    {
        // Re-entry guard: Opened may be raised more than once.
        if (_windowOpenedDone)
        {
            LogUtil.LogInfo($"Window_Opened: SKIPPED re-entry for this MainWindow instance (already initialised; HWND={TryGetPlatformHandle()?.Handle.ToInt64() ?? 0}).");
            return;
        }
        _windowOpenedDone = true;

        // The native message hook is attached only when the platform handle is a non-zero Win32
        // HWND. On other platforms WndProc never receives messages, so shell commands can then
        // arrive only through launch arguments.
        var platformHandle = TryGetPlatformHandle();
        if (platformHandle != null && platformHandle.HandleDescriptor == "HWND" && platformHandle.Handle != IntPtr.Zero)
        {
            Win32APIUtil.RegisterWindowAutomationId(platformHandle.Handle, "CloudDriveMainWindow");
            nativeMessageHandler = new TALRORO.Common.Util.Windows.NativeMessageHandler();
            nativeMessageHandler.Attach(platformHandle.Handle, WndProc);
        }

        // Deal with the command line parameters
        if (Program.bootArgs != null && Program.bootArgs.Length > 0)
        {
            LogUtil.LogInfo("Window_Opened: bootArgs=[" + string.Join(" | ", Program.bootArgs) + "]");
            // Runs before the tray-argument scan, so a shell-extension launch is processed first.
            // Because its first argument is not a tray keyword, such a launch leaves the window
            // shown unless a later argument matches.
            ActionAfterLaunched();
            bool handledHideCmd = false;
            foreach (var arg in Program.bootArgs)
            {
                if (string.IsNullOrEmpty(arg))
                {
                    continue;
                }
                // Strips surrounding blanks and any leading dashes or slashes before a
                // case-insensitive match. For example, "--Tray", "/HIDE" and " autorun " all
                // match. The autorun registry entry written in vmDefaultSettingLoad passes
                // "autorun", so a start at logon goes straight to the tray.
                string cmd = arg.Trim().TrimStart('-', '/');
                if (cmd.Equals("autorun", StringComparison.OrdinalIgnoreCase) ||
                    cmd.Equals("tray", StringComparison.OrdinalIgnoreCase) ||
                    cmd.Equals("hide", StringComparison.OrdinalIgnoreCase))
                {
                    LogUtil.LogInfo($"Window_Opened: matched tray-startup arg '{arg}' => calling HideToTray()");
                    handledHideCmd = true;
                    HideToTray();
                    // One matching argument is enough, since HideToTray needs to run only once.
                    break;
                }
            }

            if (!handledHideCmd)
            {
                LogUtil.LogInfo("Window_Opened: no autorun/tray/hide arg matched; window shown normally.");
            }
        }
        else
        {
            LogUtil.LogInfo("Window_Opened: Program.bootArgs is empty; window shown normally.");
        }
    }

    /// <summary>
    /// Dispatches a shell-extension command passed on the command line.
    /// </summary>
    private void ActionAfterLaunched()
    {
        // Expects the argument shape [ShellExtensionMenu, numeric data type, payload] and reads
        // indexes 1 and 2 directly. StrToInt falls back to 0, so a non-numeric type string becomes
        // command 0.
        var firstArg = Program.bootArgs[0];
        if (firstArg == "ShellExtensionMenu")
        {
            var dataType = (COPYDATASTRUCT_TYPE_OF_DATA)TALRORO.Common.Util.StringUtil.StrToInt(Program.bootArgs[1], 0);
            var data = Program.bootArgs[2];
            ProcessShellExtensionCommand(dataType, data);
        }
    }

    /// <summary>
    /// Handles a shell-extension command passed on the command line.
    /// </summary>
    /// <param name="command">Command tag from <see cref="COPYDATASTRUCT_TYPE_OF_DATA"/>.</param>
    /// <param name="data">Application-specific payload.</param>
    private void ProcessShellExtensionCommand(COPYDATASTRUCT_TYPE_OF_DATA command, string data)
    {
        // As WndProc does for WM_COPYDATA: without a session ID the command is dropped.
        if (string.IsNullOrEmpty(WebDAVConfigHelper.Singleleton.GetValue("SessionID")))
        {
            LogUtil.LogInfo("ProcessShellExtensionCommand: not logged on, command " + command + " dropped");
            return;
        }
        // Exceptions from the handler are logged and swallowed, so a bad command line cannot stop
        // Window_Opened from finishing.
        try
        {
            // Same handler class as the WM_COPYDATA path, but built from the numeric tag and
            // payload string instead of a marshalled struct.
            var handler = new ShellExtensionHandler((int)command, data);
            handler.StartProcess();
        }
        catch (Exception ex)
        {
            LogUtil.LogError(ex);
        }
    }

    /// <summary>
    /// Hook called by NativeMessageHandler for each window message. It always returns zero.
    /// `handled` is set only for the custom activation message and WM_COPYDATA, so all other
    /// messages stay unhandled.
    /// </summary>
    private nint WndProc(nint hWnd, uint msg, nint wParam, nint lParam, out bool handled)
    {
        handled = false;

        // Post defers the restore until after this message procedure returns. Show comes before
        // the state change and Activate, so a window hidden to the tray is visible again before it
        // is restored and focused.
        if (msg == 0x9907)
        {
            // Request to bring the main window to the front.
            Avalonia.Threading.Dispatcher.UIThread.Post(() =>
            {
                Show();
                WindowState = Avalonia.Controls.WindowState.Normal;
                ShowInTaskbar = true;
                Activate();
            });
            handled = true;
        }
        else if (msg == (uint)Win32APIUtil.WindowsMessage.WM_COPYDATA)
        {
            try
            {
                LogUtil.LogInfo("Received copydata:WM_COPYDATA");

                // Without a stored session ID the data is ignored, but the message is still marked
                // handled below.
                if (!string.IsNullOrEmpty(WebDAVConfigHelper.Singleleton.GetValue("SessionID")))
                {
                    var copyData = new Win32APIUtil.COPYDATASTRUCT_CODEC();
                    // Copies the COPYDATASTRUCT out of lParam while the message is being handled,
                    // because the sender's buffer is guaranteed only for the duration of
                    // WM_COPYDATA. The instance created just above is overwritten.
                    copyData = (Win32APIUtil.COPYDATASTRUCT_CODEC)Marshal.PtrToStructure(lParam, typeof(Win32APIUtil.COPYDATASTRUCT_CODEC));

                    var handler = new ShellExtensionHandler(copyData);
                    handler.StartProcess();
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex);
            }
            handled = true;
        }

        return IntPtr.Zero;
    }

    /// <summary>
    /// Fixed order: hide the update tip, create the tray icon, start the event center, register
    /// platform handlers, then begin the proxy wait. The tray icon exists before any HideToTray
    /// that a tray launch or a close request might trigger.
    /// </summary>
    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        
        // Initialize tbUpdateTips visibility
        _tbUpdateTips.IsVisible = false;

        // The tray icon lets the user restore the window after HideToTray().
        InitializeSysTaskbar();

        // The event center lives for the window's lifetime. It backs the transfer log and balloon
        // commands; LogOff closes it, and OnClosed closes it on exit.
        evtCenter = new EventCenter(this);
        evtCenter.StartDataConnection();

        // Platform-specific handlers are registered via reflection; on platforms
        // lacking them the lookup returns null and registration is skipped.
        RegisterPlatformSpecificHandlers();
        Window_Loaded();
    }
    
    /// <summary>
    /// Registers platform-specific handlers via reflection.
    /// No-op where the handler types are not present.
    /// </summary>
    private void RegisterPlatformSpecificHandlers()
    {
        // A single try covers all three lookups, so an exception thrown by one Register call skips
        // the registrations after it. Type.GetType with an assembly-qualified name returns null
        // when the type cannot be found, which takes the non-Windows log branch.
        try
        {
            // Windows service monitoring handler
            var serviceMonitorType = Type.GetType("MainUI.Windows.WindowsServiceMonitoringHandler, CloudDrive");
            if (serviceMonitorType != null)
            {
                var registerMethod = serviceMonitorType.GetMethod("Register");
                if (registerMethod != null)
                {
                    // GetMethod finds a public method named Register, and Invoke(null, null)
                    // requires it to be static and parameterless.
                    registerMethod.Invoke(null, null);
                    LogUtil.LogInfo("WindowsServiceMonitoringHandler registered successfully");
                }
                else
                {
                    LogUtil.LogError("Failed to find Register method in WindowsServiceMonitoringHandler");
                }
            }
            else
            {
                LogUtil.LogInfo("WindowsServiceMonitoringHandler type not found (expected on non-Windows platform)");
            }

            // Windows shell-extension handler
            var shellExtHandlerType = Type.GetType("MainUI.Windows.WindowsShellExtensionHandler, CloudDrive");
            if (shellExtHandlerType != null)
            {
                var registerMethod = shellExtHandlerType.GetMethod("Register");
                if (registerMethod != null)
                {
                    registerMethod.Invoke(null, null);
                    LogUtil.LogInfo("WindowsShellExtensionHandler registered successfully");
                }
                else
                {
                    LogUtil.LogError("Failed to find Register method in WindowsShellExtensionHandler");
                }
            }
            else
            {
                LogUtil.LogInfo("WindowsShellExtensionHandler type not found (expected on non-Windows platform)");
            }

            // Windows keyboard preview handler
            var keyboardHandlerType = Type.GetType("MainUI.Windows.WindowsKeyboardPreviewHandler, CloudDrive");
            if (keyboardHandlerType != null)
            {
                var registerMethod = keyboardHandlerType.GetMethod("Register");
                if (registerMethod != null)
                {
                    registerMethod.Invoke(null, null);
                    LogUtil.LogInfo("WindowsKeyboardPreviewHandler registered successfully");
                }
                else
                {
                    LogUtil.LogError("Failed to find Register method in WindowsKeyboardPreviewHandler");
                }
            }
            else
            {
                LogUtil.LogInfo("WindowsKeyboardPreviewHandler type not found (expected on non-Windows platform)");
            }
        }
        catch (Exception ex)
        {
            LogUtil.LogInfo($"Platform-specific handlers not registered (expected on non-Windows): {ex.Message}");
        }
    }

    /// <summary>
    /// Shows a cancellable loading dialog and, on a worker, tries to reach the proxy, starting it
    /// silently until it answers. The completion then runs finishCheckingProxy on every path and
    /// starts loading account data and settings. The minimized check at the end runs straight after
    /// the worker is queued, not after the proxy wait.
    /// </summary>
    private void Window_Loaded()
    {
        HideLoading();

        // Prefers the entry assembly version and falls back to this assembly when there is no
        // entry assembly.
        ver = Assembly.GetEntryAssembly()?.GetName().Version ?? Assembly.GetExecutingAssembly().GetName().Version;

        // Wait for the proxy service behind a loading dialog.
        var cts = new CancellationTokenSource();
        ShowLoading($"{GetResString("WaitServiceMsg")}  ", true, cts, false);

        // The worker's bool result reports whether the proxy answered in the end, and the
        // completion below branches on it.
        AsyncUI.AsyncRun(() =>
        {
            var i = 0;
            var maxWaitCount = 60;
            // Each pass first probes the proxy and, if there is no answer, asks for a silent
            // start. The loop ends on a successful start, on the retry bound, or on cancellation,
            // with a one-second pause between attempts.
            while (!ProxyServer.TryToSendMsgToProxy())
            {
                bool res = ProxyServer.StartProxyServiceSilent();
                if (res || i > maxWaitCount)
                {
                    break;
                }
                Thread.Sleep(1000);

                // The retry label shows the attempt count against the 60-attempt bound. The
                // counter is advanced inside this posted UI update.
                Dispatcher.UIThread.Post(() => { ChangeLoadingText($"{GetResString("WaitServiceMsg")} retry {++i}/{maxWaitCount}", false, cts); });

                if (cts.IsCancellationRequested)
                {
                    break;
                }
            }

            Dispatcher.UIThread.Post(HideLoading);

            // If the proxy responded, that's all we need.
            var result = false;
            result = ProxyServer.TryToSendMsgToProxy();
            // The fallback start runs only if the final probe failed and the user did not cancel.
            // After a cancel the result stays false and the completion goes straight to
            // finishCheckingProxy.
            if (result == false && !cts.IsCancellationRequested)
            {
                ProxyServer.StartProxyServiceByOtherClass(true);
                result = ProxyServer.TryToSendMsgToProxy();
            }

            return result;
        }, (result) =>
        {
            HideLoading();
            // Both branches end in finishCheckingProxy; the success branch first shows the
            // drive-search animation through two chained AsyncRun steps whose work returns true at
            // once.
            if (result)
            {
                ShowLoading(GetResString("FindDisappearedDriveAnimationStr"), true, null, false);
                Func<bool> func = () =>
                {
                    return true;
                };
                AsyncUI.AsyncRun(func, (res) =>
                {
                    HideLoading();
                    Func<bool> func = () =>
                    {
                        return true;
                    };
                    AsyncUI.AsyncRun(func, (re) => { finishCheckingProxy(); });
                });
            }
            else
            {
                finishCheckingProxy();
            }

            // These loaders run whatever the proxy result was. Their callbacks are
            // vmMyaccount_Loaded, which refreshes the account row, and vmDefaultSettingLoad, which
            // fills setting defaults.
            StaticView.InitialvmBasicInfo(vmMyaccount_Loaded);

            StaticView.InitialvmSettings(vmDefaultSettingLoad);

            StaticView.vmSettings.SaveProcessListByFileLockType(StaticView.vmSettings.AutoLockFileType);
        });

        // A minimized window stays out of the taskbar.
        if (WindowState == Avalonia.Controls.WindowState.Minimized)
        {
            ShowInTaskbar = false;
        }
    }

    /// <summary>
    /// Handle window closing event - minimize to tray instead of close.
    /// </summary>
    protected override void OnClosing(WindowClosingEventArgs e)
    {
        // Closing is intercepted only while confirm-close is on, no Exit was requested and
        // OnClosed has not started. Example: the title-bar close button with default flags hides
        // to the tray; after the tray Exit or LogOff clears `_enableNeedConfirmClose`, the close
        // proceeds.
        if (_enableNeedConfirmClose && _appShutdownRequested == false && !_isShoutingdown)
        {
            e.Cancel = true;
            HideToTray();
        }
        else
        {
            base.OnClosing(e);
        }
    }

    // Guards OnClosed against re-entry
    private int _onClosedGuard = 0;

    /// <summary>
    /// Tears down native hooks, the tray icon and the preview dialog, then branches. After the tray
    /// Exit command it also unregisters the keyboard handler, closes the event center and ends the
    /// process; after LogOff it only calls the base, so the logon window keeps the process alive.
    /// </summary>
    protected override void OnClosed(EventArgs e)
    {
        // Interlocked.Exchange returns the previous value, so only the first caller sees 0 and
        // proceeds; every later call returns at once.
        if (Interlocked.Exchange(ref _onClosedGuard, 1) != 0)
        {
            return;
        }

        // Setting these first makes the monitor, Explorer refresh and drive refresh loops stop at
        // their next check.
        _isShoutingdown = true;
        WellaNoSystem.Instance.IsShuttingDown = true;
        // Lower-case inherited field, separate from IsVisible. ShowLoopDlg reads it and hides any
        // masking box created after this point.
        isVisible = false;

        // Cleanup NativeMessageHandler
        nativeMessageHandler?.Dispose();
        nativeMessageHandler = null;

        // Cleanup TrayIcon (Avalonia TrayIcon)
        if (_sysTaskbar != null || _trayIcons != null)
        {
            // Teardown order: hide the icon, unhook the click handler, remove it from the
            // collection, detach the collection from the application, clear it, then dispose the
            // icon. If any step throws, both references are dropped anyway.
            try
            {
                if (_sysTaskbar != null)
                {
                    _sysTaskbar.IsVisible = false;
                    _sysTaskbar.Clicked -= sysTaskbar_TrayLeftMouseDown;
                }
                if (_trayIcons != null && _sysTaskbar != null)
                {
                    _trayIcons.Remove(_sysTaskbar);
                }
                if (Avalonia.Application.Current != null)
                {
                    TrayIcon.SetIcons(Avalonia.Application.Current, null);
                }
                if (_trayIcons != null)
                {
                    _trayIcons.Clear();
                    _trayIcons = null;
                }
                if (_sysTaskbar != null)
                {
                    try
                    {
                        _sysTaskbar.Dispose();
                    }
                    catch
                    {
                    }
                    _sysTaskbar = null;
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError($"TrayIcon cleanup exception: {ex.Message}");
                _sysTaskbar = null;
                _trayIcons = null;
            }
        }

        // Cleanup PreviewDlg if exists
        if (_previewDlg != null)
        {
            // The exit-request handler is removed before disposal so that nothing the dialog
            // raises while closing can start LogOff.
            try
            {
                _previewDlg.OnExitRequest -= PreviewDlg_OnExitRequest;
                _previewDlg.CloseAndDispose();
            }
            catch (Exception ex)
            {
                LogUtil.LogError($"PreviewDlg cleanup exception: {ex.Message}");
            }
            _previewDlg = null;
        }

        // Only the tray Exit command sets this flag; the LogOff path takes the else branch.
        if (_appShutdownRequested)
        {
            try
            {
                // Only the keyboard preview handler is unregistered on shutdown.
                var keyboardHandlerType = Type.GetType("MainUI.Windows.WindowsKeyboardPreviewHandler, CloudDrive");
                if (keyboardHandlerType != null)
                {
                    var unregisterMethod = keyboardHandlerType.GetMethod("Unregister");
                    if (unregisterMethod != null)
                    {
                        unregisterMethod.Invoke(null, null);
                        LogUtil.LogInfo("WindowsKeyboardPreviewHandler unregistered successfully on shutdown");
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError($"WindowsKeyboardPreviewHandler unregister exception: {ex.Message}");
            }

            // Close EventCenter after platform handlers are unregistered.
            if (evtCenter != null)
            {
                try
                {
                    // On the LogOff path the event center was already closed inside LogOff, so it
                    // is closed here only on exit.
                    evtCenter.Close();
                }
                catch (Exception ex)
                {
                    LogUtil.LogError($"evtCenter.Close exception: {ex.Message}");
                }
            }

            // Short grace period before the final exit.
            try
            {
                // Blocks the calling thread for 500 ms before the base handler and
                // Environment.Exit run.
                Thread.Sleep(500);
                LogUtil.LogInfo("Grace period (500ms) elapsed before final Environment.Exit");
            }
            catch (Exception ex)
            {
                LogUtil.LogError($"Grace period sleep exception: {ex.Message}");
            }

            base.OnClosed(e);

            // Force process termination once Exit was confirmed by the user.
            LogUtil.LogInfo("Calling Environment.Exit(0) to ensure process termination");
            try
            {
                // Ends the process with exit code 0 even if other windows or pool threads are
                // still running.
                Environment.Exit(0);
            }
            catch
            {
            }
        }
        else
        {
            base.OnClosed(e);
        }
    }

    /// <summary>
    /// Runs once per proxy check in Window_Loaded, and each call queues one monitor loop and one
    /// Explorer refresh loop.
    /// </summary>
    private void finishCheckingProxy()
    {
        HideLoading();
        UsingThreadPoolMonitorService();
        UsingThreadPoolRefreshExplorer();
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Start a background thread to monitor the service status
    /// </summary>
    private void UsingThreadPoolMonitorService()
    {
        // Captured flag shared by the loop and the dialog callbacks on other threads. It is true
        // while a "service stopped" prompt may be shown; it turns false while a prompt is open or
        // snoozed and true again once the service answers or the snooze ends.
        bool access = true;
        const string popupTypeName = "UsingThreadPoolMonitorService";
        // MinValue makes the first elapsed span huge, so the first drive check runs on the first
        // pass in which the proxy is up.
        System.DateTime driveCheckTime = DateTime.MinValue;
        bool isFirstRun = true;

        // One stopwatch shared by all network tests in ReconnectingDriveInThread; it is reset
        // before each test so its reading times only that test.
        Stopwatch s = new Stopwatch();
        // Close any lingering 'Service Stopped' dialog from previous instance
        PopupClosesShare.Instance.ClosePopupWindow(popupTypeName);

        // Each pass takes about 10 seconds. It probes the proxy; while the proxy is up it
        // reconciles drives at most once a minute; it checks for updates when due; and it prompts,
        // or closes the prompt, according to the proxy state and `access`.
        ThreadPool.QueueUserWorkItem(delegate (object obj)
        {
            while (!_isShoutingdown && !_monitorServiceStopRequested)
            {
                try
                {
                    bool isProxyRunning = ProxyServer.CheckProxyServiceByOtherClass();
                    if (isProxyRunning)
                    {
                        // The first pass with a running proxy waits up to 4 seconds, in 1-second
                        // steps that end early on shutdown, before any drive check.
                        if (isFirstRun)
                        {
                            // Give drive initialization time to complete
                            for (int wait = 0; wait < 4; wait++)
                            {
                                Thread.Sleep(1000);
                                if (_isShoutingdown || _monitorServiceStopRequested)
                                {
                                    break;
                                }
                            }
                            isFirstRun = false;
                        }

                        DateTime t4 = DateTime.Now;
                        TimeSpan span = t4.Subtract(driveCheckTime);
                        // Drive reconciliation runs at most every 60,000 ms. Example: a check at
                        // 12:00:05 means the next one can run on the first pass at or after
                        // 12:01:05.
                        if (span.TotalMilliseconds >= 60 * 1000)
                        {
                            ReconnectingDriveInThread(s);
                            driveCheckTime = DateTime.Now;
                        }
                    }

                    //checke the lastest version at regular intervals of 5 hours
                    var checked_versionUpdate = TALRORO.Common.Util.StringUtil.StrToBool(WebDAVConfigHelper.Singleleton.GetValue("EnableAutomaticallyCheckForpdates"), false);
                    DateTime t3 = DateTime.Now;
                    var nowtime = t3.Subtract(APIUtil.Instance.checkedTime);
                    // Both operands are evaluated. When the setting is on, the update check runs
                    // on any pass at least 5 hours after APIUtil's recorded check time.
                    if (nowtime.TotalHours >= 5 & checked_versionUpdate)
                    {
                        LogUtil.LogInfo("Auto check update at " + DateTime.Now.ToString());
                        UpdateDMT();
                    }

                    if (!isProxyRunning)
                    {
                        // Only one prompt is raised per outage: `access` is turned off before
                        // posting, so later passes skip to the 1-second polling branch below.
                        if (access)
                        {
                            access = false;
                            try
                            {
                                Dispatcher.UIThread.Post(() =>
                                {
                                    // Suppress dialog if app is shutting down
                                    if (_isShoutingdown || _monitorServiceStopRequested)
                                    {
                                        return;
                                    }
                                    // Prevent duplicate: skip if dialog already open
                                    if (PopupClosesShare.Instance.ContainsPopupWindow(popupTypeName))
                                    {
                                        return;
                                    }

                                    // The window is restored from the tray or minimized state
                                    // before the prompt, so the dialog has a visible owner.
                                    if (!IsVisible)
                                    {
                                        Show();
                                        ShowInTaskbar = true;
                                    }
                                    if (WindowState == Avalonia.Controls.WindowState.Minimized)
                                    {
                                        WindowState = Avalonia.Controls.WindowState.Normal;
                                    }
                                    Activate();

                                    // The popup type name lets PopupClosesShare find this dialog
                                    // later, to skip duplicates and close it when the service
                                    // recovers.
                                    TALRORO.DriveMapping.Control.CustomMsgBox.ShowYesOrNoByPopupClosedAsync(
                                        GetResString("WellaNoServiceStopped"), this, popupTypeName,
                                        (result) =>
                                        {
                                            if (result == true)
                                            {
                                                ThreadPool.QueueUserWorkItem(delegate (object o)
                                                {
                                                    // Yes starts the service on a pool thread and then
                                                    // re-arms the prompt, so if the start does not help,
                                                    // the next pass prompts again.
                                                    ProxyServer.StartProxyServiceByOtherClass(false);
                                                    access = true;
                                                });
                                            }
                                            else if (result == false)
                                            {
                                                // User dismissed dialog - wait 5 minutes before re-prompting
                                                ThreadPool.QueueUserWorkItem(delegate (object o)
                                                {
                                                    // No snoozes the prompt for up to 300 one-second
                                                    // waits (5 minutes). The wait ends early on
                                                    // shutdown, or when `access` is already true because
                                                    // the service came back and the recovery branch
                                                    // re-armed it.
                                                    for (int waitSeconds = 0; waitSeconds < 300; waitSeconds++)
                                                    {
                                                        Thread.Sleep(1000);
                                                        if (_isShoutingdown || _monitorServiceStopRequested || access)
                                                        {
                                                            break;
                                                        }
                                                    }
                                                    // On shutdown `access` stays false, so no new prompt
                                                    // can be raised.
                                                    if (!_isShoutingdown && !_monitorServiceStopRequested)
                                                    {
                                                        access = true;
                                                    }
                                                });
                                            }
                                        });
                                });
                            }
                            catch
                            {
                                access = true;
                                throw;
                            }
                        }
                        else
                        {
                            // While a prompt is open or snoozed, the proxy is polled every second
                            // instead of every 10 seconds, so recovery closes the dialog quickly.
                            Thread.Sleep(1000);
                            continue;
                        }
                    }
                    else
                    {
                        // Close stale dialog when service is alive
                        if (!access)
                        {
                            // Once the service answers again, the open prompt is closed and
                            // prompting is re-armed on the UI thread.
                            Dispatcher.UIThread.Post(() =>
                            {
                                PopupClosesShare.Instance.ClosePopupWindow(popupTypeName);
                                access = true;
                            });
                        }
                    }

                    // sleep for about 10s and check the proxy at every loop
                    // Break early if shutdown requested
                    for (int ts = 0; ts < 10; ts++)
                    {
                        // Ten 1-second waits give the roughly 10-second cycle; any wait ends early
                        // on shutdown or on a stop request.
                        Thread.Sleep(1000);
                        if (_isShoutingdown || _monitorServiceStopRequested)
                        {
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // After an error the loop logs, waits the same 10 seconds and carries on; it
                    // exits only through its loop condition.
                    LogUtil.LogError(ex.Message + " -- " + ex.StackTrace);
                    for (int ts = 0; ts < 10; ts++)
                    {
                        Thread.Sleep(1000);
                        if (_isShoutingdown || _monitorServiceStopRequested)
                        {
                            break;
                        }
                    }
                }
            }

            // Wakes LogOff's bounded wait so that unmapping can begin.
            _monitorServiceExited.Set();
        });
    }

    /// <summary>
    /// Once a second, scans open Explorer windows, walks their paths and applies refreshes queued
    /// from the proxy. The loop ends only on `_isShoutingdown`, not on a log-off stop request, and
    /// resets the manager when it does.
    /// </summary>
    private void UsingThreadPoolRefreshExplorer()
    {
        ThreadPool.QueueUserWorkItem(delegate (object obj)
        {
            while (!_isShoutingdown)
            {
                Thread.Sleep(1000);
                autoRefreshExplorerMgr.ScanOpenedExplorer();
                autoRefreshExplorerMgr.IteratorPaths();
                AutoRefreshExplorerMgr.IteratorRefreshFromProxyDict();
            }

            autoRefreshExplorerMgr.Reset();
        });
    }

    /// <summary>
    /// Queues a drive letter for an Explorer refresh and starts a worker that polls for up to 10
    /// minutes. When queued drive roots exist, the worker waits about 2 seconds, removes those
    /// letters and refreshes This PC once. It returns as soon as the shared set is empty.
    /// </summary>
    private void DelayedRefreshDriveName(string driveLetter)
    {
        // A null or empty letter is not queued, but a worker still starts; it returns on its first
        // pass if the set is empty.
        if (!string.IsNullOrEmpty(driveLetter))
        {
            lock (_pendingRefreshLock)
            {
                _pendingRefreshDriveLetters.Add(driveLetter);
            }
        }
        // Each call starts its own worker over the shared set. Whichever worker first sees a
        // letter's drive mounted removes it, and the others then find fewer letters or an empty
        // set.
        ThreadPool.QueueUserWorkItem(delegate (object obj)
        {
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            // Logs the letters still unmounted when the 10-minute limit is reached. An emptied set
            // produces no log.
            var timeoutAction = new Action(() =>
            {
                List<string> letters;
                lock (_pendingRefreshLock) { letters = _pendingRefreshDriveLetters.ToList(); }
                if (letters.Count > 0)
                {
                    LogUtil.LogInfo("[DelayedRefreshDriveName] 10-min timeout reached; pending drives still not mounted: [" + string.Join(", ", letters) + "]");
                }
            });

            // The loop runs until shutdown, a log-off stop request or 10 minutes of elapsed time.
            while (!_isShoutingdown
                && !_monitorServiceStopRequested
                && stopwatch.Elapsed.TotalMinutes < 10.0)
            {
                var pending = new List<string>();
                int pendingCount;
                // The count and the mount probe are taken under one lock, so both describe the
                // same snapshot of the set.
                lock (_pendingRefreshLock)
                {
                    pendingCount = _pendingRefreshDriveLetters.Count;
                    foreach (string letter in _pendingRefreshDriveLetters)
                    {
                        if (string.IsNullOrEmpty(letter))
                        {
                            continue;
                        }
                        try
                        {
                            // Collect drives that are mounted now.
                            if (System.IO.Directory.Exists(letter + ":\\"))
                            {
                                // Example: letter "X" is probed as the root "X:\" and collected
                                // once that directory exists; a probe that throws is retried on
                                // the next cycle.
                                pending.Add(letter);
                            }
                        }
                        catch { /* probe failure: retry next cycle */ }
                    }
                }

                // An empty set means another worker has already refreshed every queued drive.
                if (pendingCount == 0)
                {
                    return;
                }
                // Mounted drives get twenty 100 ms waits (about 2 seconds) before the refresh. The
                // waits stop early on shutdown, and on reaching 10 minutes the timeout log runs.
                if (pending.Count > 0)
                {
                    // Wait about 2 seconds, then refresh Explorer for the mounted drives.
                    for (int i = 0; i < 20; i++)
                    {
                        System.Threading.Thread.Sleep(100);
                        if (_isShoutingdown || _monitorServiceStopRequested)
                        {
                            return;
                        }
                        if (stopwatch.Elapsed.TotalMinutes >= 10.0)
                        {
                            timeoutAction();
                            return;
                        }
                    }
                    // Letters are removed only after the wait. If another worker removed one
                    // first, HashSet.Remove simply returns false.
                    lock (_pendingRefreshLock)
                    {
                        foreach (string letter in pending)
                        {
                            LogUtil.LogInfo("Refresh " + letter + " to let Explorer get the correct drive letter name");
                            _pendingRefreshDriveLetters.Remove(letter);
                        }
                    }
                    FileExplorerMgr.RefreshThisPC();
                }
                else
                {
                    // With nothing mounted yet, the worker waits about 1 second (ten 100 ms steps)
                    // before probing again.
                    for (int i = 0; i < 10; i++)
                    {
                        System.Threading.Thread.Sleep(100);
                        if (_isShoutingdown || _monitorServiceStopRequested)
                        {
                            return;
                        }
                        if (stopwatch.Elapsed.TotalMinutes >= 10.0)
                        {
                            timeoutAction();
                            return;
                        }
                    }
                }
            }

            // Reached when the loop stopped on elapsed time rather than by a return, so the
            // remaining letters are logged.
            if (stopwatch.Elapsed.TotalMinutes >= 10.0)
            {
                timeoutAction();
            }
        });
    }

    /// <summary>
    /// Check the status of current drive,if error occurs repair it.
    /// </summary>
    private void ReconnectingDriveInThread(Stopwatch s)
    {
        // Makes two passes over the saved drive list. The first re-enables in-memory drives that
        // are disabled but reachable again. The second checks every enabled saved drive and
        // repairs any that fail the check. A network test must succeed in under 15 seconds before
        // any drive is probed.
        bool isNetworkConnected = false;
        try
        {
            // The repairer is hosted by this window, and both passes use the same instance.
            DriveMgr drv = new DriveMgr();
            drv.HostWindow = this;
            var MappedDriveList = MainWindowViewModel.GetInstance.MappedDriveList;
            var xmlDriveList = XMLHelper.ReadXML(string.Empty);
            // The first pass needs a non-empty saved list; a null or empty list skips both passes.
            if (xmlDriveList != null && xmlDriveList.Count > 0)
            {
                foreach (DirInfo xmlDrive in xmlDriveList)
                {
                    // Stop work when the user has requested application exit.
                    if (_isShoutingdown || _monitorServiceStopRequested)
                    {
                        LogUtil.LogInfo("ReconnectingDriveInThread: Shutdown requested, breaking loop.");
                        break;
                    }

                    // Skip drives that are disabled in the XML definition.
                    if (!xmlDrive.isEnabled)
                    {
                        LogUtil.LogInfo($"ReconnectingDriveInThread: Skipping disabled drive {xmlDrive.driveLetter} ({xmlDrive.cloudPath}).");
                        continue;
                    }

                    LogUtil.LogInfo($"ReconnectingDriveInThread: Processing drive {xmlDrive.driveLetter} ({xmlDrive.cloudPath}).");

                    // Saved and in-memory drives are matched by cloud path, ignoring case, so
                    // "/Docs" and "/docs" match.
                    var memoryDrive = MappedDriveList?.FirstOrDefault(d =>
                        string.Compare(d.cloudPath, xmlDrive.cloudPath, true) == 0);
                    // Only in-memory entries that are disabled are handled here; each ends with
                    // continue, so they are never repaired in this pass.
                    if (memoryDrive != null && !memoryDrive.isEnabled)
                    {
                        LogUtil.LogInfo($"ReconnectingDriveInThread: Drive {memoryDrive.driveLetter} is disabled in MappedDriveList, checking if now connected.");
                        isNetworkConnected = false;
                        s.Reset();
                        s.Start();
                        isNetworkConnected = NetworkTest.TestNetworkConnected();
                        s.Stop();
                        LogUtil.LogInfo($"ReconnectingDriveInThread: Network test result: {isNetworkConnected}, elapsed: {s.ElapsedMilliseconds}ms.");
                        // A network test that succeeds but takes 15,000 ms or more counts as
                        // offline, and the drive is skipped until the next reconciliation.
                        if (isNetworkConnected && s.ElapsedMilliseconds < 15 * 1000)
                        {
                            var mounted = this.CheckCloudDrive(memoryDrive);
                            if (mounted)
                            {
                                LogUtil.LogInfo($"ReconnectingDriveInThread: Drive {memoryDrive.driveLetter} was disabled but is now connected, updating status.");
                                memoryDrive.isEnabled = true;
                                // The drive letter is queued so Explorer shows the drive's name
                                // once it is mounted.
                                DelayedRefreshDriveName(memoryDrive.driveLetter);
                            }
                            else
                            {
                                LogUtil.LogInfo($"ReconnectingDriveInThread: Drive {memoryDrive.driveLetter} check failed, still disconnected.");
                            }
                        }
                        else
                        {
                            LogUtil.LogInfo($"ReconnectingDriveInThread: Skipping drive {memoryDrive.driveLetter} - Network: {isNetworkConnected}, Time: {s.ElapsedMilliseconds}ms.");
                        }
                        continue;
                    }

                    if (memoryDrive == null)
                    {
                        LogUtil.LogInfo($"ReconnectingDriveInThread: No matching drive found in MappedDriveList for {xmlDrive.driveLetter}.");
                    }
                    else
                    {
                        LogUtil.LogInfo($"ReconnectingDriveInThread: Drive {memoryDrive.driveLetter} is already enabled.");
                    }
                }
                LogUtil.LogInfo("ReconnectingDriveInThread: Finished processing all drives from XML.");
            }

            // The second pass runs only on a non-empty saved list, and it also visits drives
            // handled in the first pass.
            if (xmlDriveList == null || xmlDriveList.Count == 0) return;
            //Process by proxy driveList
            foreach (DirInfo drive in xmlDriveList)
            {
                // Stop work when the user has requested application exit.
                if (_isShoutingdown || _monitorServiceStopRequested)
                {
                    break;
                }
                // Disabled saved entries are skipped; each enabled one gets a fresh network test.
                if (drive.isEnabled)
                {
                    isNetworkConnected = false;
                    s.Reset();
                    s.Start();
                    isNetworkConnected = NetworkTest.TestNetworkConnected();
                    s.Stop();
                    try
                    {
                        // An unreachable drive is repaired only when the network test succeeded
                        // within 15 seconds. A drive that passes CheckCloudDrive is left as it is.
                        if (isNetworkConnected && s.ElapsedMilliseconds < 15 * 1000)
                        {
                            //judge the drive is exsited or not
                            if (!this.CheckCloudDrive(drive))
                            {
                                Console.WriteLine("The drive " + drive.driveLetter + " is unavailable.");
                                Dispatcher.UIThread.Post(() => { ChangeLoadingText($"Repairing the {drive.driveLetter}: drive ...", false, null); });

                                //repair the drive
                                var ret = drv.RepairMappedDrive(drive,out var sErrMsg);
                                // Clears the "Repairing" text posted just before the repair,
                                // whatever the repair result.
                                Dispatcher.UIThread.Post(() => { HideLoading(); });
                                if (ret )
                                {
                                    LogUtil.LogInfo($"ReconnectingDriveInThread: Drive {drive.driveLetter} repaired successfully.");
                                    // On success the matching in-memory entry is enabled and its
                                    // letter queued for an Explorer refresh; no matching entry
                                    // means only the log line.
                                    var memoryDrv = MappedDriveList.FirstOrDefault(d =>
                                        string.Compare(d.cloudPath, drive.cloudPath, true) == 0);
                                    if (memoryDrv != null)
                                    {
                                        memoryDrv.isEnabled = true;
                                        DelayedRefreshDriveName(memoryDrv.driveLetter);
                                    }
                                }
                                else
                                {
                                    LogUtil.LogError($"ReconnectingDriveInThread: Failed to repair drive {drive.driveLetter}: {sErrMsg}");
                                }
                            }
                        }
                        else if (!isNetworkConnected || s.ElapsedMilliseconds >= 15 * 1000)
                        {
                            LogUtil.LogInfo($"ReconnectingDriveInThread: Skipping drive {drive.driveLetter} - Network: {isNetworkConnected}, Time: {s.ElapsedMilliseconds}ms");
                        }
                    }
                    catch (Exception ex)
                    {
                        // If the check or repair throws, the network is tested again and, when it
                        // is still up within 15 seconds, one more repair is tried.
                        Console.WriteLine(ex.Message);
                        Dispatcher.UIThread.Post(() => { HideLoading(); });
                        s.Reset();
                        s.Start();
                        isNetworkConnected = NetworkTest.TestNetworkConnected();
                        s.Stop();

                        // A shutdown or log-off request between the retest and the retry repair
                        // ends the whole pass.
                        if (_isShoutingdown || _monitorServiceStopRequested)
                        {
                            break;
                        }

                        if (isNetworkConnected && s.ElapsedMilliseconds < 15 * 1000)
                        {
                            //repair the drive
                            LogUtil.LogInfo($"ReconnectingDriveInThread: Drive {drive.driveLetter} is disconnected, attempting to repair...");
                            Dispatcher.UIThread.Post(() => { ChangeLoadingText($"Repairing the {drive.driveLetter}: drive ...", false, null); });
                            var ret = drv.RepairMappedDrive(drive,out var sErrMsg);
                            Dispatcher.UIThread.Post(() => { HideLoading(); });

                            // If repair succeeds, mark the drive enabled
                            if (ret)
                            {
                                LogUtil.LogInfo($"ReconnectingDriveInThread: Drive {drive.driveLetter} repaired successfully.");
                                // On this retry path the in-memory entry is enabled on the UI
                                // thread, and no Explorer refresh is queued.
                                Dispatcher.UIThread.Post(() =>
                                {
                                    var memori = MainWindowViewModel.GetInstance.MappedDriveList.FirstOrDefault(d =>
                                        string.Compare(d.cloudPath, drive.cloudPath, true) == 0);
                                    if (memori != null)
                                    {
                                        memori.isEnabled = true;
                                    }
                                });
                            }
                            else
                            {
                                LogUtil.LogError($"ReconnectingDriveInThread: Failed to repair drive {drive.driveLetter}: {sErrMsg}");
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // An error outside the per-drive handler ends the whole pass; the loading text is
            // cleared and the error logged.
            Dispatcher.UIThread.Post(() => { HideLoading(); });
            LogUtil.LogError("ReconnectingDriveInThread: " + ex.Message + " -- " + ex.StackTrace);
        }
    }

    /// <summary>
    /// Check the status of current drive
    /// </summary>
    private bool CheckCloudDrive(DirInfo drive)
    {
        // Gives a drive up to three attempts. After each failed attempt, including the last, it
        // waits 1.5 seconds, so an unreachable drive costs about 4.5 seconds plus the probe time.
        var isdirectory = false;
        for (int i = 0; i < 3; i++)
        {
            string driverPath = drive.driveLetter + ":\\";
            try
            {
                // The mapped drive root holds this marker file when it is reachable (off Windows:
                // the proxy serves the drive).
                string pckName = "DHQCDMT_4AC34EA9-F113-4A99-A1BB-6A7150FC3B59.ini";
                // On Windows the check is whether a fixed marker file exists at the drive root,
                // using LongFile. Elsewhere it is a PROPFIND through the proxy for that drive. A
                // probe that throws counts as a failed attempt.
                isdirectory = OperatingSystem.IsWindows() ? TALRORO.Common.Util.LongFile.LongFile.Exists(driverPath + pckName) : ProxyServer.TryToSendMsgToProxyProfind(drive);
            }
            catch (Exception ex)
            {
                LogUtil.LogError($"CheckCloudDrive: Exception checking {driverPath}: {ex.Message} -- {ex.StackTrace}");
            }
            if (isdirectory)
            {
                break;
            }

            // Every failed attempt is logged at error level with its attempt index, starting at 0.
            LogUtil.LogError($"CheckCloudDrive: checking {driverPath} : {isdirectory}, retry: {i}");
            Thread.Sleep(1500);
        }
        return isdirectory;
    }

    /// <summary>
    /// Event handler for vmMyaccount_Loaded
    /// </summary>
    private void vmMyaccount_Loaded(object sender, EventArgs e)
    {
        // Callback from InitialvmBasicInfo; MyaccountRefresh moves the work to the UI thread if
        // needed.
        MyaccountRefresh();
    }

    /// <summary>
    /// Event handler for vmDefaultSettingLoad
    /// </summary>
    private void vmDefaultSettingLoad(object sender, EventArgs e)
    {
        // Only missing or empty keys get defaults: autorun on, event log off, synchronisation on,
        // sync time 10, balloons shown. Any stored value, valid or not, is kept and parsed below.
        if (string.IsNullOrEmpty(WebDAVConfigHelper.Singleleton.GetValue("IsAutoRun")))
        {
            WebDAVConfigHelper.Singleleton.SetValue("IsAutoRun", "true");
        }
        if (string.IsNullOrEmpty(WebDAVConfigHelper.Singleleton.GetValue("IsEnableEventLog")))
        {
            WebDAVConfigHelper.Singleleton.SetValue("IsEnableEventLog", "false");
        }
        if (string.IsNullOrEmpty(WebDAVConfigHelper.Singleleton.GetValue("IsEnableSynchronize")))
        {
            WebDAVConfigHelper.Singleleton.SetValue("IsEnableSynchronize", "true");
        }
        if (string.IsNullOrEmpty(WebDAVConfigHelper.Singleleton.GetValue("SynchronizeTime")))
        {
            WebDAVConfigHelper.Singleleton.SetValue("SynchronizeTime", "10");
        }
        if (string.IsNullOrEmpty(WebDAVConfigHelper.Singleleton.GetValue("IsHideBalloon")))
        {
            WebDAVConfigHelper.Singleleton.SetValue("IsHideBalloon", "false");
        }

        // The settings view model is loaded from the config after the defaults, so it reflects
        // both stored and defaulted values.
        StaticView.vmSettings.IsAutoRun = TALRORO.Common.Util.StringUtil.StrToBool(WebDAVConfigHelper.Singleleton.GetValue("IsAutoRun"));
        StaticView.vmSettings.IsEnableEventLog = TALRORO.Common.Util.StringUtil.StrToBool(WebDAVConfigHelper.Singleleton.GetValue("IsEnableEventLog"));
        StaticView.vmSettings.IsSynchronize = TALRORO.Common.Util.StringUtil.StrToBool(WebDAVConfigHelper.Singleleton.GetValue("IsEnableSynchronize"));
        StaticView.vmSettings.SynchronizeTime = TALRORO.Common.Util.StringUtil.StrToLong(WebDAVConfigHelper.Singleleton.GetValue("SynchronizeTime"));
        StaticView.vmSettings.IsHideBalloon = TALRORO.Common.Util.StringUtil.StrToBool(WebDAVConfigHelper.Singleleton.GetValue("IsHideBalloon"));

        // With autorun on, a startup entry is written on every settings load. Turning autorun off
        // does not remove an existing entry here.
        if (StaticView.vmSettings.IsAutoRun)
        {
            // The command path is the application base directory joined with the executable file
            // name.
            string tempPath = AppDomain.CurrentDomain.BaseDirectory + "CloudDrive.exe";
            var registry = Microsoft.Win32.Registry.CurrentUser;
            // Off Windows there is no registry (CurrentUser is null): an autostart entry instead.
            if (registry == null)
            {
                RegistryHelper.RegisterInStartup("TALROROCloudDrive", true, "autorun");
            }
            var runKey = registry?.CreateSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run");
            // The path is quoted so that spaces in it survive. The trailing "autorun" argument is
            // matched in Window_Opened, so a start at logon goes straight to the tray.
            runKey?.SetValue("TALROROCloudDrive", "\"" + tempPath + "\" autorun");
            registry?.Close();
        }

        // Logging is switched on or off globally to match the setting.
        if (StaticView.vmSettings.IsEnableEventLog)
        {
            LogUtil.IsEnabled = true;
        }
        else
        {
            LogUtil.IsEnabled = false;
        }

        // Logs the loaded values; the balloon setting is applied but not included in the log line.
        var autoRunParam = StaticView.vmSettings.IsAutoRun.ToString();
        var eventLogParam = StaticView.vmSettings.IsEnableEventLog.ToString();
        var synchronizeParam = StaticView.vmSettings.IsSynchronize.ToString();
        var syncTimeParam = StaticView.vmSettings.SynchronizeTime.ToString();
        var configMessage = $"Load default setting:IsAutoRun:{autoRunParam} IsEnableEventLog:{eventLogParam} IsSynchronize:{synchronizeParam} SynchronizeTime:{syncTimeParam}";
        LogUtil.LogInfo(configMessage);
    }

    /// <summary>
    /// Event handler for tb_MouseEnter
    /// </summary>
    private void tb_MouseEnter(object sender, PointerEventArgs e)
    {
        // Hover highlight for link-style text blocks; MouseLeave restores black.
        if (sender is TextBlock tb)
        {
            tb.Foreground = Brushes.Blue;
        }
    }

    /// <summary>
    /// Event handler for tb_MouseLeave
    /// </summary>
    private void tb_MouseLeave(object sender, PointerEventArgs e)
    {
        if (sender is TextBlock tb)
        {
            tb.Foreground = Brushes.Black;
        }
    }

    /// <summary>
    /// Event handler for tb_MouseLeftButtonDown
    /// </summary>
    private async void tb_MouseLeftButtonDown(object sender, PointerPressedEventArgs e)
    {
        if (sender is not TextBlock tb)
        {
            return;
        }

        // Convert.ToString turns a null Tag into an empty string, which falls through to the
        // default option window.
        string tagStr = Convert.ToString(tb.Tag);

        // Only tags "0" and "5" open the option window at that index; any other tag opens the
        // default constructor.
        if (tagStr != null && (tagStr.CompareTo("0") == 0 || tagStr.CompareTo("5") == 0))
        {
            var opt = new OptionWindow(int.Parse(tagStr));
            await opt.ShowDialog(this);
        }
        else
        {
            var opt = new OptionWindow();
            await opt.ShowDialog(this);
        }
    }

    /// <summary>
    /// Event handler for tb_tbTranferLogButtonDown
    /// </summary>
    private void tb_tbTranferLogButtonDown(object sender, PointerPressedEventArgs e)
    {
        OpenTransferLogWindow();
    }

    /// <summary>
    /// Does nothing before OnLoaded has created the event center. Exceptions from showing it are
    /// swallowed.
    /// </summary>
    private void OpenTransferLogWindow()
    {
        try
        {
            if (evtCenter != null)
            {
                evtCenter.ShowEventCenter();
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Event handler for tb_tbShowSearcWindowhButton
    /// </summary>
    private async void tb_tbShowSearcWindowhButton(object sender, PointerPressedEventArgs e)
    {
        // Opens the search window as a modal dialog owned by this window.
        SearchWindow w = new SearchWindow();
        await w.ShowDialog(this);
    }

    /// <summary>
    /// Show preview window > 1.3
    /// </summary>
    public void showPreviewWindow(string url, string localParentPath, string cloudPath)
    {
        // The first request creates the dialog, hooks its exit request to LogOff and shows it
        // top-most. Later requests reopen it if hidden and reload its web content.
        if (_previewDlg == null)
        {
            _previewDlg = new PreviewDlg(url, localParentPath, cloudPath);
            _previewDlg.OnExitRequest += PreviewDlg_OnExitRequest;
            _previewDlg.ShowTopMost();
        }
        else
        {
            if (_previewDlg.IsVisible == false)
            {
                _previewDlg.ShowTopMost();
            }
            _previewDlg.ReloadWebView(url, localParentPath, cloudPath);
        }
    }

    private void PreviewDlg_OnExitRequest(object sender, EventArgs e)
    {
        // The preview dialog's exit request goes through the same confirmed LogOff as the log-off
        // button.
        LogOff();
    }

    /// <summary>
    /// Resolves a local path from the shell menu to its cloud path and opens
    /// it in the preview window.
    /// </summary>
    public void ShowPreviewWithShellMenu(string path)
    {
        // Maps a shell-menu local path to its cloud path and opens it in the preview dialog.
        // Nothing happens for an empty path, a path outside any mapped drive, or when there is no
        // session.
        if (string.IsNullOrEmpty(path))
        {
            return;
        }

        // An empty result means the path is not on a mapped drive, and nothing is shown.
        string cloudPath = NeedReopenFileNotificationHelper.reopenNotification.ConvertLocalPathToServerPathResolved(path);
        if (!string.IsNullOrEmpty(cloudPath))
        {
            var shortPath = cloudPath;
            // When a long local path can be restored, its parent folder replaces the parent folder
            // of the path as given.
            var cloudParentPath = NeedReopenFileNotificationHelper.reopenNotification.RestoreShortLocalPathToLongPath(path, cloudPath);
            var localParentPath = Path.GetDirectoryName(path) ?? string.Empty;
            if (!string.IsNullOrEmpty(cloudParentPath))
            {
                localParentPath = Path.GetDirectoryName(cloudParentPath) ?? string.Empty;
            }

            LogUtil.LogInfo("[Shell menu] - Preview cloud file:" + shortPath);

            const string shareUrl = "/file/FilePreview.aspx?";
            string shareUrlAll;
            string sesID = WebDAVSystem.Instance.SessionID;
            if (!string.IsNullOrEmpty(sesID))
            {
                // Reseller builds prefer the persisted APIHost; fall back to api_host.
                var webDavHost = APIUtil.api_host;
                // Reseller builds use the stored API host when one is set; every other case uses
                // the default API host.
                if (Config.IsResellerVersion)
                {
                    webDavHost = WebDAVConfigHelper.Singleleton.GetValue("APIHost");
                    if (string.IsNullOrEmpty(webDavHost))
                    {
                        webDavHost = APIUtil.api_host;
                    }
                }

                // The preview address is the host, the preview page, the session ID and the
                // URL-encoded cloud path, in that order.
                shareUrlAll = webDavHost + shareUrl + "sesID=" + sesID + "&filePath=" + Utility.EncodingURLPath(shortPath);
                // The work function returns at once; the preview is opened in the AsyncRun
                // completion.
                AsyncUI.AsyncRun(() =>
                {
                    return true;
                }, (e) =>
                {
                    showPreviewWindow(shareUrlAll, localParentPath, shortPath);
                });
            }
        }
    }

    /// <summary>
    /// Resolves the first selected local path that maps to a cloud path and
    /// opens it in the preview window.
    /// </summary>
    /// <param name="selectedPaths">Absolute local paths of the selection.</param>
    public void ShowPreviewForLocalPaths(List<string> selectedPaths)
    {
        // Previews the first selected path that maps to a cloud path; later selections are
        // ignored.
        if (selectedPaths == null || selectedPaths.Count == 0)
        {
            return;
        }

        var cloudPath = "";
        var localParentPath = "";
        foreach (var path in selectedPaths)
        {
            // The loop stops at the first path with a cloud mapping. If none maps, cloudPath stays
            // empty and nothing is shown.
            cloudPath = NeedReopenFileNotificationHelper.reopenNotification.ConvertLocalPathToServerPathResolved(path);
            if (!string.IsNullOrEmpty(cloudPath))
            {
                string original = path;
                localParentPath = Path.GetDirectoryName(path) ?? string.Empty;
                if (string.IsNullOrEmpty(original))
                {
                    break;
                }

                localParentPath = Path.GetDirectoryName(original) ?? string.Empty;
                break;
            }
        }

        // Builds the same preview address as the shell-menu path. The parent folder here always
        // comes from the local path, with no long-path restore.
        if (!string.IsNullOrEmpty(cloudPath))
        {
            LogUtil.LogInfo($"[KeyboardPreview] - Space pressed, selected paths count={selectedPaths.Count}, cloudPath={cloudPath}");
            const string shareUrl = "/file/FilePreview.aspx?";
            string shareUrlAll;
            string sesID = WebDAVSystem.Instance.SessionID;
            if (!string.IsNullOrEmpty(sesID))
            {
                // Reseller builds prefer the persisted APIHost; fall back to api_host.
                var webDavHost = APIUtil.api_host;
                if (Config.IsResellerVersion)
                {
                    webDavHost = WebDAVConfigHelper.Singleleton.GetValue("APIHost");
                    if (string.IsNullOrEmpty(webDavHost))
                    {
                        webDavHost = APIUtil.api_host;
                    }
                }

                shareUrlAll = webDavHost + shareUrl + "sesID=" + sesID + "&filePath=" + Utility.EncodingURLPath(cloudPath);
                AsyncUI.AsyncRun(() =>
                {
                    return true;
                }, (e) =>
                {
                    showPreviewWindow(shareUrlAll, localParentPath, cloudPath);
                });
            }
        }
    }

    /// <summary>
    /// Event handler for tbUpgradeButtonDown
    /// </summary>
    private void tbUpgradeButtonDown(object sender, PointerPressedEventArgs e)
    {
        // Opens the public site in the default browser; failures are swallowed by OpenUrl.
        OpenUrl("https://www.wellano.com/");
    }

    /// <summary>
    /// Event handler for Hyperlink_Click
    /// </summary>
    private void Hyperlink_Click(object sender, PointerPressedEventArgs e)
    {
        OpenUrl(_depositNavigateUrl);
    }

    /// <summary>
    /// Event handler for Image_MouseLeftButtonUp
    /// </summary>
    private void Image_MouseLeftButtonUp(object sender, PointerPressedEventArgs e)
    {
        // Reloads account data off the UI thread, then refreshes the summary row.
        AsyncUI.AsyncRun(() =>
        {
            StaticView.vmBasicInfo?.LoadData();
            return true;
        }, (_) => { MyaccountRefresh(); });
    }

    /// <summary>
    /// Event handler for tbUpdateTips_W_MouseLeftButtonUp
    /// </summary>
    private void tbUpdateTips_W_MouseLeftButtonUp(object sender, PointerPressedEventArgs e)
    {
        // The tip is shown only after UpdateDMT has stored a download address; starting it uses
        // shell execution.
        if (!string.IsNullOrEmpty(download))
        {
            Process.Start(new ProcessStartInfo(download) { UseShellExecute = true });
        }
    }

    /// <summary>
    /// Event handler for btnLogOff_Click
    /// </summary>
    private void btnLogOff_Click(object sender, RoutedEventArgs e)
    {
        LogOff();
    }

    /// <summary>
    /// Asks for confirmation, then logs off and returns to the logon window.
    /// </summary>
    private void LogOff()
    {
        // Ignore a second LogOff while one is already showing its confirmation.
        if (_logOffInProgress)
        {
            LogUtil.LogInfo("LogOff: SKIPPED – another LogOff invocation is already in progress (tray-side de-duplication guard).");
            return;
        }
        _logOffInProgress = true;

        bool isLogoff = true;
        // Read before the confirmation dialog is shown; it decides later whether the password is
        // kept when user info is not deleted.
        bool isRemeberUserInfo = TALRORO.Common.Util.StringUtil.StrToBool(WebDAVConfigHelper.Singleleton.GetValue("IsRememberLogonInfo"));
        bool isDeleteUserInfo = true;

        // Deleting user info defaults to true and is overridden only by a stored non-empty value.
        if (!string.IsNullOrEmpty(WebDAVConfigHelper.Singleleton.GetValue("IsDeleteUserInfo")))
        {
            isDeleteUserInfo = TALRORO.Common.Util.StringUtil.StrToBool(WebDAVConfigHelper.Singleleton.GetValue("IsDeleteUserInfo"));
        }

        // The window is restored first so that the modal confirmation has a visible owner,
        // including when it is invoked from the tray.
        EnsureMainWindowVisibleForModalOwner("LogOff-before-MsgAreSureLogOff");
        // Value unwraps the dialog result. The guard is cleared on the next statement, once the
        // dialog has returned.
        isLogoff = TALRORO.DriveMapping.Control.CustomMsgBox.ShowYesOrNoAndCheckBox(string.Format(GetResString("MsgAreSureLogOff"), new object[0]), this, ResManager.GetResString("cbxDeleteUserInfo"), isDeleteUserInfo, true).Value;
        _logOffInProgress = false;

        if (isLogoff)
        {
            _closeWindow = true;

            evtCenter?.Close();

            // Autorun-on-reboot is turned off for this log-off.
            if (SetAutorunWhenReboot.IsAutoRunWhenReboot)
            {
                SetAutorunWhenReboot.IsAutoRunWhenReboot = false;
            }

            ShowLoading("Logging off proxy service...", true, null, false);
            // Worker order: stop the monitor and wait for it (15 seconds at most), unmap every
            // saved drive, send LOGOFF to the proxy, clear credentials and the session from
            // config, then log off from the server.
            AsyncUI.AsyncRun(() =>
            {
                _monitorServiceStopRequested = true;
                // The wait times out after 15 seconds, and unmapping then starts anyway.
                _monitorServiceExited.Wait(TimeSpan.FromSeconds(15));
                //Unmap every drive in the saved drive list
                List<DirInfo> xmlDriveList = XMLHelper.ReadXML(string.Empty);
                if (xmlDriveList != null)
                {
                    foreach (DirInfo drive in xmlDriveList)
                    {
                        // Drives are unmapped from the saved list, so drives known only in memory
                        // are not included.
                        drive.Unmap();
                    }
                }

                //LOGOFF
                ProxyServer.ProxyServerAction("LOGOFF");

                // Example outcomes: delete checked clears both name and password; delete unchecked
                // with remember off clears only the password; delete unchecked with remember on
                // keeps both.
                if (isDeleteUserInfo)
                {
                    WebDAVConfigHelper.Singleleton.SetValue("Password", "");
                    WebDAVConfigHelper.Singleleton.SetValue("Username", "");
                }
                else
                {
                    if (!isDeleteUserInfo && !isRemeberUserInfo)
                    {
                        WebDAVConfigHelper.Singleleton.SetValue("Password", "");
                    }
                }

                //proxy config file           
                WebDAVConfigHelper.Singleleton.SetValue("SessionID", "");
                // With the session ID cleared, WM_COPYDATA and launch-time shell commands are
                // dropped from now on.
                WebDAVConfigHelper.Singleleton.SetValue("WebDAVMapped", "");
                WebDAVConfigHelper.Singleleton.SetValue("IsAnotherLogin", "false");

                // Nulling the account view model makes the balance refresh and account reload
                // paths see no data.
                StaticView.vmBasicInfo = null;

                //logoff in WellaNo System
                ShowLoading("Logging off from WellaNo server...", true, null, false);
                // Server log-off uses the in-memory session ID of the WebDAV system singleton,
                // separate from the config value cleared above.
                APIUtil.Instance.LogOff(WebDAVSystem.Instance.SessionID);
                return true;
            }, (result) =>
            {
                // Clear the in-memory drive lists before showing the logon window.
                TALRORO.DriveMapping.ViewModel.MainWindowViewModel.GetInstance.MappedDriveList.Clear();
                // Clears the in-memory drive lists and event scans on completion, so the logon
                // window starts from empty state.
                TALRORO.DriveMapping.ViewModel.MainWindowViewModel.GetInstance.ServerDriveList.Clear();
                evtCenter?.StopScanAndClear();
                HideLoading();

                // Refresh Explorer so the unmapped drives disappear.
                FileExplorerMgr.RefreshThisPC();

                // The logon window opens before this window closes, so the process stays alive
                // after Close.
                Logon w = new Logon(false, false);
                w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                w.Show();

                // Clearing confirm-close lets OnClosing pass. Because Exit was not requested,
                // OnClosed skips Environment.Exit.
                _enableNeedConfirmClose = false;
                Close();
            });
        }
    }

    /// <summary>
    /// Event handler for btnExit_Click
    /// </summary>
    private void btnExit_Click(object sender, RoutedEventArgs e)
    {
        // The exit button runs the log-off flow; the process is ended only by the tray Exit
        // command.
        btnLogOff_Click(sender, e);
    }

    /// <summary>
    /// Event handler for btnAbout_Click
    /// </summary>
    private async void btnAbout_Click(object sender, RoutedEventArgs e)
    {
        About.Show(this);
    }

    /// <summary>
    /// Event handler for btnMinimize_Click
    /// </summary>
    private void btnMinimize_Click(object sender, RoutedEventArgs e)
    {
        // Plain minimize; the taskbar button stays, unlike HideToTray.
        WindowState = Avalonia.Controls.WindowState.Minimized;
    }

    /// <summary>Hides the main window to the system tray.</summary>
    private void HideToTray()
    {
        // Exceptions are logged and the window is left in whatever state the failing step reached.
        try
        {
            LogUtil.LogInfo("HideToTray: begin (ensure tray icon visible, minimize, remove taskbar button, then Hide)");

            // Ensure tray icon is visible
            if (_sysTaskbar != null)
            {
                // The icon exists only on Windows and macOS. Elsewhere the window is still hidden,
                // but there is no tray icon to restore it from.
                _sysTaskbar.IsVisible = true;
            }

            // Minimize first, then remove the taskbar button
            WindowState = WindowState.Minimized;

            // Minimize comes first, then the taskbar button is removed, then Hide makes the window
            // invisible.
            ShowInTaskbar = false;

            Hide();

            LogUtil.LogInfo($"HideToTray: done. WindowState={WindowState}, ShowInTaskbar={ShowInTaskbar}, IsVisible={IsVisible}");
        }
        catch (Exception ex)
        {
            LogUtil.LogError($"HideToTray exception: {ex}");
        }
    }

    /// <summary>
    /// Event handler for btnClose_Click
    /// </summary>
    private void btnClose_Click(object sender, RoutedEventArgs e)
    {
        // The window's own close button hides to the tray instead of closing.
        HideToTray();
    }

    /// <summary>
    /// Event handler for imgTitleIcon_PointerPressed
    /// </summary>
    private void imgTitleIcon_PointerPressed(object sender, PointerPressedEventArgs e)
    {
        // A left press on the title icon opens its context menu, and the press is marked handled.
        if (_imgTitleIcon?.ContextMenu != null)
        {
            _imgTitleIcon.ContextMenu.Open(_imgTitleIcon);
            e.Handled = true;
        }
    }

    /// <summary>
    /// Event handler for TitleBar_PointerPressed
    /// </summary>
    private void TitleBar_PointerPressed(object sender, PointerPressedEventArgs e)
    {
        // Drag the window when clicking on the title bar
        if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
        {
            // Only the left button starts a window drag; other buttons do nothing.
            BeginMoveDrag(e);
        }
    }

    /// <summary>
    /// Event handler for TitleBarButton_PointerPressed
    /// </summary>
    private void TitleBarButton_PointerPressed(object sender, PointerPressedEventArgs e)
    {
        // Marking the press handled stops it from reaching TitleBar_PointerPressed, so pressing a
        // title-bar button never starts a drag.
        e.Handled = true;
    }

    /// <summary>
    /// Event handler for FooterLink_Click
    /// </summary>
    private async void FooterLink_Click(object sender, RoutedEventArgs e)
    {
        if (sender is MenuItem menuItem && menuItem.Tag is string tag)
        {
            // Dispatch is by the menu item's Tag; unknown tags and non-string tags do nothing. Web
            // addresses are built from the current host.
            switch (tag)
            {
                case "TutorialVideo":
                    OpenUrl("https://" + WellaNoSystem.Instance.Host + "/help/supportvideos/video-for-win-dmt.aspx");
                    break;
                case "Introduction":
                    await Introduction.ShowAsync(this);
                    break;
                case "SoftwareManual":
                    OpenUrl("https://" + WellaNoSystem.Instance.Host + "/file/df.aspx/publish/WellaNo/WellaNoSoftware/WellaNo_WebDAV_Drive_Mapping_Manual.pdf");
                    break;
                case "AboutCloudDrive":
                    About.Show(this);
                    break;
                case "VisitWebsite":
                    OpenUrl("https://" + WellaNoSystem.Instance.Host);
                    break;
                case "CheckUpdate":
                    CheckForUpdates();
                    break;
            }
        }
    }

    /// <summary>
    /// Asks the server for the latest release and compares it with `ver`, offering the download
    /// when the server version is higher and otherwise showing the current version. A failed
    /// request shows nothing.
    /// </summary>
    private void CheckForUpdates()
    {
        ShowLoading(GetResString("UpdateCheckingForUpdates"), true, null, false);
        AsyncUI.AsyncRun(() =>
        {
            // Runs off the UI thread; the completion receives the FuncResult with the update
            // model.
            return APIUtil.Instance.APIUpdateDMT(1, "latest");
        }, (FuncResult<WebDAVUpdateModel> result) =>
        {
            HideLoading();
            if (result.Result)
            {
                try
                {
                    WebDAVUpdateModel webDAVUpdateInfo = result.ObjValue;

                    string versionStr = webDAVUpdateInfo.Version;
                    // Parsing an empty or malformed version leaves isCorrectVersion false, so no
                    // message is shown, though the check time is still recorded.
                    System.Version versionLatest = new System.Version(0, 0, 0, 0);
                    bool isCorrectVersion = false;
                    if (!string.IsNullOrEmpty(versionStr))
                    {
                        isCorrectVersion = System.Version.TryParse(versionStr, out versionLatest);
                    }

                    string message = "";
                    if (isCorrectVersion)
                    {
                        // An invalid or missing download address throws here. The catch below logs
                        // it, and neither the message nor the check time is recorded.
                        Uri updateURL = new Uri(result.ObjValue.DownloadUrl);
                        // System.Version compares field by field, major first, so a higher minor
                        // number wins whatever the build numbers are.
                        if (ver < versionLatest)
                        {
                            message = string.Format(GetResString("VersionMsg"), result.ObjValue.Version);
                            if (TALRORO.DriveMapping.Control.CustomMsgBox.ShowYesOrNo(message, this).Value)
                            {
                                string url = updateURL.AbsoluteUri;
                                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                            }
                        }
                        else
                        {
                            // Shows the current version as major.minor.build; the revision is left
                            // out.
                            message = string.Format(GetResString("VersionNum"), ver.Major + "." + ver.Minor + "." + ver.Build);
                            TALRORO.DriveMapping.Control.CustomMsgBox.Show(message, this);
                        }
                    }
                    // Recorded only after a parsed version, and only when the code above did not
                    // throw.
                    SetCheckeUpdateTime();
                }
                catch (Exception ex)
                {
                    LogUtil.LogError(ex.Message + "---" + ex.StackTrace);
                }
            }
        });
    }

    /// <summary>
    /// Stores the local time in 12-hour month/day/year form with an AM/PM marker under the current
    /// user's registry key.
    /// </summary>
    private void SetCheckeUpdateTime()
    {
        string lastCheckTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
        if (!string.IsNullOrEmpty(lastCheckTime))
        {
            RegistryHelper registry = new RegistryHelper();
            // The value name is the version text followed by "CheckedTime", so each installed
            // version keeps its own timestamp.
            registry.SetStringValue(Microsoft.Win32.Registry.CurrentUser, "SOFTWARE\\WellaNo\\CloudDrive", ver + "CheckedTime", lastCheckTime);
        }
    }

    /// <summary>
    /// Change UI Mode
    /// </summary>
    /// <param name="mode">[2]-DriveList, any other value-MapDrive</param>
    public void ChangeUI(int mode)
    {
        // Shows one view at a time. Each control is created once, cached and re-added on later
        // switches.
        _container.Children.Clear();

        if (mode == ConfigSettings.MainUIShowType.DriveList)
        {
            if (_driveListControl == null)
            {
                _driveListControl = new DriveList();
                _driveListControl.HostWindow = this;
                // The cross-link is set only at creation. The constructor creates the drive list
                // first, while `_mapDriveControl` is still null, so that link is null on it.
                _driveListControl.MapDriveControl = _mapDriveControl;
            }
            _container.Children.Add(_driveListControl);
        }
        else
        {
            if (_mapDriveControl == null)
            {
                _mapDriveControl = new MapDrive();
                _mapDriveControl.HostWindow = this;
                // A map-drive control created after the drive list receives the existing drive
                // list instance.
                _mapDriveControl.DriveListControl = _driveListControl;
            }
            _container.Children.Add(_mapDriveControl);
        }
    }

    /// <summary>
    /// Opens a URL with the shell's default handler; any failure is swallowed.
    /// </summary>
    private static void OpenUrl(string url)
    {
        try
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
        catch
        {
        }
    }

    /// <summary>
    /// Restores the window, then opens the transfer log; exceptions from either step are swallowed.
    /// </summary>
    public void ShowTransferListCommand()
    {
        try
        {
            sysTaskbar_TrayLeftMouseDown(this, EventArgs.Empty);
            OpenTransferLogWindow();
        }
        catch
        {
        }
    }

    /// <summary>
    /// Define TrayIcon for current UI (Avalonia TrayIcon)
    /// </summary>
    private void InitializeSysTaskbar()
    {
        // Runs once per window. On platforms other than Windows and macOS no tray icon is made,
        // and `_sysTaskbar` stays null.
        if (_sysTaskbar != null)
        {
            return;
        }

        // Ensure platform supports TrayIcon
        if (!OperatingSystem.IsWindows() && !OperatingSystem.IsMacOS())
        {
            return;
        }

        // The menu comes from the window resources, or is empty. The icon may be null when the
        // asset fails to load.
        _sysTaskbar = new TrayIcon()
        {
            ToolTipText = "Cloud Drive",
            IsVisible = true,
            Menu = BuildTrayMenu(),
            Icon = TryLoadTrayIcon()
        };

        // A left click restores the window through the same handler the tray commands use.
        _sysTaskbar.Clicked += sysTaskbar_TrayLeftMouseDown;

        // Add TrayIcon to TrayIcons
        _trayIcons = new TrayIcons();
        _trayIcons.Add(_sysTaskbar);

        // Set TrayIcons to Application
        if (Avalonia.Application.Current != null)
        {
            // The icon collection is attached to the application; OnClosed detaches it by setting
            // null.
            TrayIcon.SetIcons(Avalonia.Application.Current, _trayIcons);
        }
    }

    /// <summary>
    /// Rebuilds the welcome, warning and deposit controls from scratch on each call, starting from
    /// a reset state.
    /// </summary>
    private void RefreshAccountSummaryUI()
    {
        // The signed-in customer's name is preferred; the stored username is the fallback.
        var username = WebDAVSystem.Instance.CurrentCustomer?.Username;
        if (string.IsNullOrWhiteSpace(username))
        {
            username = WebDAVConfigHelper.Singleleton.GetValue("Username");
        }

        if (!string.IsNullOrEmpty(username))
        {
            // Names longer than 24 characters are cut to 24 and get "..."; a 26-letter name keeps
            // its first 24 letters.
            username = username.Length > 24 ? username.Substring(0, 24) + "..." : username;
        }

        _tbWelcome.Text = string.IsNullOrWhiteSpace(username) ? "Welcome" : $"Welcome, {username}!";
        _tbDeposit.IsVisible = false;
        _imgRefresh.IsVisible = false;
        _tbWarning.IsVisible = false;
        _tbWarning.Text = string.Empty;
        _tbDepositLink.Text = "Deposit";
        _depositNavigateUrl = "https://www.wellano.com/";

        // With no account data, or zero storage or download limits, only the reset state remains.
        var balance = StaticView.vmBasicInfo?.Balance;
        if (balance == null)
        {
            return;
        }

        if (balance.Maxspace == 0 || balance.MaxdownloadBytes == 0)
        {
            return;
        }

        var sb = new System.Text.StringBuilder();

        // A negative cash balance shows the formatted balance and points the link at the deposit
        // page.
        if (balance.CashBalance < 0)
        {
            sb.Append("Cash Balance: ");
            sb.Append(balance.FormatedCashBalance);
            _tbDeposit.IsVisible = true;
            _imgRefresh.IsVisible = true;
            _tbDepositLink.Text = "Deposit";
            _depositNavigateUrl = APIUtil.api_host
                + "/secure/autologon.aspx?sesID=" + WebDAVSystem.Instance.SessionID
                + "&gotoURL=/secure/Deposit.aspx";
        }

        // Integer percentage: 95 used of 100 gives 95 and shows the warning, while 909 of 1000
        // gives 90 and does not. The storage warning turns the link into Upgrade and replaces any
        // deposit target.
        long fileSpaceUsage = balance.Maxspace == 0 ? 0 : balance.FileSpaceUsed * 100 / balance.Maxspace;
        if (fileSpaceUsage > 90)
        {
            if (sb.Length > 0)
            {
                sb.Append("; ");
            }
            sb.Append("Storage Usage: ");
            sb.Append(fileSpaceUsage);
            sb.Append("%");
            _tbDeposit.IsVisible = true;
            _imgRefresh.IsVisible = true;
            _tbDepositLink.Text = "Upgrade";
            _depositNavigateUrl = APIUtil.api_host
                + "/secure/autologon.aspx?sesID=" + WebDAVSystem.Instance.SessionID
                + "&gotoURL=/secure/Subscribe.aspx";
        }

        // The bandwidth warning only adds text and the refresh image; it does not change the link.
        long downloadBytesUsage = balance.MaxdownloadBytes == 0 ? 0 : balance.UsedDownloadBtye * 100 / balance.MaxdownloadBytes;
        if (downloadBytesUsage > 90)
        {
            if (sb.Length > 0)
            {
                sb.Append(", ");
            }
            sb.Append("Bandwidth Usage > 90%");
            _imgRefresh.IsVisible = true;
        }

        // Segments are joined in the order cash, storage, bandwidth, for example "Cash Balance:
        // -5; Storage Usage: 95%, Bandwidth Usage > 90%".
        if (sb.Length > 0)
        {
            _tbWarning.IsVisible = true;
            var warning = sb.ToString();
            _tbWarning.Text = warning;
        }
    }

    /// <summary>
    /// Runs on the monitor thread. It asks for the stable release and, when the server's version is
    /// newer, stores its address and posts the update tip to the UI thread.
    /// </summary>
    private void UpdateDMT()
    {
        var result = APIUtil.Instance.APIUpdateDMT(0, "stable");
        if (result != null && result.Result)
        {
            try
            {
                string versionStr = result.ObjValue.Version;
                System.Version versionLatest = new System.Version(0, 0, 0, 0);
                bool isCorrectVersion = false;
                if (!string.IsNullOrEmpty(versionStr))
                {
                    isCorrectVersion = System.Version.TryParse(versionStr, out versionLatest);
                }

                if (isCorrectVersion)
                {
                    // An invalid download address throws here and is logged; nothing is stored.
                    Uri updateURL = new Uri(result.ObjValue.DownloadUrl);

                    if (ver < versionLatest)
                    {
                        // Written from the monitor thread and read by the tip click handler on the
                        // UI thread.
                        download = updateURL.AbsoluteUri;
                        Dispatcher.UIThread.Post(() =>
                        {
                            _tbUpdateTips.IsVisible = true;
                            _tbUpdateTips.Text = GetResString("NewVersionMsg");
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex.Message + "---" + ex.StackTrace);
            }
        }
    }

    /// <summary>
    /// Resolves the SysTrayMenu NativeMenu from the window's Resources and falls back
    /// to an empty NativeMenu if the resource is missing.
    /// </summary>
    private NativeMenu BuildTrayMenu()
    {
        // The resource is looked up with no theme variant.
        if (this.Resources.TryGetResource("SysTrayMenu", null, out var menuResource) && menuResource is NativeMenu resolved)
        {
            return resolved;
        }

        // Fallback: empty menu so a missing resource doesn't crash tray init.
        return new NativeMenu();
    }

    /// <summary>Loads TrayIcon.ico from the application assets.</summary>
    /// <returns>Loaded icon, or <c>null</c> when it cannot be loaded.</returns>
    private static WindowIcon TryLoadTrayIcon()
    {
        try
        {
            // Any failure, including a missing asset, returns null, and the tray icon is then
            // created without an image.
            Uri.TryCreate("avares://SharedUI/Assets/Icons/TrayIcon.ico", UriKind.Absolute, out var assetUri);
            using var stream = Avalonia.Platform.AssetLoader.Open(assetUri);
            return new WindowIcon(stream);
        }
        catch
        {
        }

        return null;
    }

    /// <summary>
    /// Restores the main window if it is hidden to the tray or minimised,
    /// before a modal dialog is shown with this window as owner.
    /// </summary>
    private void EnsureMainWindowVisibleForModalOwner(string callerName)
    {
        try
        {
            // mustRestore only decides whether the restore is logged; the restore steps below
            // always run.
            bool mustRestore = !IsVisible
                || WindowState == Avalonia.Controls.WindowState.Minimized
                || !ShowInTaskbar;
            if (mustRestore)
            {
                LogUtil.LogInfo($"EnsureMainWindowVisibleForModalOwner[{callerName}]: window was hidden/trayed " +
                                $"(IsVisible={IsVisible}, WindowState={WindowState}, ShowInTaskbar={ShowInTaskbar}); " +
                                $"restoring before showing modal dialog with owner=this.");
            }
            // The taskbar button is added back before the window is un-minimized, shown and
            // activated, mirroring the reverse of HideToTray.
            ShowInTaskbar = true;
            if (WindowState == Avalonia.Controls.WindowState.Minimized)
            {
                WindowState = Avalonia.Controls.WindowState.Normal;
            }
            Show();
            Activate();
        }
        catch (Exception ex)
        {
            LogUtil.LogError($"EnsureMainWindowVisibleForModalOwner[{callerName}]: failed to restore window: {ex}");
        }
    }

    /// <summary>
    /// Handles the tray-icon left-click event.
    /// </summary>
    private void sysTaskbar_TrayLeftMouseDown(object sender, EventArgs e)
    {
        // Shared restore step for the tray commands; any exception is swallowed so the command
        // that follows still runs.
        try
        {
            ShowInTaskbar = true; // Re-add to taskbar
            if (WindowState == Avalonia.Controls.WindowState.Minimized)
            {
                WindowState = Avalonia.Controls.WindowState.Normal;
            }
            Show();
            Activate();
        }
        catch
        {
        }
    }

    /// <summary>
    /// Handles the tray-icon SysTray_MapDrive_Click event.
    /// </summary>
    private void SysTray_MapDrive_Click(object sender, EventArgs e)
    {
        // Restores the window, then switches the content to the map-drive view.
        sysTaskbar_TrayLeftMouseDown(sender, e);
        ChangeUI(ConfigSettings.MainUIShowType.MapDrive);
    }

    /// <summary>
    /// Handles the tray-icon SysTray_TransferLog_Click event.
    /// </summary>
    private void SysTray_TransferLog_Click(object sender, EventArgs e)
    {
        // Same restore-and-open sequence as the public transfer list command.
        ShowTransferListCommand();
    }

    /// <summary>
    /// Handles the tray-icon SysTray_Search_Click event.
    /// </summary>
    private async void SysTray_Search_Click(object sender, EventArgs e)
    {
        // Restores the window first so the modal search dialog has a visible owner.
        sysTaskbar_TrayLeftMouseDown(sender, e);
        TALRORO.DriveMapping.MainUI.Search.SearchWindow w = new TALRORO.DriveMapping.MainUI.Search.SearchWindow();
        await w.ShowDialog(this);
    }

    /// <summary>
    /// Handles the tray-icon SysTray_LogOff_Click event.
    /// </summary>
    private void SysTray_LogOff_Click(object sender, EventArgs e)
    {
        // Restore the window before the confirmation dialog uses it as owner.
        EnsureMainWindowVisibleForModalOwner("SysTray_LogOff_Click");
        // A new RoutedEventArgs is passed only to satisfy the handler signature, which ignores it.
        btnLogOff_Click(sender, new RoutedEventArgs());
    }

    /// <summary>
    /// Handles the tray-icon SysTray_Advanced_Click event.
    /// </summary>
    private async void SysTray_Advanced_Click(object sender, EventArgs e)
    {
        sysTaskbar_TrayLeftMouseDown(sender, e);
        // Opens the option window at index 5, the same index a text block tagged "5" opens.
        var optionWindow = new OptionWindow(5);
        await optionWindow.ShowDialog(this);
    }

    /// <summary>
    /// Handles the tray-icon SysTray_Feedback_Click event.
    /// </summary>
    private void SysTray_Feedback_Click(object sender, EventArgs e)
    {
        // The address embeds the host and the current session ID.
        string url = string.Format("Https://{0}/mobileapp/feedback/feedback.aspx?sesID={1}&Client=DCD", WellaNoSystem.Instance.Host, WellaNoSystem.Instance.SessionID);
        OpenUrl(url);
    }

    /// <summary>
    /// Handles the tray-icon SysTray_Introduction_Click event.
    /// </summary>
    private async void SysTray_Introduction_Click(object sender, EventArgs e)
    {
        // Restores the window before awaiting the introduction dialog.
        sysTaskbar_TrayLeftMouseDown(sender, e);
        await Introduction.ShowAsync(this);
    }

    /// <summary>
    /// Handles the tray-icon SysTray_Exit_Click event.
    /// </summary>
    private void SysTray_Exit_Click(object sender, EventArgs e)
    {
        try
        {
            EnsureMainWindowVisibleForModalOwner("SysTray_Exit_Click");
            // The window is restored above so the confirmation has an owner; a null or No result
            // keeps the application running.
            bool? isExitCommand = TALRORO.DriveMapping.Control.CustomMsgBox.ShowYesOrNo(GetResString("MsgDoYouWantToExit"), this);
            if (isExitCommand.GetValueOrDefault())
            {
                // Clean up tray icon before closing
                if (_sysTaskbar != null)
                {
                    _sysTaskbar.IsVisible = false;
                }
                // Both flags are set before Close: OnClosing then lets the close proceed, and
                // OnClosed takes the exit path.
                _enableNeedConfirmClose = false;
                _appShutdownRequested = true;
                Close();
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Handles the tray-icon SyncData event.
    /// </summary>
    public void SyncData()
    {
    }

    /// <summary>
    /// Handles the tray-icon LogOffCommand event.
    /// </summary>
    public void LogOffCommand()
    {
        // Null arguments are accepted because both handlers ignore them; the sequence restores the
        // window and then runs the confirmed log-off.
        sysTaskbar_TrayLeftMouseDown(null, null);
        btnExit_Click(null, null);
    }

    /// <summary>
    /// Handles the tray-icon CloseBalloon_Click event.
    /// </summary>
    public void CloseBalloon_Click()
    {
        // Does nothing before OnLoaded has created the event center.
        if (evtCenter != null)
        {
            evtCenter.CloseBalloonWindow();
        }
    }

    /// <summary>
    /// Shows a cancellable masking box registered under a type name, so ChangeLoopDlgText and
    /// HideLoopDlg can find it later. Nothing is shown while the window is minimized.
    /// </summary>
    public void ShowLoopDlg(string msg, CancellationTokenSource cts, string typeName, bool isNeedActivate = true)
    {
        if (WindowState == Avalonia.Controls.WindowState.Minimized)
        {
            return;
        }

        if (isNeedActivate && WindowState != Avalonia.Controls.WindowState.Minimized)
        {
            Activate();
        }

        // The token source passed in is attached so the box can cancel the caller's work.
        MaskingBox mb = new MaskingBox();
        mb.Message = msg;
        mb.TokenOfCancellation = cts;
        mb.ShowWindow(null);


        // Once the window is closing, `isVisible` is false, so the box is hidden right away and
        // never registered.
        if (!isVisible)
        {
            mb.HideWindow();
        }
        else
        {
            lock (TALRORO.DriveMapping.Code.WindowBase.lockLoopDlgDict)
            {
                // Only the first box per type name is stored.
                if (!loopDlgDict.ContainsKey(typeName))
                {
                    loopDlgDict.Add(typeName, mb);
                }
            }
        }
    }

    /// <summary>
    /// Unknown type names are ignored; the lock is shared with the other loop-dialog methods.
    /// </summary>
    public void ChangeLoopDlgText(string msg, string typeName)
    {
        lock (TALRORO.DriveMapping.Code.WindowBase.lockLoopDlgDict)
        {
            MaskingBox mb = null;
            if (loopDlgDict.TryGetValue(typeName, out mb))
            {
                mb.Message = msg;
            }
        }
    }

    /// <summary>
    /// Hides the stored box and removes its name, so the name can be registered again.
    /// </summary>
    public void HideLoopDlg(string typeName)
    {
        lock (TALRORO.DriveMapping.Code.WindowBase.lockLoopDlgDict)
        {
            if (loopDlgDict.ContainsKey(typeName))
            {
                MaskingBox mb = null;
                if (loopDlgDict.TryGetValue(typeName, out mb))
                {
                    mb.HideWindow();
                }
                loopDlgDict.Remove(typeName);
            }
        }
    }

    /// <summary>
    /// Hides the tray icon; sender and arguments are not used.
    /// </summary>
    private void w_Closing(object sender, CancelEventArgs e)
    {
        if (_sysTaskbar != null)
        {
            _sysTaskbar.IsVisible = false;
        }
    }

    #endregion Private Methods

    public void ShowSearchWindow(string localPath)
    {
        // Posting to the UI thread lets any thread call this method; the search window opens as a
        // modal dialog owned by this window.
        Dispatcher.UIThread.Post(
            async () =>
            {
                SearchWindow w = new SearchWindow();
                await w.ShowDialog(this);
            });
    }
}
