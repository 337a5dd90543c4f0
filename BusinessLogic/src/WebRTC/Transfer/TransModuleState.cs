namespace BusinessLogic.WebRTC.Transfer
{
    /// <summary>Whether the peer lets this session transfer files (the answer to a Trans-Channel2 request).</summary>
    public enum TransModuleState
    {
        Enable,
        Disable
    }
}
