namespace BusinessLogic.WebRTC.Transfer.data
{
    /// <summary>
    /// The way a transfer task moves a file (Upload, Download; tasks keep it as its name in
    /// TransferTask.TransAction), and the file commands of the browse window on the remote side.
    /// </summary>
    public enum TransAction
    {
        Upload,
        Download,
        DOWNLOAD,
        LIST,
        RENAME,
        DELETE,
        CREATEDIR,
        CREATE_FOLDER
    }
}
