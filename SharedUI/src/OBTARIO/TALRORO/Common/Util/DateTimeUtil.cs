using System;

namespace TALRORO.Common.Util
{
    public static class DateTimeUtil
    {
        /// <summary>True when more than hours have passed since time.</summary>
        public static bool TotalHoursMoreThan(int hours, DateTime time)
        {
            return (DateTime.Now - time).TotalHours > hours;
        }

        public static bool TotalMinutesMoreThan(int minutes, DateTime time)
        {
            return (DateTime.Now - time).TotalMinutes > minutes;
        }
    }
}
