using Avalonia.Media.Imaging;

namespace BusinessLogic.WebRTC.VideoSources
{
    /// <summary>One shareable screen or window as the source lists give it.</summary>
    public class EVROVIAWndInfo
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public Bitmap Thumbnail { get; set; }
    }
}
