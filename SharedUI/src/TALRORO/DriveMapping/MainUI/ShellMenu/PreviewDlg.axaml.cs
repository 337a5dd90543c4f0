/*
 * Backs a reusable preview window that hosts a native web view showing a file preview page. JSON
 * messages from the page are turned into actions: opening a local file through explorer.exe,
 * selecting a file in Explorer after a 0.5-second debounce, or logging on again and reloading the
 * preview URL. Closing the window only hides it unless CloseAndDispose runs first, and
 * ReloadWebView later points the same window at another file. Relogon requests are counted, and
 * once three are reached every page action is ignored until a successful logon resets the count.
 * The debounce token and pending path are shared between the UI thread and pool tasks and are
 * guarded by lock(this).
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using TALRORO.APILibrary;
using TALRORO.Common;
using TALRORO.Common.APIUtil;
using TALRORO.Common.Util;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.Code.Delegate;
using TALRORO.DriveMapping.Control;
using TALRORO.WindowsPhoneDataEntities.MOD;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using WebDAVProxyCore.Util;
using WindowBase = TALRORO.DriveMapping.Code.WindowBase;
using APIUtil = TALRORO.DriveMapping.Code.APIUtil;

namespace TALRORO.DriveMapping.MainUI.ShellMenu;

public partial class PreviewDlg : WindowBase
{
    public event PreviewActionCallback? OnPreviewAction;
    /// <summary>
    /// Raised only after a failed relogon with status 69 or 1, once the user confirms the message
    /// box.
    /// </summary>
    public event EventHandler? OnExitRequest;
    public delegate void PreviewActionCallback(string actionName, string filePath);

    /// <summary>
    /// Current preview URL. It is never null because a null argument becomes empty, which skips
    /// navigation. RetryLoadURL replaces it after a successful relogon.
    /// </summary>
    private string _targetUrl;
    private NativeWebView _browser;
    private ProgressBar _progressBar;
    /// <summary>
    /// Local folder that names sent by the page are joined with, for both OpenFile and Navigate.
    /// </summary>
    private string _localParentPath;
    private string _navigateLcoalPath = "";
    /// <summary>
    /// Counts Relogon actions since the last successful logon. While it is at MaxRetryLogOnCount or
    /// above, Actions returns before handling anything.
    /// </summary>
    private int _retryLogOnCount = 0;
    private const int MaxRetryLogOnCount = 3;

    /// <summary>
    /// Set by Recieve from the device-setup dialog and read in OnLogonCompleted after that dialog
    /// closes.
    /// </summary>
    FuncResult<bool> _result = new FuncResult<bool>();
    /// <summary>
    /// Server-side path of the previewed file, used in the reload URL and in the in-progress
    /// download check before Explorer selection.
    /// </summary>
    string _cloudPath;
    
    /// <summary>
    /// Token of the newest pending debounced selection. Each new request cancels and replaces it.
    /// </summary>
    CancellationTokenSource? _navigateDebounceCts;
    /// <summary>
    /// Latest requested local path. Whichever debounce task survives reads it, so the last request
    /// wins.
    /// </summary>
    private string? _pendingNavigatePath;

    public PreviewDlg(string url, string localParentPath, string cloudPath)
    {
        // False makes OnClosing hide the window instead of closing it.
        _closeWindow = false;
        _enableMin = false;
        _bSupportResizeWindow = true;
        _localParentPath = localParentPath;
        _cloudPath = cloudPath;

        InitializeComponent();
       
        // The web view is required and its absence throws. The progress bar may be null, which the
        // show/hide helpers check for.
        _browser = this.FindControl<NativeWebView>("browser") ?? throw new InvalidOperationException("browser not found.");
        _progressBar = this.FindControl<ProgressBar>("ProgressBar_Loading");

        _browser.UserAgent = APIConfigBase.UserAgent + " Avalonia based";

        _targetUrl = url ?? string.Empty;
        LogUtil.LogInfo($"PreviewDlg created: url={_targetUrl}, localParentPath={_localParentPath}");

        if (!string.IsNullOrEmpty(localParentPath))
        {
            // The title prefers the long path restored from the local parent path and cloud path.
            // It falls back to the raw local parent path when nothing is restored.
            var title = NeedReopenFileNotificationHelper.reopenNotification.RestoreShortLocalPathToLongPath(_localParentPath, cloudPath);
            if(!string.IsNullOrEmpty(title))
                Title = "WellaNo File Preview - " + title;
            else
                Title = "WellaNo File Preview - " + _localParentPath;
        }
        else
        {
                this.Title = "Preview";
        }
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }

    /// <summary>
    /// Navigates only for a non-blank URL; a malformed URL string makes the Uri constructor throw.
    /// </summary>
    private void PreviewDlg_Loaded(object sender, EventArgs e)
    {
        // Navigate when the WebView is loaded and a valid URL is available
        if (!string.IsNullOrWhiteSpace(_targetUrl))
        {
            _browser.Navigate(new Uri(_targetUrl));
        }
    }

    protected override void OnLoaded(RoutedEventArgs e)
    {
        // ShowWindow is posted at Background priority so it runs after the load handling already
        // queued on the UI thread.
        base.OnLoaded(e);
       
        // Trigger async operations after window is loaded
        Avalonia.Threading.Dispatcher.UIThread.Post(ShowWindow, 
            Avalonia.Threading.DispatcherPriority.Background);
    }

    public void ShowWindow()
    {
        // Setting Topmost and then clearing it lifts the window above others without leaving it
        // pinned on top. Activate then gives it focus.
        Dispatcher.Invoke(() =>
        {
            this.Topmost = true;
        });
        Dispatcher.Invoke(() =>
        {
            this.Topmost = false;
            this.Activate();
        });
    }


    /// <summary>
    /// Reuses a hidden or minimized window for another file. It updates the three stored values,
    /// restores and shows the window, rebuilds the title the same way as the constructor, and
    /// navigates.
    /// </summary>
    public void ReloadWebView(string url, string localParentPath, string cloudPath)
    {
        ShowWindow();
        _localParentPath = localParentPath;
        _targetUrl = url ?? string.Empty;
        _cloudPath = cloudPath;
        LogUtil.LogInfo($"PreviewDlg ReloadWebView: url={_targetUrl}, localParentPath={_localParentPath}");

        // The window is restored from minimized before Show and Activate; otherwise it would stay
        // minimized.
        if (this.WindowState == Avalonia.Controls.WindowState.Minimized)
        {
            this.WindowState = Avalonia.Controls.WindowState.Normal;
        }

        this.Show();
        this.Activate();

        if (!string.IsNullOrEmpty(localParentPath))
        {
            var title = NeedReopenFileNotificationHelper.reopenNotification.RestoreShortLocalPathToLongPath(_localParentPath, cloudPath);
            if (!string.IsNullOrEmpty(title))
                Title = "WellaNo File Preview - " + title;
            else
                Title = "WellaNo File Preview - " + _localParentPath;
        }
        else 
            Title = "Preview";

        if (!string.IsNullOrWhiteSpace(_targetUrl))
        {
            _browser.Navigate(new Uri(_targetUrl));
        }
    }

    /// <summary>
    /// navigation starting event handler
    /// </summary>
    private void WebView_NavigationStarting(object? sender, WebViewNavigationStartingEventArgs args)
    {
        // The indeterminate bar is shown while a page loads and hidden on completion, whether or
        // not the load succeeded.
        ShowProgressBar();
    }

    private void WebView_NavigationCompleted(object? sender, WebViewNavigationCompletedEventArgs args)
    {
        HideProgressBar();
    }

    /// <summary>
    /// processing received web message
    /// </summary>
    private void WebView_WebMessageReceived(object? sender, WebMessageReceivedEventArgs e)
    {
        try
        {
            // The body is expected to be a JSON object with optional string properties "action"
            // and "filePath". For example, {"action":"Navigate","filePath":"/a/b.txt"} becomes
            // Actions("Navigate", "/a/b.txt").
            var webMessage = e.Body;

            if (string.IsNullOrEmpty(webMessage))
                return;

            // try to parse json message
            string actionName = string.Empty;
            string filePath = string.Empty;
            // Invalid JSON, or a non-string property value that makes GetString throw, ends in the
            // catch below and is only logged.
            using (JsonDocument doc = JsonDocument.Parse(webMessage))
            {
                if (doc.RootElement.TryGetProperty("action", out var actionElement))
                {
                    actionName = actionElement.GetString() ?? string.Empty;
                }
                if (doc.RootElement.TryGetProperty("filePath", out var pathElement))
                {
                    filePath = pathElement.GetString() ?? string.Empty;
                }
            }

            LogUtil.LogInfo($"WebMessageReceived: action={actionName}, filePath={filePath}");

            // A message without an action is logged and then ignored.
            if (!string.IsNullOrEmpty(actionName))
            {
                Actions(actionName, filePath);
            }
        }
        catch (Exception ex)
        {
            LogUtil.LogError(ex);
        }
    }

    private void Actions(string actionName, string filePath)
    {
        if (string.IsNullOrEmpty(actionName))
            return;

        // This cap blocks all actions, not just Relogon, until OnLogonCompleted resets the counter
        // on success.
        if (_retryLogOnCount >=MaxRetryLogOnCount)
        {
            LogUtil.LogInfo($"PreviewDlg: Reached max retry count ({_retryLogOnCount}/{MaxRetryLogOnCount}), stopping retry.");
            return;
        }

        if (string.Compare("OpenFile", actionName, StringComparison.OrdinalIgnoreCase) == 0)
        {
            if (!string.IsNullOrEmpty(filePath))
            {
                // Only the name derived from the page path is kept and placed under
                // _localParentPath, so the local copy is opened rather than the server path.
                var name = WebDAVProxyCore.Util.Utility.GetThisName(filePath);
                var localFile = WebDAVProxyCore.Util.Utility.CombinePath(_localParentPath, name);
                OpenFile(localFile);
            }
            // An OpenFile message with an empty path does nothing.
            return;
        }

        if (string.Compare("Navigate", actionName, StringComparison.OrdinalIgnoreCase) == 0)
        {
            if (!string.IsNullOrEmpty(filePath))
            {
                var name = WebDAVProxyCore.Util.Utility.GetThisName(filePath);
                var localFile = WebDAVProxyCore.Util.Utility.CombinePath(_localParentPath, name);
                // Records the target and selects it in Explorer after the debounce delay.
                _navigateLcoalPath = localFile;
                DebounceNavigate(localFile);
            }
            return;
        }
        else if (string.Compare("Relogon", actionName, StringComparison.OrdinalIgnoreCase) == 0)
        {
            // The count is raised before logging on, so repeated failing relogon requests reach
            // the cap.
            _retryLogOnCount++;
            LogUtil.LogInfo($"Relogon action triggered, retry count={_retryLogOnCount}");
            // The relogon uses the username and password kept on the system singleton.
            var username = WellaNoSystem.Instance.username;
            var password = WellaNoSystem.Instance.password; ;
            LogonByUserNameAndPassword(username, password);
        }
    }

    private void LogonByUserNameAndPassword(string username, string password)
    {
        // This token is shared between the loading overlay and the retry loop below, which polls
        // it to stop early.
        CancellationTokenSource cts = new CancellationTokenSource();

        ShowLoading(GetResString("LogonLogging"), true, cts, false);
        // The logon and its retries run off the UI thread; the result is passed to
        // OnLogonCompleted.
        AsyncUI.AsyncRun(() =>
        {
            var result = Singleton<APIUtil>.Instance.Logon(username, password, false);
            if (result.Result) return result;

            var qryCount = 0;
            // Only status 400 is retried; any other failure returns at once. Trace: qryCount 0 to
            // 3 wait 1 s each, and 4 to 30 wait 3 s while checking cancellation every second. At
            // 30 the count resets, so the loop runs until success, another status, or
            // cancellation.
            while (!result.Result && result.StatusCode == 400)
            {
                if (qryCount == 0)
                {
                    // The connection-failure text is shown once, on the first failed attempt.
                    ChangeLoadingText(GetResString("FailedToConnectWebHost"), false, cts);
                }
                if (qryCount <= 3)
                {
                    Thread.Sleep(1000);
                }
                else if (qryCount > 3 && qryCount <= 30)
                {
                    //check every 3 seconds
                    for (int i = 0; i < 3; i++)
                    {
                        Thread.Sleep(1000);//as 1 second
                        if (cts.IsCancellationRequested) break;
                    }
                    // Resetting to 0 (then 1 after the increment) restarts the short 1-second
                    // phase, so retrying never stops by itself.
                    if (qryCount == 30) qryCount = 0;
                }
                // Cancellation leaves the loop with the last failed result, which OnLogonCompleted
                // then reports.
                if (cts.IsCancellationRequested) break;
                qryCount++;
                result = Singleton<APIUtil>.Instance.Logon(username, password, false);
            }
            return result;
        }, result => OnLogonCompleted(result, cts));
    }

    private async void OnLogonCompleted(AsyncResult<bool> result, CancellationTokenSource cts)
    {
        HideLoading();
        if (IsCancle) return;
        // Status 69 carries a setup URL in Description, which is loaded in a modal browser dialog.
        // Afterwards Description is cleared on success. Otherwise it becomes the dialog's own
        // text, or a resource string when the dialog gave none.
        if (result.StatusCode == 69) //need setup new device before use
        {
            var web = new WebBrowserPage();
            web.WindowStartupLocation = Avalonia.Controls.WindowStartupLocation.CenterOwner;
            web.transferResult += Recieve;
            web.SetLoadingURL(result.Description);
            await web.ShowDialog(this);
            if (_result.Result)
            {
                result.Description = "";
            }
            else if (string.IsNullOrEmpty(_result.Description))
            {
                result.Description = DictUtil.GetResource("API.VerifyDeviceStatusCode2");
            }
            else
            {
                result.Description = _result.Description;
            }
        }


        if (!string.IsNullOrEmpty(result.Description))
        {
            LogUtil.LogInfo($"Relogon - status:{result.StatusCode}, description:{result.Description}");
        }

        // Success clears the retry count and reloads the preview with the new session.
        if (result.Result)
        {
             _retryLogOnCount = 0;
             RetryLoadURL();
             
        }
        else if (result.StatusCode == 69 || result.StatusCode == 1)
        {
            {
                // The exit event is raised only when the message box returns true; any other
                // answer just closes the message.
                if (CustomMsgBox.Show(result.Description, this, "").GetValueOrDefault())
                {
                    //need exit
                    this.OnExitRequest?.Invoke(this, EventArgs.Empty);

                }
            }
        }
        else
        {
            // Other failures show a message only when there is text to show.
            if (!string.IsNullOrEmpty(result.Description))
                CustomMsgBox.Show(result.Description, this, "");
        }
    }

    private void Recieve(FuncResult<bool> result) { _result = result; }

    /// <summary>
    /// Builds api_host + "/file/FilePreview.aspx?sesID=&lt;session&gt;&amp;filePath=&lt;encoded
    /// cloud path&gt;". Reseller builds take the host from the "APIHost" setting, falling back to
    /// api_host when that is empty. Without a session nothing is navigated.
    /// </summary>
    private void RetryLoadURL()
    {
        string SubUrl = "/file/FilePreview.aspx?";
        var sessionID = Singleton<WebDAVSystem>.Instance.SessionID;
        if (!string.IsNullOrEmpty(sessionID))
        {
            string _api_host = APIUtil.api_host;
            if (Config.IsResellerVersion)
            {
                _api_host = WebDAVConfigHelper.Singleleton.GetValue("APIHost");
                if (string.IsNullOrEmpty(_api_host)) _api_host = APIUtil.api_host;
            }
            var right_path = _api_host + SubUrl;
            String sRequest = right_path;
            sRequest = sRequest + "sesID=" + sessionID;
            sRequest = sRequest + "&filePath=" + WebDAVProxyCore.Util.Utility.EncodingURLPath(_cloudPath);
            _targetUrl = sRequest;
            _browser.Navigate(new Uri(_targetUrl));
        }
    }

    /// <summary>
    /// Shell interop that opens an Explorer window with a given item selected.
    /// </summary>
    private static class ExplorerHelper
    {
        [System.Runtime.InteropServices.DllImport("shell32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr ILCreateFromPath(string pszPath);

        [System.Runtime.InteropServices.DllImport("shell32.dll", SetLastError = true)]
        private static extern int SHOpenFolderAndSelectItems(IntPtr pidlFolder, uint cidl, IntPtr[]? apidl, uint dwFlags);

        [System.Runtime.InteropServices.DllImport("shell32.dll")]
        private static extern void ILFree(IntPtr pidl);

        public static bool OpenAndSelect(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return false;

            // ILCreateFromPath returns zero for a path the shell cannot resolve, and the method
            // then reports false.
            var pidl = ILCreateFromPath(path);
            if (pidl == IntPtr.Zero) return false;
            try
            {
                // cidl = 0, apidl = null -> 表示选中所在文件夹里的目标项
                var hr = SHOpenFolderAndSelectItems(pidl, 0, null, 0);
                // Only S_OK (0) counts as success.
                return hr == 0; // S_OK
            }
            finally
            {
                // The item ID list is freed on every path after creation, including when an
                // exception is thrown.
                ILFree(pidl);
            }
        }
    }

    /// <summary>
    /// Hands the path to explorer.exe on a pool task, so Windows opens it with its associated
    /// application. The task is not awaited, so this returns before Explorer starts.
    /// </summary>
    public async void OpenFile(string filePath)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            LogUtil.LogInfo("OpenFile: File path is invalid");
            return;
        }

        try
        {
            Task.Run(() =>
            {
                var startInfo = new ProcessStartInfo
                {
                    FileName = "explorer.exe",
                    Arguments = $"\"{filePath.Replace("\"", string.Empty)}\"",
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                var process = Process.Start(startInfo);
                if (process is not null)
                {
                    LogUtil.LogInfo($"OpenFile: Success (via explorer.exe), filePath={filePath}, ProcessId={process.Id}");
                    // Only the handle is released; Explorer keeps running independently.
                    process.Dispose();
                }
                else
                {
                    LogUtil.LogInfo($"OpenFile: Success (via explorer.exe), filePath={filePath}");
                }
            });
        }
        catch (Win32Exception winEx)
        {
            LogUtil.LogError($"OpenFile: No application associated with file type: {winEx.Message}");
        }
        catch (Exception ex)
        {
            LogUtil.LogError(ex);
        }
    }

    private void ShowProgressBar()
    {
        // Both progress-bar helpers go through RunOnUISync. The null check covers a progress bar
        // that was not found in the constructor.
        AsyncUI.RunOnUISync(() =>
        {
            if (_progressBar != null)
            {
                _progressBar.IsIndeterminate = true;
                _progressBar.IsVisible = true;
            }
        });
    }

    private void HideProgressBar()
    {
        AsyncUI.RunOnUISync(() =>
        {
            if (_progressBar != null)
            {
                _progressBar.IsIndeterminate = false;
                _progressBar.IsVisible = false;
            }
        });
    }

    /// <summary>
    /// 防抖处理：0.5秒内收到多次请求，只处理最后一次
    /// </summary>
    private void DebounceNavigate(string localPath)
    {
        LogUtil.LogInfo(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss:ffff") + $" PreviewDlg: Get navigation file '{localPath}'");
        CancellationTokenSource cts;
        lock (this)
        {
            // 更新待处理的文件路径
            _pendingNavigatePath = localPath;

            // 如果有之前的定时器，先取消
            if (_navigateDebounceCts != null)
            {
                _navigateDebounceCts.Cancel();
                _navigateDebounceCts.Dispose();
                _navigateDebounceCts = null;
            }

            // 创建新的定时器
            cts = new CancellationTokenSource();
            _navigateDebounceCts = cts;
        }

        // 启动异步任务：0.5秒后执行
        Task.Run(async () =>
        {
            // 检查目标文件的父目录树中是否有正在进行的下载任务
            if (!string.IsNullOrEmpty(_cloudPath) && DownloadFileTrackerHelper.downloadTracker.HasDownloadInParentPath(_cloudPath))
            {
                LogUtil.LogInfo($"PreviewDlg: Skip navigation for '{localPath}', there are downloads in parent path of '{_cloudPath}'");
                return;
            }

            try
            {
                await Task.Delay(500, cts.Token);
            }
            catch (OperationCanceledException)
            {
                // 被取消，说明有新的请求来了
                return;
            }

            // 如果没有被取消，执行导航
            string? localPathToProcess;
            lock (this)
            {
                localPathToProcess = _pendingNavigatePath;
                // Only the task that owns the current token clears the field, so a newer request's
                // token is not disposed.
                if (_navigateDebounceCts == cts)
                {
                    _navigateDebounceCts.Dispose();
                    _navigateDebounceCts = null;
                }
            }

            if (!string.IsNullOrEmpty(localPathToProcess))
            {
                // This runs on a pool thread, so the Topmost changes and Activate are posted to
                // the UI thread around the Explorer call.
                this.Dispatcher.Post(() => this.Topmost = true);
                ExplorerHelper.OpenAndSelect(localPathToProcess);
                LogUtil.LogInfo(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss:ffff") + $" PreviewDlg: Navigate to file '{localPathToProcess}'");
                this.Dispatcher.Post(() => { this.Topmost = false; this.Activate(); });
            }
        });
    }

    /// <summary>
    /// 同步方法：强制停止WebView正在加载的内容
    /// </summary>
    private void StopWebViewLoadingSync()
    {
        // 取消所有待处理的导航任务
        if (_navigateDebounceCts != null)
        {
            try
            {
                _navigateDebounceCts.Cancel();
                _navigateDebounceCts.Dispose();
                _navigateDebounceCts = null;
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex);
            }
        }

        try
        {
            if (_browser != null)
            {
                // 停止WebView加载
                try
                {
                    // Navigation failures are swallowed so the log line still runs.
                    _browser.Navigate(new Uri("about:blank"));
                }
                catch { }

                LogUtil.LogInfo($"StopWebViewLoadingSync: WebView loading stopped");
            }
        }
        catch (Exception ex)
        {
            LogUtil.LogError("StopWebViewLoadingSync: Error stopping WebView: " + ex.Message);
        }
    }

    /// <summary>
    /// Release all resources - should be called when window is no longer needed
    /// </summary>
    public void CloseAndDispose()
    {
        // 先停止WebView的加载和执行
        StopWebViewLoadingSync();

        LogUtil.LogInfo("CloseAndDispose: Releasing WebView resources");
        _closeWindow = true;
        Close();
    }

    protected override void OnClosing(WindowClosingEventArgs e)
    {
        // Every close attempt stops the page, activates the owner and clears the title. The close
        // goes ahead only when _closeWindow is true; otherwise it is canceled and the window
        // hidden, so ReloadWebView can reuse it and set a new title.
        LogUtil.LogInfo($"PreviewDlg OnClosing: _closeWindow={_closeWindow}");
        // 停止WebView的加载和执行
        StopWebViewLoadingSync();

        if (Owner != null)
            Owner.Activate();
        this.Title = "";
        base.OnClosing(e);
        if (_closeWindow == false)
        {
            // Cancel window close, actually hides the window to reuse
            e.Cancel = true;
            this.Hide();
            LogUtil.LogInfo("PreviewDlg hidden");
        }
    }
}
