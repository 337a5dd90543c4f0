namespace BusinessLogic.WebRTC.Transfer.data
{
    /// <summary>The kind of an UPDATE message of a transfer task (its "act").</summary>
    public enum TaskUpdateType
    {
        Progress,
        Finish,
        Issue,
        OneProcessingFinished
    }
}
