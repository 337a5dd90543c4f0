namespace TALRORO.Common.WebRTC.SignalRConnHub
{
    /// <summary>Where an auth-code check was started; the answer carries it back.</summary>
    public enum CheckDeviceIDAction
    {
        Connect = 0,
        HistoryList = 1
    }
}
