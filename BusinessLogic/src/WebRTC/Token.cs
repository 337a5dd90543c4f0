using BusinessLogic.WebRTC.VideoSources;

namespace BusinessLogic.WebRTC
{
    /// <summary>One viewer's session on this device, as the permission window shows it.</summary>
    public class Token
    {
        public string TokenID;
        public string RemotePcName;
        /// <summary>False for a session opened without a user at the device (service, log-on screen).</summary>
        public bool IsConnectByUser = true;
        public List<VideoSource> VideoSources = new List<VideoSource>();
    }
}
