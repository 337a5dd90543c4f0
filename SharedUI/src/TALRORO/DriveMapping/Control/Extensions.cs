/*
 * Adds FormatWith, which calls string.Format on the format string itself.
 */
namespace TALRORO.DriveMapping.Control
{
    internal static class Extensions
    {
        public static string FormatWith(this string s, params object[] args)
        {
            return string.Format(s, args);
        }
    }
}
