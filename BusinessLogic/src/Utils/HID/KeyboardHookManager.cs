namespace BusinessLogic.Utils.HID
{
    /// <summary>
    /// The viewer's low-level keyboard hook, which on Windows keeps keys such as the Windows key
    /// for the remote desktop. The viewer only releases it; off Windows none is installed.
    /// </summary>
    public class KeyboardHookManager : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
