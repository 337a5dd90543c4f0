using System.Collections.Concurrent;

namespace BusinessLogic.WebRTC.BlackHole
{
    /// <summary>The masked areas, by the ID of the window that registered each.</summary>
    public class BlackHoleRectsManager
    {
        public static BlackHoleRectsManager Instance { get; } = new BlackHoleRectsManager();

        private readonly ConcurrentDictionary<string, BlackHoleRect> rects = new ConcurrentDictionary<string, BlackHoleRect>();

        public void registerBlackHoleRect(string windowId, BlackHoleRect rect)
        {
            if (windowId != null)
                rects[windowId] = rect;
        }

        public void unRegisterBlackHoleRect(string windowId)
        {
            if (windowId != null)
                rects.TryRemove(windowId, out _);
        }
    }
}
