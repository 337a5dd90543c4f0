namespace BusinessLogic.WebRTC.VideoSources
{
    /// <summary>
    /// What the conductor captures: a screen or an application window, named by index (a window
    /// handle for windows) and type.
    /// </summary>
    public abstract class VideoSource
    {
        public int VideoSrcIndex { get; set; }
        public VideoSrcType VideoSourceType { get; set; }

        /// <summary>The source's size and position on the desktop; all -1 when unknown.</summary>
        public VideoSrcSize GetVideoSize()
        {
            return GetVideoSizeInternal();
        }

        protected abstract VideoSrcSize GetVideoSizeInternal();
    }
}
