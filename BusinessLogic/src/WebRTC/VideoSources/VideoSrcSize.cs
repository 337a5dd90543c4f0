namespace BusinessLogic.WebRTC.VideoSources
{
    public class VideoSrcSize
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
    }
}
