/*
 * Tells whether the running OS version, as reported by Environment.OSVersion, is at least a given
 * major.minor.
 */
using System;
using System.Reflection.Emit;

namespace BusinessLogic.Utils
{
    public class CheckMacSystemVersion
    {
        public static bool IsMacOSVersionMin(int major, int minor)
        {
            // Only major and minor are compared: with OS 12.3, (12, 0) and (11, 9) give true,
            // while (12, 4) and (13, 0) give false.
            var os = Environment.OSVersion.Version;

            // MAJOR
            if (os.Major > major)
                return true;

            // Minor
            else if (os.Major == major && os.Minor >= minor)
                return true;

            // 都不满足
            return false;
        }
    }
}
