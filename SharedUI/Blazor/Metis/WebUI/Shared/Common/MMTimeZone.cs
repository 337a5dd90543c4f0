using System.Globalization;

namespace Metis.WebUI.Shared.Common
{
    /// <summary>
    /// Shows server times in the system's time zone (SystemInfo.TimeZoneDate, an offset such as "-05:00").
    /// </summary>
    public static class MMTimeZone
    {
        /// <summary>
        /// The UTC time at that offset; an empty or unreadable offset leaves the time as it is.
        /// </summary>
        public static DateTime GetTimeZone(DateTime date, string timeZoneDate)
        {
            if (string.IsNullOrEmpty(timeZoneDate)
                || !TimeSpan.TryParse(timeZoneDate.TrimStart('+'), CultureInfo.InvariantCulture, out var offset))
                return date;
            return DateTime.SpecifyKind(date, DateTimeKind.Utc).Add(offset);
        }
    }
}
