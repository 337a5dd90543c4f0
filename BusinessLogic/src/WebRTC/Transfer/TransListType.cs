namespace BusinessLogic.WebRTC.Transfer
{
    /// <summary>Which list of TransferTaskManager changed: the running tasks or the history.</summary>
    public enum TransListType
    {
        Transfering,
        History
    }
}
