namespace TALRORO.Common.WebRTC.SignalRConnHub
{
    /// <summary>Why the signalling hub could not deliver a message.</summary>
    public enum CallResult
    {
        Success = 0,
        Offline = 1,
        Failed = 2
    }
}
