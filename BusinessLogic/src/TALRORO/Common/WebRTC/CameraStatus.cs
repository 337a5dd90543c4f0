namespace TALRORO.Common.WebRTC
{
    /// <summary>A shared device's state as the signalling hub reports it.</summary>
    public enum CameraStatus
    {
        offline = 0,
        online = 1,
        connectlanip = 2
    }
}
