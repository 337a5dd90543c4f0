namespace TALRORO.Common.WebRTC
{
    /// <summary>
    /// A session as the remote-control model drives it: the model hands in how to reach the
    /// signalling hub, its session list and the UI, then calls CreateSession.
    /// </summary>
    public abstract class OBTARIOWebRTCSession : WebRtcSession
    {
        /// <summary>(message, camera ID, viewer ID) to the viewer through the hub.</summary>
        public Action<string, string, string> SendMessage;
        public Action<string, string, OBTARIOWebRTCSession> CheckUserList;
        public Action<string, OBTARIOWebRTCSession> UpdateUserList;
        /// <summary>(token ID, camera ID, viewer ID, closed by user, closed by remote)</summary>
        public Action<string, string, string, bool, bool> RemoveWebRTCSession;
        /// <summary>(token ID, result, camera ID, viewer ID)</summary>
        public Action<string, bool, string, string> Connected;
        public Action<string> CheckTokenID;
        /// <summary>(type, sub type, token ID, remote device, camera ID, viewer ID)</summary>
        public Action<string, string, string, string, string, string> HandleMediaRequest;
        /// <summary>(calling, token ID, result code)</summary>
        public Action<bool, string, string> ChangeCallStatus;
        public Action<int, int> OnUpdateToNormal;
        public Action<string, string> ShowMessageBox;

        public abstract void CreateSession(string remoteID, WebRTCServerSignalR.CameraSource cam, bool isViewer, int width, int height, int shareIndex, int shareType);
    }
}
