/*
 * Holds three boolean settings, SrcCapture, Microphone and KBMouse, each a plain property over a
 * private field initialized to true, so a new instance has all three enabled.
 */
namespace BusinessLogic.WebRTC.VideoSources
{
    public class RemoteEVROVIADeviceAbility
    {
        private bool _SrcCapture = true;
        private bool _Microphone = true;
        private bool _KBMouse = true;
        public bool SrcCapture
        {
            get => _SrcCapture;
            set => _SrcCapture = value;
        }
        public bool Microphone
        {
            get => _Microphone;
            set => _Microphone = value;
        }
        public bool KBMouse
        {
            get => _KBMouse;
            set => _KBMouse = value;
        }
    }
}
