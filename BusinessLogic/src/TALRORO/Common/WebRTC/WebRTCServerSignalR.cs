using System.Collections.Concurrent;

namespace TALRORO.Common.WebRTC
{
    /// <summary>
    /// What every signalling client keeps: the devices it registers and its peer sessions, keyed
    /// by viewer ID plus camera ID until a session has a token, then by token ID.
    /// </summary>
    public abstract class WebRTCServerSignalR : IDisposable
    {
        /// <summary>One device this client shares, registered with the hub under ID.</summary>
        public class CameraSource
        {
            public string name;
            public string ID;
            public int width;
            public int height;
        }

        /// <summary>A viewer that has been offered a session, with its start.</summary>
        public class RemoteView
        {
            public string sessionID;
            public string viewerID;
            public string cameraID;
            public DateTime startTime;
        }

        public ConcurrentDictionary<string, WebRtcSession> UserList = new ConcurrentDictionary<string, WebRtcSession>();
        public List<RemoteView> RemoteViewList = new List<RemoteView>();
        public bool isconnect = false;

        public abstract void Dispose();
    }
}
