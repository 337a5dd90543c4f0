using System;

namespace CloudDrive
{
    /// <summary>The exe's entry: the start itself is MainUI.Program in the UI assembly.</summary>
    internal static class CloudDriveStart
    {
        [STAThread]
        private static void Main(string[] args)
        {
            MainUI.Program.Main(args);
        }
    }
}
