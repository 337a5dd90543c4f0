using NativeRTCBridge;

namespace PlatformAbstraction.Linux;

/// <summary>The conductor over the native WebRTC library: screen 0 at 25 frames a second, with the chosen microphone.</summary>
public class LinuxWebRTCManager : WebRTCManager
{
    public override ManagedConductor GetWebRTCConductor(int micIndex, int speaker)
    {
        return new ManagedConductor(0, 0, 25, micIndex);
    }
}
