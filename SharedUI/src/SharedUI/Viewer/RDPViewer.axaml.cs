using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using System;
using Avalonia.Threading;
using System.Text.Json;
using System.Threading.Tasks;
using BusinessLogic.WebRTC.webrtc;
using BusinessLogic.WebRTC.Clipboard;
using BusinessLogic.WebRTC.Transfer.filefolder;
using TALRORO.Common.Share;
using Avalonia.Reactive;
using TALRORO.Common;
using TALRORO.Common.Util;
using BusinessLogic.Utils;
using SharedUI.Controls;
using System.Collections.Generic;
using BusinessLogic.WebRTC.Transfer;
using BusinessLogic.WebRTC.Transfer.data;
using SharedUI.ViewModel;
using BusinessLogic.Utils.HID;
using Newtonsoft.Json.Linq;
using OBTARIO.SharedUI;

namespace SharedUI.Viewer;

public partial class RDPViewer : Window,IDisposable
{

    private RTCSignalHander signalHander;
    public static Action<NativeWebView, string> OnCallBack;
    public Action<String> OnRemoteConnected;
    public Action<String,String,String> updateAuthPWD;
    private string lastUpdatedPwd = null;
    private DispatcherTimer _timer;
    private String authcodeID, authcodePwd;
    private String localauthcodeID;
    private UserTitleBar customTitleBar;
    private KeyboardHookManager _hookManager;
    private bool _disposed = false;
    private BrowseFilesWindow browseFilesWindow;
    private bool isFirstStateChange = true;

    private long millisecondsSinceEpoch = 0;
    private object _lockObj = new object();

    private MessageBox messageBox;


    public void Dispose()
    {
        // Repeated calls are ignored, so the hook manager is disposed once.
        if (_disposed)
            return;

        _hookManager?.Dispose();
        _disposed = true;
    }

    public RDPViewer()
    {
        
        InitializeComponent();

        Loaded += RDPViewer_Loaded;
        // The title bar, window-state and power handlers the window's methods expect.
        customTitleBar = CustomTitleBar;
        customTitleBar.WindowActionRequested += CustomTitleBar_WindowActionRequested;
        DataContext = new RDPViewerModel(this, WindowStateChagedCallBack);
        PropertyChanged += OnWindowPropertyChanged;
        KeyDown += RDPViewer_KeyDown;
        LayoutUpdated += RDPViewer_LayoutUpdated;
        Opened += OnWindowOpened;
        Closed += DisposeHandler;
        _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        _timer.Tick += Timer_Tick;
    }

    /// <summary>A viewer of the device authcodeID (password authcodePwd) from this device, localauthcodeID.</summary>
    public RDPViewer(string authcodeID, string authcodePwd, string localauthcodeID) : this()
    {
        this.authcodeID = authcodeID;
        this.authcodePwd = authcodePwd;
        this.localauthcodeID = localauthcodeID;
        Title = authcodeID;
    }

    /// <summary>
    /// The signal handler is created on Loaded, not in the constructor, so authcodeID,
    /// localauthcodeID and authcodePwd must be set before the window loads.
    /// </summary>
    private void RDPViewer_Loaded(object sender, RoutedEventArgs e)
    {
        signalHander = new RTCSignalHander(App.webRTCModel, authcodeID, localauthcodeID, authcodePwd, RDP_WebView, MsgBackByOther);
        signalHander.BrowseFileLoad += BrowseFileLoad;
        signalHander.NotifyBrowseFile += NotifyBrowseFile;
        signalHander.GotFilesListBack += GotFilesListBack;
        signalHander.ShowFechingProgress += ShowFechingProgress;
        signalHander.ModuleStateChanged += ModuleStateChanged;
        signalHander.GotFileCMDResult += GotFileCMDResult;
        signalHander.TransferTaskFinishRefresh += TransferTaskFinishRefresh;
    }

    private void TransferTaskFinishRefresh(TransferTask task)
    {
        if(browseFilesWindow!=null && task!=null)
        {
            browseFilesWindow.TaskFinishRefresh(task);
        }
    }

    private void NotifyBrowseFile(string type,bool state,string des)
    {
        if(browseFilesWindow != null)
        {
            browseFilesWindow.NotifyCenter(type, state, des);
        }
    }

    private void BrowseFileLoad(bool isRemoteSource,string path)
    {
        // A null path means "open the browser": an existing window is restored and brought forward
        // rather than duplicated.
        if(path == null)
        {
            if (browseFilesWindow != null)
            {
                if (browseFilesWindow.WindowState == WindowState.Minimized)
                {
                    browseFilesWindow.WindowState = WindowState.Normal;
                }
                browseFilesWindow.Show();
                browseFilesWindow.Activate();
                return;
            }

            // Only one browser window exists per viewer. CloseWindow drops the reference, so the
            // next request builds a new one.
            browseFilesWindow = new BrowseFilesWindow(authcodeID,localauthcodeID);
            browseFilesWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            browseFilesWindow.FilesUpload = FilesUpload;
            browseFilesWindow.FilesDownload = FilesDownload;
            browseFilesWindow.SendFILECmdMessage = SendFileCmdMessage;
            browseFilesWindow.UpdateTaskState = UpdateTaskState;
            browseFilesWindow.CloseWindow = CloseWindow;
            browseFilesWindow.CheckTransChnanelState = CheckTranChannel;
            browseFilesWindow.Show();
        }
        else
        {
            // A non-null path only refreshes an open browser and is ignored when none is open.
            if (browseFilesWindow != null)
            {
                browseFilesWindow.ForceRefresh(isRemoteSource, path);
            }
        }
    }

    public void UpdateTaskState(List<short> TransTaskIDs, TaskUpdateType taskUpdateType)
    {
        signalHander.transferControl.UpdateTaskState(TransTaskIDs.ToArray(), taskUpdateType,-1,"");
    }

    private void SendFileCmdMessage(TransAction action, string base64TargetFolder, List<string> base64NameList, string base64NewName)
    {
        signalHander.transferControl.SendFILECmdMSG(action, base64TargetFolder, base64NameList, base64NewName);
    }

    private void FilesUpload(List<DirectoryItem> localitemSet,string remotePath,TransAction action)
    {
        List<DirectoryItem> dircTransItemSet = new List<DirectoryItem>();
        List<DirectoryItem> fileOfDircTransItemSet = new List<DirectoryItem>();

        bool existF = false;
        foreach(var item in localitemSet)
        {
            if (!item.IsDirectory)
            {
                existF = true;
                fileOfDircTransItemSet.Add(item);
            }
            else
            {
                dircTransItemSet.Add(item);
            }
        }


        if (existF)
        {
            // Loose files are grouped under one synthetic directory entry with an empty FullPath.
            // That empty path is the signal to pass fileOfDircTransItemSet in the call below, so
            // all selected files go in one request. No entry is added when only directories are
            // selected.
            DirectoryItem emptyItem = new DirectoryItem();
            emptyItem.FullPath = "";
            emptyItem.IsDirectory = true;
            emptyItem.Name = "";
            emptyItem.Size = "";
            emptyItem.FileLength = 0;
            // Inserted at index 0 so the batch of loose files is queued before any directory.
            dircTransItemSet.Insert(0, emptyItem);
        }

        foreach(var item in dircTransItemSet)
        {
            if(item != null)
            {
                var p = item.FullPath;
                // Directories are sent one per call with a null file list. Only the synthetic
                // entry carries the grouped files. Upload passes the item's local path as the
                // source.
                signalHander.transferControl.DownUploadFileOrFolder(p, remotePath, item.Name, action, !item.IsDirectory, item.Size, item.FileLength, string.IsNullOrEmpty(p) ? fileOfDircTransItemSet : null, authcodeID, localauthcodeID);
            }
        }
    }

    private void FilesDownload(string localPath, List<DirectoryItem> remoteItemSet, TransAction action)
    {
        List<DirectoryItem> dircTransItemSet = new List<DirectoryItem>();
        List<DirectoryItem> fileOfDircTransItemSet = new List<DirectoryItem>();

        bool existF = false;
        foreach (var item in remoteItemSet)
        {
            if (!item.IsDirectory)
            {
                existF = true;
                fileOfDircTransItemSet.Add(item);
            }
            else
            {
                dircTransItemSet.Add(item);
            }
        }

        if (existF)
        {
            // Same grouping as FilesUpload: the empty-path entry carries every selected remote
            // file in one request.
            DirectoryItem emptyItem = new DirectoryItem();
            emptyItem.FullPath = "";
            emptyItem.IsDirectory = true;
            emptyItem.Name = "";
            emptyItem.Size = "";
            emptyItem.FileLength = 0;
            dircTransItemSet.Insert(0, emptyItem);
        }

        foreach (var item in dircTransItemSet)
        {
            if (item != null)
            {
                var p = item.FullPath;
                // The argument order is mirrored from FilesUpload: the local target folder comes
                // first, then the remote item path.
                signalHander.transferControl.DownUploadFileOrFolder(localPath, p, item.Name, action, !item.IsDirectory, item.Size, item.FileLength, string.IsNullOrEmpty(p) ? fileOfDircTransItemSet : null, authcodeID, localauthcodeID);
            }
        }
    }

    private void CheckTranChannel()
    {
        signalHander.transferControl.CheckTRANSCHANNELState();
    }

    /// <summary>
    /// Called when the browser window closes. Its callbacks below then become no-ops through the
    /// null checks.
    /// </summary>
    private void CloseWindow()
    {
        if(browseFilesWindow != null)
        {
            browseFilesWindow = null;
        }
    }

    private void ShowFechingProgress(bool show)
    {
        if (browseFilesWindow != null)
        {
            browseFilesWindow.ShowFechingDialog(show);
        }
    }

    private void ModuleStateChanged(TransModuleState moduleState)
    {
        if (browseFilesWindow != null)
        {
            browseFilesWindow?.ModuleStateChanged(moduleState);
        }
    }

    private void GotFilesListBack(DirectoryItem directoryItem)
    {
        if(browseFilesWindow != null)
        {
            browseFilesWindow.ReloadRemoteList(directoryItem);
        }
    }

    private void GotFileCMDResult(TransAction transAction,DirectoryItem item,List<string> names,string targetFolder, bool result1,string result2)
    {
        if (browseFilesWindow != null)
        {
            browseFilesWindow.GotFileCMDBack(transAction, item,names, targetFolder, result1, result2);
        }
    }




    private void Timer_Tick(object sender, EventArgs e)
    {
       
    }


    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);
        // Removed from the shared list first, so the same authcodeID can open a new viewer.
        RDPViewerObjectList.Instance.Remove(authcodeID);
        // The power handler is unsubscribed before signalHander is disposed and set to null,
        // because the handler's callbacks use signalHander.
        PowerManager.HandlePowerState -= handlePowerState;

        _timer.Stop();
        _timer.Tick -= Timer_Tick;

        try
        {
            // Handler events are detached before Dispose, so late transfer callbacks cannot reach
            // this closed window.
            signalHander.BrowseFileLoad -= BrowseFileLoad;
            signalHander.NotifyBrowseFile -= NotifyBrowseFile;
            signalHander.GotFilesListBack -= GotFilesListBack;
            signalHander.ShowFechingProgress -= ShowFechingProgress;
            signalHander.ModuleStateChanged -= ModuleStateChanged;
            signalHander.GotFileCMDResult -= GotFileCMDResult;
            signalHander.TransferTaskFinishRefresh -= TransferTaskFinishRefresh;
        }
        catch(Exception ex)
        {}
        
        signalHander.Dispose();
        signalHander = null;

        // The browser is closed last. Its callbacks were already detached above.
        browseFilesWindow?.Close();
    }

    private void RDPViewer_LayoutUpdated(object sender, EventArgs e)
    {
        // The page's border is the Border around the web view.
        var webView = this.FindControl<NativeWebView>("RDP_WebView")?.Parent as Border;
        if (webView != null)
        {
            // The border is dropped in full screen and maximized states and set back to the XAML
            // value of 2 otherwise.
            bool isFullScreen = this.WindowState == WindowState.FullScreen;
            bool isMax = this.WindowState == WindowState.Maximized;
            if (isFullScreen || isMax)
            {
                // Set fullscreen properties
                webView.BorderThickness = new Thickness(0);
               
            }
            else
            {
                webView.BorderThickness = new Thickness(2);
               
            }
        }
    }


    public void OnPushedCipboard(object sender, ClipboardEventArgs e)
    {
        signalHander.sendMessageByChannel(e.ClipboardData);
    }

    private async void OnWindowPropertyChanged(object sender, AvaloniaPropertyChangedEventArgs e)
    {
        if (e.Property == Window.WindowStateProperty)
        {
            var state = (WindowState)e.NewValue;
            Console.WriteLine($"WindowState changed to: {state}");

            var vm = DataContext as RDPViewerModel;
            // Full screen is restored only when the recorded states are exactly FullScreen
            // followed by Minimized, meaning the window is coming back from a minimize that
            // started in full screen.
            if (vm.fixedConcurrentQueue.Count==2 && vm.fixedConcurrentQueue[0] == WindowState.FullScreen && vm.fixedConcurrentQueue[1] == WindowState.Minimized)
            {
                // The queue is cleared before toggling, so the state change caused by
                // ToggleFullScreen cannot match again.
                vm.fixedConcurrentQueue.Clear();
                Console.WriteLine("Restoring full screen...");
                await vm.ToggleFullScreen();
            }
        }
    }

    private void WindowStateChagedCallBack(WindowState state)
    {
        customTitleBar?.RefreshWindowIcos(state);
    
        // Any state not matched below is reported to the page as "normal".
        string stateStr = "normal";
        if (state == WindowState.Normal)
            stateStr = "normal";
        else if (state == WindowState.Minimized)
            stateStr = "mini";
        else if (state == WindowState.Maximized)
            stateStr = "max";
        else if (state == WindowState.FullScreen)
            stateStr = "full";

        // The title bar icons are updated on every change. The first change is not forwarded to
        // the page.
        if(isFirstStateChange)
        {
            isFirstStateChange = false;
            return ;
        }

        Dispatcher.UIThread.InvokeAsync(() =>
        {
            signalHander.ExecuteJavaScript(RDP_WebView, $"refreshWindowStateIcons('" + stateStr + "')");
        });
    }


    private async void CustomTitleBar_WindowActionRequested(UserTitleBar.WindowAction action,string[] args)
    {
        switch (action)
        {
            case UserTitleBar.WindowAction.Minimize:
                await ((DataContext as RDPViewerModel))?.ToggleMiniScreen();
                break;
            case UserTitleBar.WindowAction.Maximize:
                await ((DataContext as RDPViewerModel))?.ToggleMaxScreen();
                break;
            case UserTitleBar.WindowAction.Fullscreen:
                await ((DataContext as RDPViewerModel))?.ToggleFullScreen();
                break;
            case UserTitleBar.WindowAction.DoubleClick:
                await ((DataContext as RDPViewerModel))?.DoubleClickTileBar();
                break;
            case UserTitleBar.WindowAction.Close:
                // Close does not close the window here. It asks the page to show its exit dialog.
                // The window is closed when the "close2" message arrives.
                Dispatcher.UIThread.InvokeAsync(async () =>
                {
                    signalHander.ExecuteJavaScript(RDP_WebView, $"showExitDialog()");
                });

                break;
            case UserTitleBar.WindowAction.ShowStausInfo:
                Dispatcher.UIThread.InvokeAsync(async () =>
                {
                    // args[0] must be present for this action. MsgBackByOther passes null args
                    // only for other actions.
                    signalHander.ExecuteJavaScript(RDP_WebView, $"btn_info_show_hide('" + args[0] + "')");
                });
                break;
        }

    }

    /// <summary>
    /// Handles messages from the page, keyed by a numeric type string. Type "32" carries window
    /// actions, and each value is matched on its own.
    /// </summary>
    private async void MsgBackByOther(string type,string msg)
    {
        if(type.Equals("32"))
        {
            if (msg.Equals("mini"))
            {
                CustomTitleBar_WindowActionRequested(UserTitleBar.WindowAction.Minimize,null);
            }


            if (msg.Equals("max"))
            {
                CustomTitleBar_WindowActionRequested(UserTitleBar.WindowAction.Maximize, null);
            }

            if (msg.Equals("full"))
            {
                CustomTitleBar_WindowActionRequested(UserTitleBar.WindowAction.Fullscreen, null);
            }


            if (msg.Equals("close"))
            {
                CustomTitleBar_WindowActionRequested(UserTitleBar.WindowAction.Close, null);
            }

            if (msg.Equals("close2"))
            {
                // The flag is set before Close, so it is already in place when OnClosed disposes
                // the handler.
                if (signalHander != null)
                    signalHander.isdisposing = true;
                LogUtil.LogInfo("close ###############  2");
                Close();
            }
        }
        else if(type.Equals("33"))
        {
            await ToggleFullScreenAsync();
        }
        else if (type.Equals("34"))
        {
            // The title bar shows the name with a suffix, while Title keeps only the bare name.
            // That bare name is what the "36" and "40" callbacks pass on.
            customTitleBar?.setTitleBarName(msg + " - Team Anywhere Remote Desktop");
            Title = msg;
        }
        else if (type.Equals("35"))
        {
            if (msg.Equals("full"))
            {
                CustomTitleBar_WindowActionRequested(UserTitleBar.WindowAction.Fullscreen, null);
            }
        }
        else if(type.Equals("36"))
        {
            OnRemoteConnected?.Invoke(this.Title);
            customTitleBar?.setStatusOn( msg.Equals("true"));
        }
        else if(type.Equals("38"))
        {
            // Remote clipboard text is applied only while this viewer is the active window.
            if (this.IsActive)
            {
                //set for other connectors, and set for self
                CBHiddenWindow.AddDataToQueue(CBHiddenWindow.controlledSideQueue, msg);
                this.Clipboard?.SetTextAsync(msg);
                LogUtil.LogInfo("-- #CB# -- Send to controlled and viewers :  set from controlled- ");
            }
        }
        else if(type.Equals("39"))
        {
            customTitleBar?.setStatusOn(false);
            Dispatcher.UIThread.InvokeAsync(async () =>
            {
                // The page is reloaded with the last password stored by a "40" message.
                signalHander.ExecuteJavaScript(RDP_WebView, $"pageReload('"+ lastUpdatedPwd + "')");
            });

        }
        else if(type.Equals("40"))
        {
            // The password is stored only when a listener is attached, so a later "39" reload uses
            // it only in that case.
            if (updateAuthPWD != null)
            {
                updateAuthPWD.Invoke(this.Title, (string)Tag, msg);
                lastUpdatedPwd = msg;
            }
        }
        else if(type.Equals("31"))
        {
            LogUtilWrapper.LogMouseInfo(msg);
        }
    }

    private async void RDPViewer_KeyDown(object sender, KeyEventArgs e)
    {
        // Escape only leaves full screen. It calls ExitFullScreen, the same path as message "33".
        if (e.Key ==     Key.Escape     )
        {
            await ToggleFullScreenAsync();
            return;
        }
    }


    public async Task ToggleFullScreenAsync()
    {
        var vm = DataContext as RDPViewerModel;
        if (vm != null)
        {
            await vm.ExitFullScreen();
        }
    }

    public async Task SaveStringToClipboard(String text)
    {
        await Clipboard.SetTextAsync(text);
    }


    private void OnWindowOpened(object sender, EventArgs e)
    {
        PowerManager.HandlePowerState += handlePowerState;
    }

    public void handlePowerState(object sender, PowerManager.PowerChangedState state)
    {
        long now = DateTimeOffset.Now.ToUnixTimeMilliseconds();
        // The 2000 ms check runs without the lock to drop repeated power events cheaply. The same
        // check runs again inside the lock, because two events can both pass this one before
        // either stamps the time.
        if (now - millisecondsSinceEpoch < 2000)
        {
            return;
        }

     
        if (state == PowerManager.PowerChangedState.RESUMEAUTOMATIC || state == PowerManager.PowerChangedState.RESUMESUSPEND)
        {
            lock(_lockObj)
            {
                long n = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                if (n - millisecondsSinceEpoch < 2000)
                {
                    return;
                }

                // The time is stamped before the session check, so events within the next 2000 ms
                // are ignored even while the balance request is still pending.
                millisecondsSinceEpoch = DateTimeOffset.Now.ToUnixTimeMilliseconds();

                // The session is rechecked only when a customer is signed in and more than 5
                // minutes have passed since the last check. Otherwise the page is just reloaded.
                if (WellaNoSystem.Instance.Customer != null && DateTimeUtil.TotalMinutesMoreThan(5, AppDataPath.Instance.Setting.LastCheckSessionTime))
                {
                    // The check time is saved before the request, so a failed request still counts
                    // as a check for the 5-minute window.
                    AppDataPath.Instance.Setting.LastCheckSessionTime = DateTime.Now;
                    AppDataPath.Instance.SaveSetting();
                    TALRORO.APILibrary.APIUtil.Instance.APIGetAccountBalance((r) =>
                    {
                        if (r.Result)
                        {
                            Dispatcher.UIThread.Post(() =>
                            {
                                LogUtil.LogInfo("--- Device resumed from sleep! ---");
                                signalHander.ExecuteJavaScript(RDP_WebView, $"reloadPage()");
                            });
                        }
                        else
                        {
                             Dispatcher.UIThread.Post(async () =>
                             {
                                 // Any earlier failure box is closed first, so repeated failures
                                 // leave only one dialog open.
                                 if (messageBox != null)
                                 { messageBox.Close(); }


                                 string errorMessage = "Failed to connect to WellaNo.com. Please check your internet connection and try again.";
                                 messageBox = new MessageBox(errorMessage, MessageBoxButtonType.enum_OK);
                                 messageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                 await messageBox.ShowDialog(this);

                                  // The viewer closes only after the user dismisses the modal
                                  // failure message.
                                  Close();
                             });
                        }
                    });
                }
                else
                {
                    Dispatcher.UIThread.Post(() =>
                    {
                        LogUtil.LogInfo("--- Device resumed from sleep! ---");
                         signalHander.ExecuteJavaScript(RDP_WebView, $"reloadPage()");
                    });

                }
            }
        }
    }

    private void SimulateWindowsKey(int vCode, string upDown)
    {
        // Marshalled to the UI thread because the script runs on the web view.
        Dispatcher.UIThread.InvokeAsync(() =>
        {
            signalHander.ExecuteJavaScript(RDP_WebView, "SimulateWindowsKey('" + vCode.ToString() + "', '" + upDown + "')");
        });
    }

    private void DisposeHandler(object sender, EventArgs e)
    {
        Dispose();
    }
}
