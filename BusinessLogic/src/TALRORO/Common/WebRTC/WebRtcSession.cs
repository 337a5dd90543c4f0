using BusinessLogic.WebRTC.VideoSources;
using NativeRTCBridge;

namespace TALRORO.Common.WebRTC
{
    /// <summary>
    /// One peer connection between a shared device (srcCameraID) and a viewer (remoteViewerID),
    /// carried by a native conductor. Cancel ends it; TokenID names it once it is connected.
    /// Ability holds what the viewer may use: capture, microphone, keyboard and mouse.
    /// </summary>
    public abstract class WebRtcSession
    {
        public string srcCameraID;
        public string remoteViewerID;
        public string SessionID;
        public string TokenID;
        public bool isConnected;
        public bool isCalling;
        public CancellationTokenSource Cancel = new CancellationTokenSource();
        public RemoteEVROVIADeviceAbility Ability = new RemoteEVROVIADeviceAbility();

        protected ManagedConductor conductor;

        public bool IsDataChannelOpen()
        {
            return conductor != null && conductor.IsDataChannelOpen();
        }

        public void DataChannelSendText(string text)
        {
            conductor?.DataChannelSendText(text);
        }

        public void ChangeAudioMicrophone(int micIndex)
        {
            conductor?.ChangeAudioMicrophone(micIndex);
        }

        public void ChangeAudioSpeaker(int speakerIndex)
        {
            conductor?.ChangeAudioSpeaker(speakerIndex);
        }

        public void EnableMicrophone(int status)
        {
            conductor?.EnableMicrophone(status);
        }

        public void ChangeVideoSource(int index, int type)
        {
            conductor?.ChangeVideoSource(index, type);
        }

        public void SetSecureDisplay(string windowIDs, int index)
        {
            conductor?.SetSecureDisplay(windowIDs, index);
        }

        /// <summary>An answer, candidate or other signalling message from this session's viewer.</summary>
        public abstract void OnSignalMessage(string payload);
    }
}
