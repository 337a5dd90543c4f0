/*
 * A process-wide singleton that forwards folder-reload requests to one subscriber delegate. In
 * app-sandbox mode it can also poll a folder until access is granted and then send a single
 * reload. `StartMonitoring` replaces any poll already running, and `StopMonitoring` cancels it and
 * clears the token source. Outside the sandbox the first pass of the loop cancels itself, so no
 * reload is sent.
 */
using PlatformAbstraction;
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace BusinessLogic.WebRTC.Transfer.filefolder
{
    public class MessageBack
    {
        // 简单双重锁定检查
        private static MessageBack m_Instacne = null;
        private static readonly object m_SyncLock = new object();

        /// <summary>
        /// Double-checked locking: the lock is taken only while no instance exists, and the second
        /// check stops two threads from each creating one.
        /// </summary>
        public static MessageBack Instance
        {
            get
            {
                // 第一次检查
                if (m_Instacne == null)
                {
                    // 加锁
                    lock (m_SyncLock) 
                    {
                        // 第二次检查
                        if (m_Instacne == null)
                        {
                            // 创建单例实例
                            m_Instacne = new MessageBack();
                        }
                    }
                }
                return m_Instacne;
            }
        }

        public enum ActionBack
        {
            ReloadLocal,
            ReloadRemote,
            // A permission watch (started as Authorization) ends in a refresh of its folder.
            Refresh,
            /// <summary>
            /// `Authorization` has the same value as `Refresh`, so a handler receives identical
            /// values for both and cannot tell them apart.
            /// </summary>
            Authorization = Refresh
        }

        /// <summary>
        /// A single subscriber slot. Assigning it replaces the previous handler, and while it is
        /// null `ReloadPath` does nothing.
        /// </summary>
        public Action<ActionBack, string> MessageReturnBack;


        public void ReloadPath(string path, ActionBack actionBack)
        {
            if (MessageReturnBack != null)
            {
                MessageReturnBack(actionBack, path);
            }
        }

        private CancellationTokenSource _cts;

        /// <summary>
        /// Only one poll runs per instance, because a new call cancels the previous token source
        /// first. With no interval the folder is checked every 2 seconds.
        /// </summary>
        public void StartMonitoring(string path, ActionBack actionBack, TimeSpan? interval = null)
        {
            // 检查是否已经在监控中，如果是，则先停止
            if (_cts != null)
            {
                StopMonitoring();
            }

            _cts = new CancellationTokenSource();

            // 设置默认检查间隔为2秒
            var checkInterval = interval ?? TimeSpan.FromSeconds(2);
            // 启动异步任务进行监控
            Task.Run(async () =>
            {
                while (_cts.IsCancellationRequested == false)
                {
                    try
                    {
                        var fileIcon = FilesIcon.GetInstance();
                        // The permission check and reload happen only in the sandbox. Anywhere
                        // else the loop ends after its first pass.
                        if (fileIcon.IsAppSandbox())
                        {
                            //今日在mas版本上，检查打开文件夹是否有权限，是否可以枚举文件，如果可以，停止监控，刷新文件列表
                            if (DirectoryHelper.HasFolderPermission(path))
                            {
                                // Polling stops before the reload, so the reload for this grant is
                                // sent once.
                                StopMonitoring();
                                ReloadPath(path, actionBack);
                            }
                        }
                        else
                        {
                            // 停止监控                            
                            _cts?.Cancel();
                        }
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        // Access errors are logged and the loop goes on to the next check after
                        // the delay.
                        TALRORO.Common.Util.LogUtil.LogError(ex);
                    }

                    // The delay observes the token, so a cancellation made during the wait ends
                    // the loop through the delay's cancellation exception instead of waiting out
                    // the interval.
                    await Task.Delay(checkInterval, _cts.Token);
                    }
            });
        }

        /// <summary>
        /// Cancels the current loop and clears the field so the next `StartMonitoring` creates a
        /// fresh source. Calling it with nothing running does nothing.
        /// </summary>
        public void StopMonitoring()
        {
            // 安全地释放 CancellationTokenSource
            if (_cts != null)
            {
                _cts?.Cancel();
                _cts = null;
            }            
        }
    }
}
