using System;
using System.Threading.Tasks;
using Avalonia.Threading;

namespace TALRORO.Common.Util
{
    /// <summary>
    /// Runs work off the UI thread and hands its result back to the UI thread.
    /// </summary>
    public static class AsyncUI
    {
        public static void AsyncRun(Action work)
        {
            Task.Run(() => Guard(work));
        }

        /// <summary>work runs in the background, then callback on the UI thread.</summary>
        public static void AsyncRun(Action work, Action callback)
        {
            Task.Run(() =>
            {
                Guard(work);
                Dispatcher.UIThread.Post(() => Guard(callback));
            });
        }

        /// <summary>work runs in the background, then callback gets its result on the UI thread.</summary>
        public static void AsyncRun<T>(Func<T> work, Action<T> callback)
        {
            Task.Run(() =>
            {
                T result = default(T);
                Guard(() => result = work());
                Dispatcher.UIThread.Post(() => Guard(() => callback(result)));
            });
        }

        /// <summary>Like AsyncRun, and the message says in the log what runs.</summary>
        public static void AsyncRunWithMessage(Action work, string message)
        {
            LogUtil.LogInfo(message);
            AsyncRun(work);
        }

        /// <summary>Runs action on the UI thread and waits for it.</summary>
        public static void RunOnUISync(Action action)
        {
            if (Dispatcher.UIThread.CheckAccess())
            {
                action();
            }
            else
            {
                Dispatcher.UIThread.Invoke(action);
            }
        }

        private static void Guard(Action action)
        {
            try
            {
                action?.Invoke();
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex);
            }
        }
    }
}
