namespace SharedUI.ViewModel
{
    /// <summary>A message from a WebView page: {"MsgType": "...", "MSG": "..."}.</summary>
    public class RTCMSG
    {
        public string MsgType { get; set; }
        public string MSG { get; set; }
    }
}
