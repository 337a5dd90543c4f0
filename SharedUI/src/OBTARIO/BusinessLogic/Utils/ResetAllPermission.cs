using System.Diagnostics;
using System.Runtime.InteropServices;
using TALRORO.Common.Util;

namespace BusinessLogic.Utils
{
    /// <summary>
    /// Resets the macOS privacy permissions of this app (tccutil), so that the system asks again.
    /// Type 0 resets all, 1 screen recording, 2 microphone, 3 accessibility. Other systems keep no
    /// such permissions, so nothing happens there.
    /// </summary>
    public static class ResetAllPermission
    {
        private const string BundleID = "com.WellaNo.TeamAnywhere";

        public static void ResetPermissionOption(int type)
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                return;
            string service = type switch
            {
                1 => "ScreenCapture",
                2 => "Microphone",
                3 => "Accessibility",
                _ => "All"
            };
            LogUtil.LogInfo($"ResetPermissionOption type={type}, service={service}");
            Process.Start(new ProcessStartInfo("tccutil", $"reset {service} {BundleID}") { UseShellExecute = false })?.WaitForExit();
        }
    }
}
