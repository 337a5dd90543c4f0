using System;
using System.Runtime.InteropServices;

namespace TALRORO.Common.Util
{
    /// <summary>Whether this program runs as a packaged (Microsoft Store) app.</summary>
    public static class StoreHelper
    {
        private const int APPMODEL_ERROR_NO_PACKAGE = 15700;

        /// <summary>True when the process has a package identity; always false off Windows.</summary>
        public static bool IsRunningAsUwp()
        {
            if (!OperatingSystem.IsWindows() || !OperatingSystem.IsWindowsVersionAtLeast(6, 2))
            {
                return false;
            }
            try
            {
                int length = 0;
                return GetCurrentPackageFullName(ref length, null) != APPMODEL_ERROR_NO_PACKAGE;
            }
            catch (EntryPointNotFoundException)
            {
                return false;
            }
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetCurrentPackageFullName(ref int packageFullNameLength, char[] packageFullName);
    }
}
