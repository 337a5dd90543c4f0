/*
 * Creates the video source for a requested type, then sets the index and type on it before
 * returning it.
 */
namespace BusinessLogic.WebRTC.VideoSources
{
    public class VideoSourceFactory
    {
        public static VideoSource GetVideoSource(VideoSrcType type, int videoSrcIndex)
        {
            VideoSource videoSource;
            if (type == VideoSrcType.FullScreen)
            {
                videoSource = new Screen();
            }
            else
            {
                // Every type other than FullScreen gets an AppWindow.
                videoSource = new AppWindow();
            }

            videoSource.VideoSrcIndex = videoSrcIndex;
            videoSource.VideoSourceType = type;
            return videoSource;
        }
    }
}
