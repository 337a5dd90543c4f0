namespace BusinessLogic.WebRTC.Transfer.data
{
    /// <summary>The way a transfer task moves a file; tasks keep it as its name (TransferTask.TransAction).</summary>
    public enum TransAction
    {
        Upload,
        Download
    }
}
