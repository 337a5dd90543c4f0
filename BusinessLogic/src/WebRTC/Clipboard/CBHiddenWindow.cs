using System.Collections.Concurrent;
using PlatformAbstraction;
using TALRORO.Common.Util;

namespace BusinessLogic.WebRTC.Clipboard
{
    /// <summary>
    /// Watches the local clipboard (through the platform's clipboard watcher) and keeps the two
    /// echo queues: text that arrived from a peer is queued, so its clipboard change is not sent
    /// back. controlledSideQueue holds text from controlled sides, viewerSideQueue text from
    /// viewers.
    /// </summary>
    public static class CBHiddenWindow
    {
        private const int MaxQueued = 10;

        public static readonly ConcurrentQueue<string> controlledSideQueue = new ConcurrentQueue<string>();
        public static readonly ConcurrentQueue<string> viewerSideQueue = new ConcurrentQueue<string>();

        public static event EventHandler<ClipboardEventArgs> ClipboardDataUpdated;

        static CBHiddenWindow()
        {
            try
            {
                PlatformManager.GetKeyMouseSimulator().addClipboardWatcher(OnClipboardChanged);
            }
            catch (Exception ex)
            {
                // No platform assembly loaded: peers' text is still queued, local changes are not seen.
                LogUtil.LogError(ex);
            }
        }

        private static void OnClipboardChanged()
        {
            try
            {
                ClipboardDataUpdated?.Invoke(null, new ClipboardEventArgs(TextCopy.ClipboardService.GetText()));
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex);
            }
        }

        public static void AddDataToQueue(ConcurrentQueue<string> queue, string data)
        {
            queue.Enqueue(data);
            while (queue.Count > MaxQueued && queue.TryDequeue(out _))
            {
            }
        }

        public static bool CheckIfDataExists(ConcurrentQueue<string> queue, string data)
        {
            return queue.Contains(data);
        }
    }
}
