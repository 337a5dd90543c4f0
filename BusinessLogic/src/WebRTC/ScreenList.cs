/*
 * Pairs a video source index with a display name.
 */
namespace BusinessLogic.WebRTC
{
    public class ScreenList
    {
        public int VideoSrcIndex { get; set; }
        public string Name { get; set; }
    }
}
