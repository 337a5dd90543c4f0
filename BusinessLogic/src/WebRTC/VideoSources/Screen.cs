using PlatformAbstraction;
using TALRORO.Common.Util;
using static BusinessLogic.Utils.AppWindowInstance;

namespace BusinessLogic.WebRTC.VideoSources
{
    /// <summary>A whole screen; its index is the screen's id in the platform's screen list.</summary>
    class Screen : VideoSource
    {
        protected override VideoSrcSize GetVideoSizeInternal()
        {
            AppWindowManager.RECT rect;
            if (Instance.appWinManager.GetWindowAsRect(new IntPtr(VideoSrcIndex), out rect))
            {
                return new VideoSrcSize
                {
                    Width = rect.Right - rect.Left,
                    Height = rect.Bottom - rect.Top,
                    X = rect.Left,
                    Y = rect.Top
                };
            }
            LogUtil.LogError($"Failed to get screen position; srcIndex={VideoSrcIndex}");
            return new VideoSrcSize { Height = -1, Width = -1, X = -1, Y = -1 };
        }
    }
}
