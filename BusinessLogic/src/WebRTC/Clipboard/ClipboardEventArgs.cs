namespace BusinessLogic.WebRTC.Clipboard
{
    public class ClipboardEventArgs : EventArgs
    {
        public string ClipboardData { get; }

        public ClipboardEventArgs(string clipboardData)
        {
            ClipboardData = clipboardData;
        }
    }
}
