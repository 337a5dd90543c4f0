/*
 * Holds one static CommandServer for transfer commands. It is created lazily with a double-checked
 * lock on two fixed ports and started without awaiting. Restart stops it and starts a new one with
 * the restart flag set, which passes the server's restart-completed port on through
 * OnTransServerRestarted.
 */
using BusinessLogic.Interaction.Server;
using System;

namespace BusinessLogic.WebRTC.Transfer.util
{
    public class TransCmdServerManager
    {
        private static readonly object _lockObj = new object();
        /// <summary>
        /// Volatile so the unlocked null check sees writes made inside the lock by other threads.
        /// </summary>
        private static volatile CommandServer transSver = null;
        public static event Action<int>? OnTransServerRestarted;
        /// <summary>The port the transfer's command server listens on, 0 while it is not started.</summary>
        public static int Port => transSver?.Port ?? 0;

        public static void StartTransCMDServer(bool IsRestart = false)
        {
            if (transSver == null)
            {
                lock (_lockObj)
                {
                    if (transSver == null)
                    {
                        transSver = new CommandServer();
                        transSver.SetPorts(41960, 41961);
                        transSver.SetUsePortForTrans();
                        if (IsRestart)
                        {
                            transSver.OnRestartCompleted = (port) =>
                            {
                                OnTransServerRestarted?.Invoke(port); // 触发事件
                            };
                        }
                        // Not awaited, so StartTransCMDServer returns while the server is still
                        // starting.
                        transSver.StartAsync(IsRestart);
                    }
                }
            }
        }
        public static void StopTansCMDServer()
        {
            lock (_lockObj)
            {
                if (transSver != null)
                {
                    transSver.Stop();
                    transSver = null;
                }
            }
        }
        public static void RestartTransCMDServer()
        {
            // Stop and start take the lock separately; if another thread creates a server in
            // between, the start call finds it non-null and does not attach the restart callback.
            StopTansCMDServer();

            StartTransCMDServer(true);
        }
    }
}
