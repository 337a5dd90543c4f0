/*
 * Abstract source of a WebRTC conductor; GetInstance asks PlatformManager for the platform
 * assembly's single subclass.
 */
using NativeRTCBridge;

namespace PlatformAbstraction;

public abstract class WebRTCManager
{

    /// <summary>Retrieves the WebRTC conductor.</summary>
    public abstract ManagedConductor GetWebRTCConductor(int micIndex, int speaker);

    public static WebRTCManager GetInstance()
    {
        return PlatformManager.GetClassInstance<WebRTCManager>();
    }
}
