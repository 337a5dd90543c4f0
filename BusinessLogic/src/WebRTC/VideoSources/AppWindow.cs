/*
 * Reports where one application window sits and how large it is, reading its rectangle through the
 * shared window manager instance.
 */
using TALRORO.Common.Util;
using static PlatformAbstraction.AppWindowManager;
using System;
using static BusinessLogic.Utils.AppWindowInstance;

namespace BusinessLogic.WebRTC.VideoSources
{
    class AppWindow : VideoSource
    {
        protected override VideoSrcSize GetVideoSizeInternal()
        {
            // Specific window screenshot
            if (VideoSrcIndex >= 0)
            {
                // The source index is used as the native window handle.
                IntPtr intPtr = new IntPtr(VideoSrcIndex);
                RECT rect;
                if (Instance.appWinManager.GetWindowAsRect(intPtr, out rect))
                {
                    // Edges Left 100, Right 900, Top 50, Bottom 650 give width 800, height 600 at
                    // (100, 50).
                    return new VideoSrcSize
                    {
                        Width = rect.Right - rect.Left,
                        Height = rect.Bottom - rect.Top,
                        X = (float)rect.Left,
                        Y = (float)rect.Top
                    };
                }
                else
                {
                    LogUtil.LogError($"Failed to get window position; srcIndex={VideoSrcIndex}");
                }
            }

            // Negative indexes and failed lookups both end here, with every field -1.
            return new VideoSrcSize
            {
                Height = -1,
                Width = -1,
                X = -1,
                Y = -1
            };
        }
    }
}
