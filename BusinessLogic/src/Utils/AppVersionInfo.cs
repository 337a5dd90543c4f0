/*
 * Reads the entry assembly's version and exposes its parts and its full string form, rereading the
 * version on every call.
 */
using System;
using System.Reflection;

namespace BusinessLogic.Utils
{
    public static class AppVersionInfo
    {
        private static Version GetVersionObject()
        {
            var version = Assembly.GetEntryAssembly()?.GetName().Version;

            return version ?? new Version(0, 0, 0, 0);
        }

        public static int GetMajorVersion()
        {
            return GetVersionObject().Major;
        }

        public static int GetMinorVersion()
        {
            return GetVersionObject().Minor;
        }

        public static int GetRevisionNumber()
        {
            return GetVersionObject().Build;
        }

        public static int GetBuildNumber()
        {
            return GetVersionObject().Revision;
        }

        public static string GetFullVersionString()
        {
            return GetVersionObject().ToString();
        }
    }
}
