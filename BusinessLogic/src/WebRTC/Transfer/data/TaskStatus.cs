namespace BusinessLogic.WebRTC.Transfer.data
{
    /// <summary>The state of a transfer task; tasks keep it as its name (TransferTask.TransStatus).</summary>
    public enum TaskStatus
    {
        Waiting,
        Started,
        Paused,
        Failed,
        Error
    }
}
