/*
 * Shows a window that waits for a local file or folder to appear in the cloud and then creates a
 * share link for it. The path-taking constructor starts a background task that counts down 150
 * seconds. Each second it posts a status line to the UI thread, and every 30 seconds it checks the
 * path, first in the local database and then through the server API. On the first successful check
 * it asks the API for a link, stores the URL, refreshes the share list and cancels its own token.
 * The task's finally block then enables copying, puts the URL on the clipboard and shows it as a
 * hyperlink, or reports failure after a timeout. Closing stops the task through the shared
 * cancellation source and, unless the close button was used, hides the window instead of closing
 * it.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using TALRORO.APILibrary;
using TALRORO.Common.Util;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.Control;
using TALRORO.WindowsPhoneDataEntities.MOD;
using System;
using System.Threading;
using System.Threading.Tasks;
using WebDAV.SQLiteClient;
using WebDAVProxyCore.Data;
using WindowBase = TALRORO.DriveMapping.Code.WindowBase;
using APIUtil = TALRORO.DriveMapping.Code.APIUtil;
using Avalonia.Input.Platform;

namespace TALRORO.DriveMapping.MainUI.ShellMenu
{
    public partial class GetALinkWindow : WindowBase
    {
        #region Variable

        /// <summary>
        /// Full cloud path that is checked and shared; set by the path constructor and read by the
        /// worker task.
        /// </summary>
        string _cloudPath = string.Empty;
        /// <summary>
        /// Cancelled by the worker itself on success or timeout, and by StopRefreshThread on close;
        /// StopRefreshThread also disposes it and sets it to null.
        /// </summary>
        private CancellationTokenSource _cts;
        private Task _refreshTask;
        /// <summary>
        /// Guards _isStopped, which both the worker's finally block and StopRefreshThread set, so a
        /// later stop request returns at once.
        /// </summary>
        private readonly object _lockStop = new object();
        private bool _isStopped;
        /// <summary>
        /// Set after the success UI is posted, so the finally block does not post it twice.
        /// </summary>
        bool _copyButtonEnabled;
        bool _bFolder;
        /// <summary>
        /// Written on the worker thread when CreateALink succeeds; it ends the one-second delays
        /// and selects the success branch in the finally block.
        /// </summary>
        bool _createSuccess;
        /// <summary>
        /// Share URL returned by CreateALink; it is copied to the clipboard, shown as the
        /// hyperlink, and used as the fallback by Hyperlink_Click.
        /// </summary>
        string _url = string.Empty;

        #region UI元素引用
        private TextBlock? _textBlockSuccessMessage;
        private TextBlock? _textBlockLinkContent;
        private StackPanel? _hyperlinkPanel;
        private StackPanel? _linkPanel;
        private TextBlock? _textBlockHyperlinkText;
        private Button? _buttonCopyUrl;
        #endregion
        #endregion

        #region Constructor

        /// <summary>
        /// Used directly and by the path constructor; it starts no background work on its own.
        /// </summary>
        public GetALinkWindow()
        {
            _closeWindow = false;
            _enableMin = false;

            InitializeComponent();
        }

        /// <summary>
        /// Starts polling as soon as the window is built, so the countdown is already running when
        /// the window appears.
        /// </summary>
        public GetALinkWindow(string path, bool bFolder) : this()
        {
            _bFolder = bFolder;
            _cloudPath = path;
            this.Title = "Get A Link";

            StartRefreshThread();
        }
        #endregion

        #region private methods
        /// <summary>
        /// Controls are looked up by name after the XAML loads; a lookup that finds nothing leaves
        /// its field null, and each later use checks for null first.
        /// </summary>
        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
            
            // 获取UI元素引用
            _textBlockSuccessMessage = this.FindControl<TextBlock>("TextBlock_SuccessMessage");
            _textBlockLinkContent = this.FindControl<TextBlock>("TextBlock_LinkContent");
            _hyperlinkPanel = this.FindControl<StackPanel>("HyperlinkPanel");
            _linkPanel = this.FindControl<StackPanel>("LinkPanel");
            _textBlockHyperlinkText = this.FindControl<TextBlock>("TextBlock_HyperlinkText");
            _buttonCopyUrl = this.FindControl<Button>("Button_CopyURL");
        }
        /// <summary>
        /// 启动后台刷新线程 - 每30秒检查一次路径是否存在
        /// </summary>
        private void StartRefreshThread()
        {
            // The token goes both to Task.Run and to Task.Delay, so cancelling it also ends the
            // wait inside the loop.
            _cts = new CancellationTokenSource();
            var token = _cts.Token;
            // Captured by the lambda; set only when the countdown reaches zero without success,
            // and read in the finally block to show the failure text.
            bool timedOut = false;

            _refreshTask = Task.Run(async () =>
            {
                try
                {
                    // 初始化倒计时：2分30秒总时间，每30秒检查一次
                    int totalRemainingSeconds = 150; // 2分30秒
                    // Counts down alongside the total and hits zero after every 30th pass, at
                    // totals 120, 90, 60, 30 and 0, giving five path checks in 150 seconds.
                    int checkRemainingSeconds = 30;

                    // Ends on timeout or on cancellation, either from the window closing or from
                    // the task's own Cancel call after a link is created.
                    while (!token.IsCancellationRequested && totalRemainingSeconds > 0)
                    {
                        try
                        {
                            // 更新倒计时显示
                            string newContent = "";

                            string type = _bFolder ? "folder" : "file";
                            // 计算分钟和秒
                            int minutes = totalRemainingSeconds / 60;
                            // Example: 150 gives 2 and 30, shown as "2 minutes 30 seconds"; 45
                            // gives 0 and 45, shown by the else branch as "45 seconds".
                            int seconds = totalRemainingSeconds % 60;

                            string timeDisplay;
                            if (minutes > 0)
                            {
                                timeDisplay = $"{minutes} minute{(minutes != 1 ? "s" : "")} {seconds} second{(seconds != 1 ? "s" : "")}";
                            }
                            else
                            {
                                timeDisplay = $"{seconds} second{(seconds != 1 ? "s" : "")}";
                            }

                            // 计算当前检查次数
                            int remainingChecks = (150 - totalRemainingSeconds) / 30 + 1;
                            newContent = $"Waiting for the {type} to synchronize to the cloud.\nCheck {remainingChecks} completed. This window will close in {timeDisplay}.";

                            // 更新UI
                            Dispatcher.UIThread.Post(() =>
                            {
                                // Runs on the UI thread through Post because the loop runs on a
                                // thread-pool thread and cannot touch controls directly.
                                if (_textBlockLinkContent != null)
                                {
                                    _textBlockLinkContent.Text = newContent;
                                }
                            });

                            // Both counters drop before the check, so the first check happens
                            // after thirty passes, not on the first one.
                            totalRemainingSeconds--;
                            checkRemainingSeconds--;
                            // 每30秒检查一次API
                            if (checkRemainingSeconds == 0)
                            {
                                checkRemainingSeconds = 30;

                                // Blocking call on the worker thread; it may query the local
                                // database and then the server.
                                if (IsCloudPathExist())
                                {
                                    // 文件已上传，开始创建链接
                                    Dispatcher.UIThread.Post(() =>
                                    {
                                        var creatingMsg = "The file has been uploaded, creating the link...";
                                        if (_bFolder)
                                        {
                                            creatingMsg = "The folder has been created, creating the link...";
                                        }

                                        if (_textBlockLinkContent != null)
                                        {
                                            _textBlockLinkContent.Text = creatingMsg;
                                        }
                                    });

                                    // 调用API创建链接
                                    APIUtil util = new APIUtil();
                                    // Synchronous API call; the Result flag together with a
                                    // non-null ObjValue counts as success.
                                    var result = util.CreateALink(_cloudPath);
                                    if (result.Result && result.ObjValue != null)
                                    {
                                        _createSuccess = true;
                                        _url = result.ObjValue.ShareURL;

                                        // 更新分享列表
                                        var dbClient = DBShareFileWriterHelper.InstanceShareFileWriter;
                                        // Refreshes the stored share list for the current customer
                                        // so it includes the new link.
                                        dbClient.RefreshShareList(Singleton<WebDAVSystem>.Instance.CurrentCustomer.CustomerID);
                                    }
                                    else
                                    {
                                        // The failure text comes from the API result. The loop
                                        // keeps running, so the next 30-second check looks up the
                                        // path and tries to create the link again.
                                        Dispatcher.UIThread.Post(() =>
                                        {
                                            CustomMsgBox.Show(result.Description, this);
                                        });
                                        LogUtil.LogError($"GetALink - cloudPath:{_cloudPath}, status:{result.status}, description:{result.Description}");
                                    }

                                    // 成功创建后退出循环
                                    if (_createSuccess && _cts != null && !_cts.IsCancellationRequested)
                                    {
                                        // Cancelling here makes the while condition fail; the
                                        // delay is already skipped because _createSuccess is true.
                                        _cts.Cancel();
                                    }
                                    
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // 记录错误但不中断循环
                            LogUtil.LogError(ex);
                        }

                        // 延迟1秒后继续循环
                        if (totalRemainingSeconds > 0 && !_createSuccess && !token.IsCancellationRequested)
                        {
                            // Throws OperationCanceledException if the token is cancelled during
                            // the wait; the outer catch absorbs it and the finally block still
                            // runs.
                            await Task.Delay(1000, token);
                        }
                    }

                    // 检查是否超时
                    if (!_createSuccess && totalRemainingSeconds <= 0 && !token.IsCancellationRequested)
                    {
                        // Reached only when the countdown ran out; if cancellation was already
                        // requested when the loop ended, timedOut stays false.
                        timedOut = true;
                        if (_cts != null && !_cts.IsCancellationRequested)
                        {
                            _cts.Cancel(); // 请求取消后台任务
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    // 取消操作
                }
                catch (Exception ex)
                {
                    LogUtil.LogError(ex);
                }
                finally
                {
                    // Runs whether the loop ended by success, timeout, cancellation or an
                    // exception; _copyButtonEnabled keeps the success UI to a single post.
                    if (_createSuccess && !_copyButtonEnabled)
                    {
                        Dispatcher.UIThread.Post(() =>
                        {
                            if (_buttonCopyUrl != null)
                            {
                                _buttonCopyUrl.IsEnabled = true;
                            }

                            if (_textBlockSuccessMessage != null)
                            {
                                _textBlockSuccessMessage.IsVisible = true;
                                _textBlockSuccessMessage.Text = "The Share URL was copied successfully.";
                            }

                            // 复制链接到剪贴板
                            var clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
                            if (clipboard != null)
                            {
                                clipboard.SetTextAsync(_url);
                            }

                            // 构建成功消息和超链接
                            BuildSuccessDisplay(_url);
                        });

                        // Set on the worker thread right after posting, before the posted action
                        // has run.
                        _copyButtonEnabled = true;
                    }
                    else if (timedOut)
                    {
                        // 超时处理
                        Dispatcher.UIThread.Post(() =>
                        {
                            if (_textBlockLinkContent != null)
                            {
                                _textBlockLinkContent.Text = "Unable to create the link.";
                            }
                        });
                    }

                    // Marks the task finished so a later StopRefreshThread returns without
                    // cancelling or waiting.
                    lock (_lockStop)
                    {
                        _isStopped = true;
                    }
                }
            }, token);
        }

        /// <summary>
        /// 停止后台线程
        /// </summary>
        private void StopRefreshThread()
        {
            // Only the flag read is locked; the cancellation and wait below run outside the lock.
            lock (_lockStop)
            {
                if (_isStopped) return;
            }

            try
            {
                if (_cts != null && !_cts.IsCancellationRequested)
                {
                    _cts.Cancel();
                }

                // Waits at most 5 seconds; if the task is still running then, Wait returns false
                // and the finally block still runs.
                if (_refreshTask != null && !_refreshTask.IsCompleted)
                {
                    try
                    {
                        _refreshTask.Wait(5000); // 等待最多5秒
                    }
                    catch (AggregateException ae)
                    {
                        // 忽略取消异常
                        ae.Handle(ex => ex is OperationCanceledException);
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex);
            }
            finally
            {
                lock (_lockStop)
                {
                    _isStopped = true;
                }

                // The worker checks _cts for null before its own Cancel calls, since this clears
                // the field.
                if (_cts != null)
                {
                    _cts.Dispose();
                    _cts = null;
                }
            }
        }

        /// <summary>
        /// 检查路径是否存在
        /// </summary>
        /// <returns></returns>
        private bool IsCloudPathExist()
        {
            // _bFolder picks the folder or file lookup; the path counts as existing whenever that
            // lookup returns an object.
            ObjItemBase? obj;

            if (_bFolder)
            {
                obj = GetFolderDetail(_cloudPath);
            }
            else
            {
                obj = GetFileDetail(_cloudPath);
            }
            return obj != null;
        }

        /// <summary>
        /// 获取文件夹详情(先从本地数据库查询，如果没有再查询服务器)
        /// </summary>
        /// <param name="path">文件夹全路径</param>
        /// <returns>文件夹详情，不存在返回null</returns>
        private ObjItemBase? GetFolderDetail(string path)
        {
            // 先从本地数据库查询
            DBUtil dbUtil = new DBUtil(Singleton<WebDAVSystem>.Instance.CurrentCustomer.CustomerID);
            // A local hit counts only when the call succeeded and the item has a positive ObjID;
            // anything else falls through to the server.
            var localResult = dbUtil.GetObjItemByPathSync(path);
            
            if (localResult != null && localResult.Result && localResult.ObjValue != null && localResult.ObjValue.ObjID > 0)
            {
                // 本地数据库中存在，直接返回
                return  localResult.ObjValue;
            }
            
            // 本地数据库中没有，从服务器查询
            APIUtil apiUtil = new APIUtil();
            var serverResult = apiUtil.GetFolderDetail(path);
            if (serverResult != null && serverResult.Result)
            {
                // A successful server call may still carry a null ObjValue, which IsCloudPathExist
                // treats as not existing.
                return serverResult.ObjValue;
            }
            return null;
        }

        /// <summary>
        /// 获取文件详情(先从本地数据库查询，如果没有再查询服务器)
        /// </summary>
        /// <param name="path">文件全路径</param>
        /// <returns>文件详情，不存在返回null</returns>
        private ObjItemBase? GetFileDetail(string path)
        {
            // 先从本地数据库查询
            DBUtil dbUtil = new DBUtil(Singleton<WebDAVSystem>.Instance.CurrentCustomer.CustomerID);
            // Same two-step lookup as GetFolderDetail, differing only in calling the server's
            // file-detail API.
            var localResult = dbUtil.GetObjItemByPathSync(path);
            
            if (localResult != null && localResult.Result && localResult.ObjValue != null && localResult.ObjValue.ObjID > 0)
            {
                // 本地数据库中存在，直接返回
                return localResult.ObjValue;
            }
            
            // 本地数据库中没有，从服务器查询
            APIUtil apiUtil = new APIUtil();
            var serverResult = apiUtil.GetFileDetail(path);
            if (serverResult != null && serverResult.Result)
            {
                return serverResult.ObjValue;
            }
            return null;
        }

        #endregion

        #region Event Handlers
        // 复制按钮
        private void Button_CopyURL_Click(object? sender, RoutedEventArgs e)
        {
            try
            {
                // 复制链接到剪贴板
                var clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
                // Same clipboard lookup as the success path; the confirmation box below includes
                // the URL in either case.
                if (clipboard != null)
                {
                    clipboard.SetTextAsync(_url);
                }
                CustomMsgBox.Show("The Share URL was copied successfully. You can paste it into your other applications.\n" + _url, this);
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex);
            }
        }

        /// <summary>
        /// 构建成功消息和超链接
        /// </summary>
        /// <param name="url">分享链接</param>
        private void BuildSuccessDisplay(string url)
        {
            // Reveals both panels and sets the hyperlink text; a null url is shown as empty text.
            try
            {
                // 显示超链接面板
                if (_hyperlinkPanel != null)
                {
                    _hyperlinkPanel.IsVisible = true;
                }

                // 显示链接面板
                if (_linkPanel != null)
                {
                    _linkPanel.IsVisible = true;
                }

                // 显示超链接
                if (_textBlockHyperlinkText != null)
                {
                    _textBlockHyperlinkText.Text = url ?? string.Empty;
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex);
            }
        }

        /// <summary>
        /// 超链接点击事件
        /// </summary>
        private void Hyperlink_Click(object? sender, RoutedEventArgs e)
        {
            try
            {
                // The displayed hyperlink text is preferred; _url is the fallback when the text
                // block is missing or its text is empty.
                string? url = null;
                if (_textBlockHyperlinkText != null)
                {
                    url = _textBlockHyperlinkText.Text;
                }
                
                // 如果超链接文本为空，使用 _url
                if (string.IsNullOrEmpty(url))
                {
                    url = _url;
                }
                
                OpenUrl(url);
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex);
            }
        }

        /// <summary>
        /// 打开 URL 链接
        /// </summary>
        private void OpenUrl(string? url)
        {
            try
            {
                // Empty or null URLs are ignored; UseShellExecute hands the URL to the operating
                // system's default handler instead of starting it as a program.
                if (!string.IsNullOrEmpty(url))
                {
                    // 使用默认应用程序打开 URL
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url)
                    {
                        UseShellExecute = true
                    });
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex);
            }
        }

        /// <summary>
        /// Stops the task before closing and sets _closeWindow so OnClosing lets the window close;
        /// the second stop call from OnClosing returns at once through _isStopped.
        /// </summary>
        private void Button_Close_Click(object? sender, RoutedEventArgs e)
        {
            StopRefreshThread();

            _closeWindow = true;
            this.Close();
        }
        protected override void OnClosing(WindowClosingEventArgs e)
        {
            // Stops the task on every close path, not only the close button.
            StopRefreshThread();

            if (this.Owner != null)
            {
                this.Owner.Activate();
            }

            // The title is cleared before the base handler runs.
            this.Title = "";

            base.OnClosing(e);

            //不直接关闭窗口，而是隐藏窗口，为了可以把需要重置的成员变量还原，再次点击时重新显示
            //为了不影响ESC退出窗口(点右上角关闭按钮)，用字段来判断是否继续
            if (!_closeWindow)
            {
                // Cancelling the close and hiding keeps the window object alive; the background
                // task stopped above is not restarted here.
                e.Cancel = true;
                this.Hide();
            }
        }
        #endregion
    }
}
