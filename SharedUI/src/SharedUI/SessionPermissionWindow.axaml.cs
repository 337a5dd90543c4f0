/*
 * Runs a small always-on-top style panel at the bottom right of the screen for one remote session.
 * The panel shows the remote PC name, the permission controls and the list of local sources this
 * device shares. The constructor stores the session token and the shared layout properties.
 * Window_Loaded then wires the child controls' callbacks to private handlers, which forward each
 * event with the token ID through the public Action fields. Two System.Timers timers tick off the
 * UI thread and post their work back to it: one collapses the panel when idle, the other blinks
 * the shared-source icons. validWndIDList, guarded by _lock, tracks the shared source indexes and
 * drives the no-source warning. Closing runs ClearAll, which balances the secure-display reference
 * count taken on load and detaches every callback.
 */
using Avalonia.Controls;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System;
using System.Collections.Generic;
using System.Linq;
using BusinessLogic.WebRTC;
using TALRORO.Common.Share;
using TALRORO.Common.Util;
using Avalonia.Interactivity;
using PlatformAbstraction;
using System.Timers;
using Avalonia.Threading;
using Avalonia.Media;
using SharedUI.Controls;
using BusinessLogic.WebRTC.VideoSources;
using BusinessLogic.WebRTC.BlackHole;
using TALRORO.Common;
using SharedUI.ExtensionWindow;
using SharedUI.ViewModels;
using Avalonia.Styling;
using System.Runtime.InteropServices;

namespace SharedUI
{
    public partial class SessionPermissionWindow : Window
    {
        /// <summary>
        /// Tooltip built in SetupWindow that holds the remote PC name.
        /// </summary>
        private ToolTip remoteNameTip;
        /// <summary>
        /// properties of windows.
        /// </summary>
        private SessionPermissionWindowProperties _properties = null;

        //flag to determine whether window has been closed.
        private bool _bClose = false;

        //flag the window whether closed by remote.
        private bool _isClosedByRemote = false;

        /// <summary>
        /// valid window id
        /// </summary>
        private List<int> validWndIDList;
        
        /// <summary>
        /// lock of list.
        /// </summary>
        private readonly object _lock = new();

        /// <summary>
        /// remote name;
        /// </summary>
        private string remoteName;
         
        /// <summary>
        /// nowToken is the token given at construction and is never replaced; ClearAll compares it
        /// with the token TokenManager currently holds under the same ID. windowId is set to the
        /// same value as tokenID and is the key used for the black-hole rectangle registration.
        /// </summary>
        private Token nowToken;
        private String tokenID;
        private Permission permissionControl;
        public String windowId;

        /// <summary>
        /// callback method which is invoked when changing view fail.
        /// </summary>
        public System.Action<string> FailToChangeVideoSource;

        /// <summary>
        /// callback method which is invoked when permission updates.
        /// </summary>
        public System.Action<Permission, string> UpdatePermission;

        /// <summary>
        /// callback method which is invoked when changing source view.
        /// </summary>
        public System.Action<string/*token id*/, int /*hwnd*/, VideoSrcType /*video source type*/, string /*hwnd source name*/, Permission /*controlPermission*/> ChangeVideoSource;

        /// <summary>
        /// callback method which is invoked when sessionwindow close.
        /// </summary>
        public System.Action<string /*token id*/> OnClose;

        /// <summary>
        /// callback method which is invoked when changing call status.
        /// </summary>
        public System.Action<string /*token id*/, bool/*status*/> OnChangeCallStatus;

        /// <summary>
        /// callback method which is invoked when restore minimized hwnd.
        /// </summary>
        public System.Action<bool, int/*hwnd*/> RestoreMinimizedAction;

        // auto collapse window timer
        private System.Timers.Timer _autoCollapseWindowTimer;

        // auto play icon overlay timer
        private System.Timers.Timer _autoPlayIconOverlayTimer;

        /// <summary>
        /// window handle
        /// </summary>
        private nint? wndHandle = null;

        /// <summary>
        /// The permission window of one session (token) on this device, with the permission the
        /// viewer starts with; properties carries its layout among the other sessions' windows.
        /// </summary>
        public SessionPermissionWindow(Token token, Permission permission, SessionPermissionWindowProperties properties)
        {
            // InitializeComponent must run before anything else so that named controls such as
            // RemoteUserTextBlock exist when SetupWindow writes to them.
            InitializeComponent();
            nowToken = token;
            tokenID = token.TokenID;
            permissionControl = permission;
            _properties = properties;
            windowId = tokenID;
            validWndIDList = new List<int>();
            // Work that needs laid-out controls, the child controls' callbacks and a platform
            // handle is deferred to Loaded. The rest of setup runs here.
            Loaded += Window_Loaded;
            Closed += Window_Closed;
            Activated += OnWindowActivated;
            Deactivated += OnWindowDeactivated;
            // SetupWindow calls MoveToBottomRight, which reads _properties.LayoutAction, so
            // _properties has to be assigned above before this call.
            SetupWindow(token.RemotePcName);
        }

        /// <summary>
        /// Load-time setup runs in a fixed order. It sizes the source view from the saved
        /// properties, asks the owner's layout callback to place the window, and hooks up the child
        /// controls. It then starts both timers and marks the token's current sources as selected.
        /// For user-connected sessions it may also open secure displays and take one secure-display
        /// reference.
        /// </summary>
        private void Window_Loaded(object? sender, RoutedEventArgs e)
        {
            //control source view 
            ShowSourceView(_properties.IsExpandSourceView);

            //move to bottom right
            MoveToBottomRight();

            //initial permission control
            this.controlPermission.SetPermission(permissionControl, true);
            // These assignments route the child controls' events into this window. The window then
            // forwards them, tagged with tokenID, to the owner's Action fields.
            this.controlPermission.ChangePermission = changePermission;
            this.controlPermission.ChangeCallStatus = changeCallStatus;

           // locale share list control
            this.controlLocalShareList.SwitchSourceViewAction = SwitchSourceViewAction;
            this.controlLocalShareList.RemoveVideoSource = RemoveOldVideoSource;
            this.controlLocalShareList.RestoreMinimizedAction = RestoreMinimizedFuncation;
            this.controlLocalShareList.ChangeVideoSourceFail = ChangeVideoSourceFail;

            //initial auto collapse window timer.
            _autoCollapseWindowTimer = new System.Timers.Timer(5000);
            _autoCollapseWindowTimer.Elapsed += OnAutoCollapseTimerWindow;
            _autoCollapseWindowTimer.Start();

            //play icon overlay 
            _autoPlayIconOverlayTimer = new Timer(1000);
            _autoPlayIconOverlayTimer.Elapsed += StartPlayIconOverlayTimer;
            // Subscribing to the TokenManager singleton keeps this window reachable from it.
            // ClearAll removes the handler so a closed window is not called again.
            TokenManager.Instance.ChangeVideoSourceFromViewCallBack += ChangeVideoSourceFromViewCallBack;
            _autoPlayIconOverlayTimer.Start();

            // This runs after the share list's callbacks are set, because SetItemSelected pushes
            // the selection into that list.
            SetItemSelected();
            // wndHandle stays null when the platform gives no handle.
            wndHandle = this.TryGetPlatformHandle()?.Handle;

            // Secure displays are set up only for sessions connected by the user, and only when
            // all three input and mask settings are on.
            if (nowToken.IsConnectByUser
                && AppDataPath.Instance.Setting.DisableUserInputVisibily
                && AppDataPath.Instance.Setting.DisableUserInput
                && AppDataPath.Instance.Setting.SupportMaskDelay)
            {
                // The currently open secure display is captured before the new ones are opened, so
                // it can be closed only after its replacements exist. The first new display
                // receives the reference count as it was before this window's own increment below.
                var app = AppWindowManager.GetInstance();
                var currentSecureDisplay = app.GetOpenedSecureDisplay();
                //create new secure display
                app.OpenSecureDisplay("", nowToken.TokenID, controlLocalShareList._useInfo.SelectedHwnd, PermissionWindowsHelper.Instance.GetRefSecureDisplayCount(), OBTARIO.SharedUI.App.webRTCModel);

                //create win log on secure dispaly
                app.OpenSecureDisplay("winlogon", nowToken.TokenID, controlLocalShareList._useInfo.SelectedHwnd, 1, OBTARIO.SharedUI.App.webRTCModel);

                //close osx window from desktop to workspace secure display
                app.CloseOpenedSecureDisplay(currentSecureDisplay);

                //disable keyboard and mouse 
                KeyMouseSimulator.GetInstance().DisableUserInput(true);
            }

            //close by timer. because session renegotiation may need connect state to create secure display again.
            TokenManager.Instance.CheckIfNeedCloseSecureDisplay();
             
            // Each user-connected window takes one reference here. ClearAll gives it back in both
            // of its user-connected branches.
            if (this.nowToken.IsConnectByUser)
            {
                PermissionWindowsHelper.Instance.IncrementRefSecureDisplayCount();
            }
        }

        /// <summary>
        /// Get the token ID of this sharing window
        /// </summary>
        /// <returns>token id</returns>
        public string GetTokenID()
        {
            // Sessions not connected by the user report an empty token ID rather than their real
            // one.
            if (nowToken.IsConnectByUser == false)
                return ("");

            return this.nowToken.TokenID;
        }

        /// <summary>
        /// Get the HWND of this sharing window
        /// </summary>
        /// <returns>HWND</returns>
        public int GetSelectedHwnd()
        {
            // Likewise, sessions not connected by the user report -1 instead of the share list's
            // selected handle.
            if (nowToken.IsConnectByUser == false)
                return (-1);

            return this.controlLocalShareList._useInfo.SelectedHwnd;
        }

        //FailToChangeVideoSource
        private void ChangeVideoSourceFail()
        {
            // Forwards the share list's failure to the owner, tagged with this session's token ID.
            FailToChangeVideoSource?.Invoke(tokenID);
        }

        /// <summary>
        /// restored share host window which had been minimized.
        /// </summary>
        /// <param name="bTopmost"></param>
        /// <param name="hwnd"></param>
        private void RestoreMinimizedFuncation(bool bTopmost, int hwnd)
        {
            // The restore request is always forwarded with false as its first argument, whatever
            // bTopmost holds.
            RestoreMinimizedAction?.Invoke(false, hwnd);
        }

        private void Window_Closed(object? sender, EventArgs e)
        {
            ClearAll();
        }

        /// <summary>
        /// TokenManager raises this for every open window, so only the window whose tokenID matches
        /// acts. The type argument is not used.
        /// </summary>
        private void ChangeVideoSourceFromViewCallBack(string TokenID, int type, int index)
        {
            if (this.tokenID == TokenID)
            {
                this.controlLocalShareList.ChangeScreenIndex(index);
            }
        }

        public void ChangeVideosourceFromView(int index)
        {
            this.controlLocalShareList.ChangeScreenIndex(index);
        }

        private void SetItemSelected()
        {
            // Each source overwrites _useInfo, so after the loop the last source in VideoSources
            // is the one recorded as selected. Every source is still marked in the list and
            // registered with ExtendingWindowManager under this token.
            foreach (var source in this.nowToken.VideoSources)
            {
                controlLocalShareList._useInfo.videoScrType = source.VideoSourceType;
                controlLocalShareList._useInfo.SelectedHwnd = source.VideoSrcIndex;

                controlLocalShareList.SetItemSelectedAferInitData(source.VideoSourceType, source.VideoSrcIndex);
                ExtendingWindowManager.Instance.AddShareToken(source.VideoSrcIndex, tokenID, nowToken.RemotePcName);
            }

        }
        /// <summary>
        /// remote event handler.
        /// </summary>
        private void RemoveEventHandler()
        {
            // Nulling the owner callbacks means late timer ticks or child events after close reach
            // nobody. StartPlayIconOverlayTimer checks ChangeVideoSource for exactly this.
            // LayoutAction lives on the properties object, so clearing it affects anything else
            // holding the same object.
            RestoreMinimizedAction = null;
            UpdatePermission = null;
            ChangeVideoSource = null;
            OnClose = null;
            OnChangeCallStatus = null;
            if(_properties != null) {
                _properties.LayoutAction = null;
            }
        }

        /// <summary>
        /// 接收來自 ExtensionWindow 的命令
        /// </summary>
        /// <param name="data"></param>
        public void ReceivedExtensionWindowData(ExtensionAndMainWindowCommunicationData data)
        {
            // Null data and any command type other than these two are ignored.
            if (data != null)
            {
                if (data.Type == ExtensionAndMainWindowCommunicationData.Extension_Manage_Type.ShareAppType)
                {
                    this.controlLocalShareList.ReceivedExtensionWindowData(data);
                }
                else if (data.Type == ExtensionAndMainWindowCommunicationData.Extension_Manage_Type.DisconnectionType)
                {
                    OnClose?.Invoke(tokenID);
                }
            }
        }

        /// <summary>
        /// clear all handler.
        /// </summary>
        private void ClearAll()
        {
            // Teardown on close, with three parts. First, the secure-display reference taken in
            // Window_Loaded is given back. Second, the timers and the TokenManager subscription
            // are dropped. Third, the source converter, the extending-window entry and the child
            // controls are cleared, and the owner callbacks are nulled last.
            Token targetToken = TokenManager.Instance.GetTokenID(tokenID);
            
            LogUtil.LogInfo("start to ClearAll.");

            //secure display
            if (targetToken != null && targetToken.TokenID != nowToken.TokenID)
            {
                if (this.nowToken.IsConnectByUser)
                {
                    // The reference is released before the count is tested below. So when this was
                    // the last user-connected window, the count reads 0 at that point.
                    PermissionWindowsHelper.Instance.DecrementRefSecureDisplayCount();
                }

                //1. re-connect(targetToken != null && targetToken.TokenID != netToken.TokenID). Do nothing. because session always close secure display.then new secure display is created for another session.
                // event. the new session even determines whether to create new secure display.
                if (this.nowToken.IsConnectByUser && PermissionWindowsHelper.Instance.GetRefSecureDisplayCount() == 0)
                {
                    // When IsClosedBySessionChange is set, the secure display is left open. User
                    // input is still re-enabled below in both cases.
                    if (!PermissionWindowsHelper.Instance.IsClosedBySessionChange)
                    {
                        //close secure display.
                        AppWindowManager.GetInstance().CloseSecureDisplay();
                        PermissionWindowsHelper.Instance.SetCreatedSecureDisplay(false);
                    }

                    KeyMouseSimulator.GetInstance().DisableUserInput(false);
                }

                // The OS screen is locked only when the last user-connected window goes away by a
                // local close (not a remote one) and LockScreen is on.
                if (this.nowToken.IsConnectByUser 
                    && AppDataPath.Instance.Setting.LockScreen
                    && AppDataPath.Instance.Setting.SupportMaskDelay 
                    && !_isClosedByRemote
                    && PermissionWindowsHelper.Instance.GetRefSecureDisplayCount() == 0)
                {
                    AppWindowManager.GetInstance().LockOSScreen();
                }
            }
            else if (this.nowToken.IsConnectByUser)
            {
                //close by timer. because session renegotiation may need connect state to create secure display again.
                TokenManager.Instance.CheckIfNeedCloseSecureDisplay();

                // This branch also runs when TokenManager no longer holds a token for this ID.
                PermissionWindowsHelper.Instance.DecrementRefSecureDisplayCount();
            }

            // The timers are stopped before the child controls are cleared, so a tick queued
            // afterwards does not touch cleared state.
            ClearTimer();

            // This unsubscribes the handler added in Window_Loaded.
            TokenManager.Instance.ChangeVideoSourceFromViewCallBack -= ChangeVideoSourceFromViewCallBack;

            // clear SourceViewConverter
            SourceViewDynamicConverterManager.UnRegisterConverter(tokenID);

            // remote extending share token
            ExtendingWindowManager.Instance.RemoteShareToken(0, tokenID);

            //update
            this.controlLocalShareList.UpdateConnectionStatus(validWndIDList, false);

            //cleaa all
            this.controlLocalShareList.ClearAll();
            // RemoveEventHandler runs after the share list update above, so nothing that update
            // triggers can reach the owner's callbacks.
            this.RemoveEventHandler();
            // The permission control is cleared last, after every callback into this window has
            // been dropped.
            this.controlPermission.ClearAll();
        }

        /// <summary>
        /// close window.
        /// </summary>
        /// <param name="isClosedByRemote"></param>
        public void CloseWindow(bool isClosedByRemote)
        {
            // Both flags are set before Close. Close raises Closed and therefore ClearAll, which
            // reads _isClosedByRemote. _bClose makes later timer ticks and timer resets do
            // nothing.
            _isClosedByRemote = isClosedByRemote;
            _bClose = true;
            Close();
        }

        /// <summary>
        /// clear timer.
        /// </summary>
        private void ClearTimer()
        {
            // The timers are created only in Window_Loaded, so either may still be null here. This
            // also runs from the finalizer.
            if (_autoCollapseWindowTimer != null)
            {
                _autoCollapseWindowTimer.Stop();
                _autoCollapseWindowTimer.Dispose();
            }

            if (_autoPlayIconOverlayTimer != null)
            {
                _autoPlayIconOverlayTimer.Stop();
                _autoPlayIconOverlayTimer.Dispose();
            }
        }

        /// <summary>
        /// set valid window id list.
        /// </summary>
        private void SetupValidWndIDList()
        {
            // The list is rebuilt from the token given at construction, not from TokenManager's
            // current token. The no-source message is always hidden afterwards, even when no
            // source was added. Errors are logged, not thrown.
            try {
                lock (_lock)
                {
                    validWndIDList.Clear();
                    if (this.nowToken != null && this.nowToken.TokenID != null)
                    {
                        this.remoteName = this.nowToken.RemotePcName;
                        foreach (VideoSource source in this.nowToken.VideoSources)
                        {
                            LogUtil.LogInfo($"[PermissionWnd] - {tokenID} add {source.VideoSrcIndex}");
                            validWndIDList.Add(source.VideoSrcIndex);
                        }
                    }
                    ShowNoSourceViewMessage(false);
                }
            } catch (Exception e) {
                LogUtil.LogError(e);
            }
        }

        /// <summary>
        /// get removed hwnd.
        /// </summary>
        /// <returns></returns>
        private int GetRemovedHwnd()
        {
            // Returns the first tracked index, or -1 when the list is empty.
            try
            {
                foreach (int hwnd in validWndIDList)
                {
                    return hwnd;
                }
            }
            catch (Exception e)
            {
                LogUtil.LogError(e);
            }

            return -1;
        }

        /// <summary>
        /// update valid widnow id list.
        /// </summary>
        private void UpdateValidWndIDList(int oldHnwd, bool bCheckCount = false)
        {
            // The list is rebuilt from the token TokenManager currently holds for this ID. Each
            // source index is also pushed to the converter manager as a SourceViewUIStatus with
            // only Hwnd set. The warning is shown only when bCheckCount is true and the rebuilt
            // list is empty. In every other case it is hidden, even for an empty list.
            try
            {
                lock (_lock)
                {
                    validWndIDList.Clear();
                    Token targetToken = TokenManager.Instance.GetTokenID(tokenID);
                    if (targetToken != null && targetToken.TokenID != null)
                    {
                        this.remoteName = targetToken.RemotePcName;
                         
                        foreach (VideoSource source in targetToken.VideoSources)
                        {
                            LogUtil.LogInfo($"[PermissionWnd] - {tokenID} update {source.VideoSrcIndex}");
                            validWndIDList.Add(source.VideoSrcIndex);

                            //remove old
                            SourceViewUIStatus data = new();
                            data.Hwnd = source.VideoSrcIndex;
                            SourceViewDynamicConverterManager.UpdateConverter(tokenID, data);
                        }
                    }

                    if (bCheckCount && (validWndIDList.Count() == 0)) {
                         // -1 marks that no source is selected.
                         _properties.selectWindowIndex = -1;

                        ShowNoSourceViewMessage(true);

                        // The visibility change is queued on the UI thread. It therefore runs
                        // after the lock is released, whichever thread called this method.
                        Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            WarningButton.IsVisible = true;
                        });
                    }
                    else
                    {
                        ShowNoSourceViewMessage(false);

                        Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            WarningButton.IsVisible = false;
                        });
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.LogError(e);
            }
        }

        /// <summary>
        /// Remove the specified HWND information
        /// </summary>
        /// <param name="deleteHwnd"></param>
        public void RemoveInvalidHwnd(int deleteHwnd)
        {
            // Builds a filtered copy of the list. Every entry equal to deleteHwnd is dropped, so
            // [10, 20, 10] with 10 becomes [20]. The list is replaced only when a match was found.
            // The empty check below runs even when nothing matched, so an already empty list still
            // raises the warning.
            lock (_lock)
            {
                bool bFound = false;
                List<int> validList = new List<int>();
                foreach (int hwnd in validWndIDList)
                {
                    //remove invalid hnwd
                    if (hwnd != deleteHwnd)
                    {
                        validList.Add (hwnd);
                    }
                    else
                    {
                        LogUtil.LogInfo($"[PermissionWnd] - token:{tokenID} remove hwnd:{deleteHwnd}");
                        bFound = true;
                    }
                }

                if (bFound)
                {
                    validWndIDList = new List<int>();

                    foreach(int remainningHwnd in validList)
                    {
                        validWndIDList.Add(remainningHwnd);
                    }
                }

                if (validWndIDList.Count() == 0)
                {
                    _properties.selectWindowIndex = -1;

                    ShowNoSourceViewMessage (true);

                    Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        WarningButton.IsVisible = true;
                    });
                }
            }
        }

        /// <summary>
        /// Obtain a copy of all currently shared hwnds
        /// </summary>
        /// <returns></returns>
        private List<int> GetCurrentValidWndList()
        {
            // The copy is taken under the lock, so callers can iterate it while other threads
            // rebuild validWndIDList.
            List<int> currentValidList = new List<int>();

            lock (_lock)
            {
                currentValidList.AddRange(validWndIDList);
            }
            
            return currentValidList;
        }

        /// <summary>
        /// destructor.
        /// </summary>
        ~SessionPermissionWindow()
        {
            // The finalizer stops and disposes the timers, as ClearAll does on close.
            ClearTimer();
        }

        /// <summary>
        /// handler of timer.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnAutoCollapseTimerWindow(object sender, ElapsedEventArgs e)
        {
            // Elapsed fires on a thread-pool thread, so the collapse is posted to the UI thread.
            // ExpandWholeWindow stops this timer, so each reset produces at most one collapse.
            Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
            {
                LogUtil.LogInfo("[PermissionWnd] - Automatically collapse UI windows on a timer");
                ExpandWholeWindow(false);
            });
        }

        /// <summary>
        /// start icon overlay timer.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StartPlayIconOverlayTimer(object sender, ElapsedEventArgs e)
        {
            Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
            {
                try
                {
                    // The tick is skipped while the share list's _bRefresh flag is set.
                    if (controlLocalShareList._bRefresh)
                    {
                        return;
                    }

                    // ChangeVideoSource is nulled by RemoveEventHandler, so the blinking stops
                    // once ClearAll has run or the window is marked closed.
                    if (ChangeVideoSource != null && _bClose == false )
                    {
                        if (wndHandle != null)
                        {
                            int handle = (int)wndHandle;
                        }

                        // The state is flipped first, and then the new state is applied to a
                        // locked copy of the tracked indexes.
                        _properties.PlayIconOverlay = !_properties.PlayIconOverlay;
                        this.controlLocalShareList.UpdateConnectionStatus(GetCurrentValidWndList(), _properties.PlayIconOverlay);
                    }
                }
                catch (Exception exception)
                {
                    LogUtil.LogError(exception);
                }
            });
        }

        /// <summary>
        /// move to bottom right.
        /// </summary>
        private void MoveToBottomRight()
        {
            // Placement is delegated to the owner's layout callback. NeedAddWindow is handed over
            // once and then cleared, so only the first call after it is set carries true.
            if (_properties.LayoutAction != null) 
            {
                _properties.LayoutAction?.Invoke(tokenID, _properties.expandSessionWindowType, this, _properties.NeedAddWindow);
                _properties.NeedAddWindow = false;
            }
        }

        /// <summary>
        /// default position.
        /// </summary>
        private void DefaultPosition()
        {
            // WorkingArea is in physical pixels while Width and Height are in device-independent
            // units, so the size is scaled before subtracting; a non-positive Scaling leaves it
            // unscaled. Example: area 1920x1040 at (0,0), Width 468, Height 84 and Scaling 1.5
            // give 702x126, so x = 1218. With space 86 and YIndex 1, y = 1040 - 126 - 129 = 785.
            Avalonia.Platform.Screen primaryScreen = Screens.Primary;
            if (primaryScreen != null)
            {
                var displayBounds = primaryScreen.WorkingArea;
                double windowWidth = Width;
                if (primaryScreen.Scaling > 0)
                {
                    windowWidth = Width * primaryScreen.Scaling;
                }

                double windowHeight = Height;
                if (primaryScreen.Scaling > 0)
                {
                    windowHeight = Height * primaryScreen.Scaling;
                }

                //move to right bottom
                int x = (int)(displayBounds.Width - windowWidth + displayBounds.X);
                // Each window is lifted by space scaled pixels per YIndex step, which stacks the
                // session windows upward from the corner.
                int y = (int)(displayBounds.Height - windowHeight + displayBounds.Y - _properties.space * primaryScreen.Scaling * _properties.YIndex);
                Position = new Avalonia.PixelPoint(x, y);
            }
        }

        /// <summary>
        /// While the window is active, its scaled rectangle and the primary screen's size are
        /// registered with BlackHoleRectsManager under windowId. Deactivation removes the entry.
        /// </summary>
        private void OnWindowActivated(object? sender, EventArgs e)
        {
            Avalonia.Platform.Screen primaryScreen = Screens.Primary;
            double windowWidth = Width;
            double windowHeight = Height;
            if (primaryScreen != null)
            {
                if (primaryScreen.Scaling > 0)
                {
                    windowWidth = Width * primaryScreen.Scaling;
                }
                if (primaryScreen.Scaling > 0)
                {
                    windowHeight = Height * primaryScreen.Scaling;
                }
            }

            BlackHoleRect blackHoleRect = new BlackHoleRect(Position.X, Position.Y, windowWidth, windowHeight, primaryScreen.Bounds.Width, primaryScreen.Bounds.Height);
            BlackHoleRectsManager.Instance.registerBlackHoleRect(windowId, blackHoleRect);
        }

        private void OnWindowDeactivated(object? sender, EventArgs e)
        {
            BlackHoleRectsManager.Instance.unRegisterBlackHoleRect(windowId);
        }

        /// <summary>
        /// update UI when permission controls changes.
        /// </summary>
        /// <param name="permission"></param>
        private void changePermission(Permission permission)
        {
            // Forwards the permission control's change to the owner, tagged with tokenID.
            if (UpdatePermission != null)
            {
                UpdatePermission(permission, tokenID);
            }
        }

        /// <summary>
        /// update UI when callstatus changes.
        /// </summary>
        /// <param name="status"></param>
        private void changeCallStatus(bool status)
        {
            // Forwards the call status change to the owner, tagged with tokenID.
            if (OnChangeCallStatus != null)
            {
                OnChangeCallStatus(tokenID, status);
            }
        }

        /// <summary>
        /// change state.
        /// </summary>
        /// <param name="status"></param>
        public void ChangeMicStatus(bool status)
        {
            // The call-duration display runs only while the mic status is on. Turning the status
            // off stops it.
            this.controlPermission.ChangeMicStatus(status);
            if (status)
            {
                this.controlPermission.StartUpdateCallDuration();
            }
            else
            {
                this.controlPermission.StopUpdateCallDuration();
            }
        }

        /// <summary>
        /// click handler.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="re"></param>
        protected void btnShowList_Click(object sender, RoutedEventArgs re)
        {
        }

        /// <summary>
        /// disconnect.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="re"></param>
        protected void btnClose_Click(object sender, RoutedEventArgs re)
        {
            // Only presses coming from a Button are handled.
            if (sender is Button)
            {
                LogUtil.LogInfo("[User action]: user to click close button to close connection. tokenID= " + tokenID);

                // Closing clears OnClose, so the handler is taken first.
                var onClose = OnClose;
                //if ios device, the ios webview server will close eyeware session .
                if (OBTARIO.SharedUI.App.webRTCModel.IsContain(tokenID) == false)
                {
                    // When webRTCModel still contains this token, the window is not closed here.
                    // The captured handler is still invoked below in both cases.
                    Close();
                }

                onClose?.Invoke(tokenID);
            }
        }

        /// <summary>
        /// hide handler.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="re"></param>
        protected void btnHide_Click(object sender, RoutedEventArgs re)
        {
            if (sender is Button)
            {
                // ExpandWholeWindow(true) sets the content to ">>", so ">>" means the panel is
                // expanded and this click collapses it.
                if (this.HideAndShowButton.Content == ">>")
                {
                    ExpandWholeWindow(false);
                }
                else
                {
                    ExpandWholeWindow(true);
                }
            }
        }

        protected void btnShowSourceView_Click(object sender, RoutedEventArgs re)
        {
            if (sender is Button)
            {
                // IsManuallyHideSourceView records whether the user hid the source list. Opening
                // the list clears the flag. Closing it toggles the flag, so closing from false
                // sets it to true. ExpandWholeWindow(true) then keeps the list closed.
                if (_properties.IsExpandSourceView == false)
                {
                    //need expand source view
                    _properties.IsManuallyHideSourceView = false;
                }
                else
                {
                    //need collapse source view
                    _properties.IsManuallyHideSourceView = !_properties.IsManuallyHideSourceView;
                }

                _properties.IsExpandSourceView = !_properties.IsExpandSourceView;
                // Any click here restarts the idle countdown at 10 s.
                ResetAutoCollapseWindowTimer();

                ExpandSourceView(_properties.IsExpandSourceView);
            }
        }

        /// <summary>
        /// collapse/expand window.
        /// </summary>
        /// <param name="bExpand"></param>
        private void ExpandWholeWindow(bool bExpand)
        {
            // The collapse timer is stopped first. The expand branch restarts it with 10 s, and
            // the collapse branch leaves it stopped until the pointer leaves the panel or the
            // panel is expanded again.
            LogUtil.LogInfo("[PermissionWnd] - Stop the collapsing UI window timer in the extension function.");
            // Stop the collapsing UI window timer in the extension function. 
            _autoCollapseWindowTimer.Stop();
            if (bExpand)
            {
                Background = Brushes.White;
                this.HideAndShowButton.Content = ">>";

                ShowPermissionButtonsControls(true);
                this.WindowBorderName.BorderThickness = new Avalonia.Thickness(1);
                this.GridGroupPermission.Margin = new Avalonia.Thickness(0, 4, 0, 4);
                this.HideAndShowButtonGrid.Background = Brushes.White;
                this.HideAndShowButton.Margin = new Avalonia.Thickness(8, 0, 0, 0);
                this.HideAndShowButton.Height = 50;
                this.HideAndShowButton.Width = 35;
                this.WarningButton.Margin = new Avalonia.Thickness(0, 0, 0, 0);
                this.HideAndShowButton.Padding = new Avalonia.Thickness(4, 4, 4, 4);
                ToolTip.SetTip(this.HideAndShowButton, null);
                // ShowSourceView(false) first sets a compact height. The visibility check below
                // then recomputes both height and space. If the user had not hidden the source
                // list, ExpandSourceView(true) grows the window to 468x405.
                ShowSourceView(false);

                _properties.expandSessionWindowType = ExpandSessionWindowType.enum_ExpandPermissionControl;

                RemotUserGrid.IsVisible = true;
                TitleBolderLine.IsVisible = true;

                if (validWndIDList.Count() == 0)
                {
                    NoSourceBorder.IsVisible = true;
                }
                else
                {
                    NoSourceBorder.IsVisible = false;
                }

                if (NoSourceBorder.IsVisible)
                {
                    // space is the window height plus a 2-unit gap. The layout uses it as the
                    // vertical step between stacked windows.
                    _properties.space = 104 + 2;
                    Height = 104;
                }
                else
                {
                    _properties.space = 84 + 2;
                    Height = 84;
                }

                ResetAutoCollapseWindowTimer();

                if (_properties.IsManuallyHideSourceView == false)
                {
                    ExpandSourceView(true);
                }
                else
                {
                    MoveToBottomRight();
                }
            }
            else
            {
                // Collapsed mode shrinks to a 35x35 button with a transparent background and a
                // 37-unit step. It also marks the source view as not expanded.
                Background = Brushes.Transparent;
                this._properties.IsExpandSourceView = false;
                this.HideAndShowButton.Content = "<<";

                 ShowPermissionButtonsControls(false);
                this.WindowBorderName.BorderThickness = new Avalonia.Thickness(0);
                this.WindowBorderName.Background = Brushes.Transparent;
                this.HideAndShowButtonGrid.Background = Brushes.Transparent;
                this.GridGroupPermission.Margin = new Avalonia.Thickness(0);
                this.HideAndShowButton.Margin = new Avalonia.Thickness(0, 0, 0, 0);
                this.HideAndShowButton.Height = 37;
                this.HideAndShowButton.Width = 37;
                this.WarningButton.Margin = new Avalonia.Thickness(0, 0, 3, 0);
                this.HideAndShowButton.CornerRadius = new Avalonia.CornerRadius(0);
                this.HideAndShowButton.Padding = new Avalonia.Thickness(0, 0, 0, 0);

                RemotUserGrid.IsVisible = false;
                TitleBolderLine.IsVisible = false;
                NoSourceBorder.IsVisible = false;

                Width = 35;
               Height = 35;
                _properties.space = 37;
                _properties.expandSessionWindowType = ExpandSessionWindowType.enum_CollapsePermissionControl;

                MoveToBottomRight();
            }
        }

        /// <summary>
        /// control the visiable state of permissoin control group.
        /// </summary>
        /// <param name="bShow"></param>
        private void ShowPermissionButtonsControls(bool bShow)
        {
            // sourceview
            TitleTextBlockBorder.IsVisible = bShow;
            // The source list and the permission buttons are shown or hidden together.
            ControlLocalShareListBorder.IsVisible = bShow;

            // controls
            ControlPermissionGrid.IsVisible = bShow;
            sourceViewButton.IsVisible = bShow;
            disconnectButton.IsVisible = bShow;
        }

        /// <summary>
        /// Add "..." to long name string
        /// Ex. abcdefg hijklmno ==> abc... no
        /// </summary>
        /// <param name="text">The string that needs to be processed</param>
        /// <param name="maxWidth">The maximum range you can use</param>
        /// <param name="fontSize">The font size of the text</param>
        /// <returns></returns>
        private string AddMiddleEllipsis(string text, double maxWidth, int fontSize = 16)
        {
            // Text under 10 characters, or a non-positive width, is returned unchanged. Otherwise
            // maxWidth / fontSize characters are kept from each end. Example: 26 letters a..z with
            // maxWidth 160 and fontSize 16 keep 10 per side, giving "abcdefghij...qrstuvwxyz".
            if (text.Length < 10 || maxWidth <= 0)
            {
                return text;
            }

            // 可以顯示的文字數量
            int totalCanLength = (int)maxWidth / fontSize;
            int totalBeforeLength = totalCanLength;
            int totalAfterLength = totalCanLength;

            // When the two kept ends would cover the whole text, as with 20 or fewer characters in
            // the example above, no ellipsis is added.
            if (totalCanLength * 2 >= text.Length)
            {
                return text;
            }

            // 顯示在前半部的文字
            string beforeText = text.Substring(0, totalBeforeLength);
            // 顯示在後半部的文字
            string afterText = text.Substring(text.Length - totalAfterLength);
            // 顯示的完整文字
            string result = beforeText + "..." + afterText;

            return result;
        }
        /// <summary>
        /// change to another share source.
        /// </summary>
        private void SwitchSourceViewAction(int newHwnd, VideoSrcType videoType, string shareName, int oldHwnd, int selectedIndex)
        {
            // Does nothing once the owner callbacks have been cleared. Otherwise it clears the
            // icon overlay, switches or drops the source, refreshes the tracked indexes and
            // records the new selection in the properties.
            if (ChangeVideoSource != null)
            {
                LogUtil.LogInfo($"[PermissionWnd] change source view, new hwnd:{newHwnd}, old hwnd:{oldHwnd}");

                bool bHwndClosed = false;

                // Clears the blink overlay on the current indexes before the list is rebuilt.
                this.controlLocalShareList.UpdateConnectionStatus(validWndIDList, false);

                AppWindowManager appManager = AppWindowManager.GetInstance();

                if (videoType == VideoSrcType.HWND) {
                    // An HWND source whose window is no longer visible is not switched to. The old
                    // source is removed from TokenManager, the list shows no selection, and
                    // bHwndClosed makes the list rebuild raise the no-source warning if nothing is
                    // left.
                    if (appManager.IsVisible(new IntPtr(newHwnd)) == false) {
                        LogUtil.LogInfo($"[PermissionWnd] change source view, new hwnd:{newHwnd} is closed");
                        TokenManager.Instance.RemoveOldVideoSource(tokenID, videoType, oldHwnd);
                        controlLocalShareList.UpdateNoSourceViewSelected(videoType, newHwnd);
                        bHwndClosed = true;
                    }
                    else {
                        ChangeVideoSource(this.tokenID, newHwnd, videoType, shareName, permissionControl);
                    }
                }
                else {
                    // Non-HWND sources are always forwarded. On macOS, with the same input and
                    // mask settings as at load, a secure display is also opened with a count of 1.
                    ChangeVideoSource(this.tokenID, newHwnd, videoType, shareName, permissionControl);

                    //open new isolate secure display.
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX) && nowToken.IsConnectByUser
                            && AppDataPath.Instance.Setting.DisableUserInputVisibily
                            && AppDataPath.Instance.Setting.DisableUserInput
                            && AppDataPath.Instance.Setting.SupportMaskDelay)
                    {
                        appManager.OpenSecureDisplay("", this.tokenID, newHwnd, 1, OBTARIO.SharedUI.App.webRTCModel);
                    }
                }

                // The restore buttons are reset only when the new window is visible and not
                // minimized.
                if (appManager.IsVisible(new IntPtr(newHwnd)) && appManager.IsMinimized(new IntPtr(newHwnd)) == false)
                {
                    controlLocalShareList.ResetAllRestoreButtons();
                }

                //update new list
                UpdateValidWndIDList(oldHwnd, bHwndClosed);


                // The type and index are stored after the list rebuild, which may have set
                // selectWindowIndex to -1. This line overwrites that value.
                _properties.videoSrcType = videoType;
                _properties.selectWindowIndex = selectedIndex;
            }
        }

        /// <summary>
        /// remove event when video source does not exist.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="videoType"></param>
        public void RemoveOldVideoSource(int index, VideoSrcType videoType)
        {
            // Removes the source from TokenManager under this session's token.
            TokenManager.Instance.RemoveOldVideoSource(tokenID, videoType, index);
        }

        private void SetupWindow(string name)
        {
            // Fixed-size window whose client area extends into the title bar. The remote name is
            // shown as given.
            this.CanResize = false;
            this.ExtendClientAreaToDecorationsHint = true;
            this.ExtendClientAreaTitleBarHeightHint = -1;

            this.RemoteUserTextBlock.Text = name;
            this.remoteNameTip = new ToolTip() { Content = name};
            MoveToBottomRight();
        }

        /// <summary>
        /// Does nothing after CloseWindow or before Window_Loaded creates the timer. Stopping
        /// before setting Interval restarts the countdown from zero. Errors are logged, not thrown.
        /// </summary>
        private void ResetAutoCollapseWindowTimer(int newIntervalInMilliseconds = 10000)
        {
            try
            {
                if (_bClose == false && _autoCollapseWindowTimer != null)
                {
                    LogUtil.LogInfo("[PermissionWnd] - Reset the collapsed UI window timer");
                    _autoCollapseWindowTimer.Stop();
                    _autoCollapseWindowTimer.Interval = newIntervalInMilliseconds;
                    _autoCollapseWindowTimer.Start();
                }
            }
            catch (Exception e)
            {
                LogUtil.LogError(e);
            }
        }

        /// <summary>
        /// show/hide source view.
        /// </summary>
        /// <param name="bShow"></param>
        private void ShowSourceView(bool bShow)
        {
            // Expanded, the source list shows at 468x405. Collapsed, the window keeps the 468
            // width and uses the 84 or 104 compact height chosen by the no-source border, with
            // space set to that height plus 2.
            this.TitleTextBlockBorder.IsVisible = bShow;
            this.ControlLocalShareListBorder.IsVisible = bShow;

            _properties.IsExpandSourceView = bShow;

            if (bShow)
            {
                this.Width = 468;
                this.Height = 405;

                _properties.expandSessionWindowType = ExpandSessionWindowType.enum_ExpandSourceView;
            }
            else
            {
                _properties.expandSessionWindowType = ExpandSessionWindowType.enum_CollapseSourceView;

                this.Width = 468;

                if (NoSourceBorder.IsVisible)
                {
                    _properties.space = 104 + 2;
                    Height = 104;
                }
                else
                {
                    _properties.space = 84 + 2;
                    Height = 84;
                }
            }
        }

        /// <summary>
        /// expand/collapse sourceview window.
        /// </summary>
        /// <param name="bExpand"></param>
        public void ExpandSourceView(bool bExpand)
        {
            // Resizes first so the owner's layout callback sees the new size and expand type.
            ShowSourceView(bExpand);
            MoveToBottomRight();
        }

        /// <summary>
        /// update UI propeties.
        /// </summary>
        /// <param name="properties"></param>
        public void UpdateProperties(SessionPermissionWindowProperties properties)
        {
            // Only the reference is replaced. Later reads, including layout and timer ticks, use
            // the new object.
            _properties = properties;
        }

        /// <summary>
        /// auto to position.
        /// </summary>
        /// <param name="moveSpace"></param>
        public void AutoLayout(int moveSpace)
        {
            // Same placement as DefaultPosition, but the caller gives the upward offset. moveSpace
            // is in device-independent units and is scaled, so 86 at Scaling 2 lifts the window by
            // 172 pixels.
            Avalonia.Platform.Screen primaryScreen = Screens.Primary;
            if (primaryScreen != null)
            {
                var displayBounds = primaryScreen.WorkingArea;
                double windowWidth = Width;
                if (primaryScreen.Scaling > 0)
                {
                    windowWidth = Width * primaryScreen.Scaling;
                }

                double windowHeight = Height;
                if (primaryScreen.Scaling > 0)
                {
                    windowHeight = Height * primaryScreen.Scaling;
                }

                //move to right bottom
                int x = (int)(displayBounds.Width - windowWidth + displayBounds.X);
                int y = (int)(displayBounds.Height - windowHeight + displayBounds.Y - moveSpace * primaryScreen.Scaling);
                Position = new Avalonia.PixelPoint(x, y);
            }
        }

        /// <summary>
        /// get expand type.
        /// </summary>
        /// <returns></returns>
        public ExpandSessionWindowType GetExpandType()
        {
            // The expand type is kept current by ShowSourceView and ExpandWholeWindow.
            return _properties.expandSessionWindowType;
        }

        private void BorderBoxControl_PointerEntered(object sender, Avalonia.Input.PointerEventArgs e)
        {
            // While the pointer is over the panel, auto-collapse is held off. Leaving restarts the
            // 10 s countdown.
            if (_autoCollapseWindowTimer != null)
            {
                LogUtil.LogInfo("[PermissionWnd] - Stop collapsed UI window timer by entry point");
                _autoCollapseWindowTimer.Stop();
            }
        }

        private void BorderBoxControl_PointerExited(object sender, Avalonia.Input.PointerEventArgs e)
        {
            ResetAutoCollapseWindowTimer();
        }

        /// <summary>
        /// Sets the warning button's visibility and then the no-source message to the same state.
        /// </summary>
        private void ShowNoSourceViewMessageAction(bool bShow)
        {
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                WarningButton.IsVisible = bShow;
            });

            ShowNoSourceViewMessage(bShow);
        }

        /// <summary>
        /// show/hide no aources view.
        /// </summary>
        /// <param name="bShow"></param>
        private void ShowNoSourceViewMessage(bool bShow)
        {
            // Two UI-thread actions are queued. The first grows a compact, non-collapsed window to
            // 104 with space 106 when the message is shown. The second hides the no-source border
            // in collapsed mode, and otherwise sets it to bShow.
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                if ((_properties.IsExpandSourceView == false) && (bShow == true)
                    && (_properties.expandSessionWindowType != ExpandSessionWindowType.enum_CollapsePermissionControl))
                {
                    _properties.space = 104 + 2;
                    Height = 104;
                }
            });

            Dispatcher.UIThread.InvokeAsync(() =>
            {
                if (_properties.expandSessionWindowType == ExpandSessionWindowType.enum_CollapsePermissionControl)
                {
                    NoSourceBorder.IsVisible = false;
                }
                else
                {
                    if (bShow)
                    {
                        System.Threading.Thread.Sleep(1000);
                    }

                    NoSourceBorder.IsVisible = bShow;
                }
            });
        }

        /// <summary>
        /// update no source view.
        /// </summary>
        /// <param name="hwnd"></param>
        public void UpdateNoSourceView(int hwnd)
        {
            // If hwnd is tracked, the warning is shown and the whole tracked list is cleared, not
            // only that entry. Whether or not it was found, the panel is then fully expanded with
            // the source list open. Errors are logged, not thrown.
            try
            {
                lock (_lock)
                {
                    bool bFound = false;
                    foreach (int id in validWndIDList)
                    {
                        if (id == hwnd)
                        {
                            ShowNoSourceViewMessage(true);

                            Dispatcher.UIThread.InvokeAsync(() =>
                            {
                                WarningButton.IsVisible = true;
                            });

                            bFound = true;
                            break;
                        }
                    }

                    if (bFound)
                    {
                        validWndIDList.Clear();
                    }
                }

                Dispatcher.UIThread.InvokeAsync(() =>
                {
                    if (_properties.IsExpandSourceView == false)
                    {
                        _properties.IsExpandSourceView = true;
                    }

                    _properties.IsManuallyHideSourceView = false;
                    ExpandWholeWindow(true);
                });
            }
            catch (Exception e)
            {
                LogUtil.LogError(e);
            }
        }

        /// <summary>
        /// Changes the warning's visibility only when hwnd is one of the tracked indexes.
        /// </summary>
        public void ShowWaringMinimized(int hwnd, bool bShow)
        {
            try
            {
                lock (_lock)
                {
                    foreach (int id in validWndIDList)
                    {
                        if (id == hwnd)
                        {
                            Dispatcher.UIThread.InvokeAsync(() =>
                            {
                                WarningButton.IsVisible = bShow;
                            });

                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.LogError(e);
            }
        }

        public void ChangeTransfer() 
        {
            try 
            {
                lock (_lock)
                {
                    // Runs ChangeTransfer on the UI thread and waits for it to finish while _lock
                    // is held. Errors are logged, not thrown.
                    Avalonia.Threading.Dispatcher.UIThread.Invoke(() => controlPermission.ChangeTransfer());
                }
            }
            catch (Exception e)
            {
                LogUtil.LogError(e);
            }
        }
    }
}
