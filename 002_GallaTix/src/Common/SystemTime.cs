/*
 * Provides a settable clock and source time zone, so tests can fix the current time, and converts
 * that time into the Windows "W. Europe Standard Time" zone.
 */
using System;

namespace GallaTix.Common
{
    internal static class SystemTime
    {
        private static DateTime? time;
        private static TimeZoneInfo timeZone;

        internal static DateTime Now
        {
            get { return time ?? DateTime.Now; }
            set { time = value; }
        }

        internal static TimeZoneInfo TimeZoneInterval
        {
            get
            {
                return timeZone ?? TimeZoneInfo.Local;
            }

            set
            {
                timeZone = value;
            }
        }

        internal static DateTime GetTimeZoneAdjustedDate()
        {
            var timeZoneId = "W. Europe Standard Time";
            var now = Now;
            // Treats Now as a time in TimeZoneInterval. FindSystemTimeZoneById throws if that zone
            // id is not installed.
            var cetTime = TimeZoneInfo.ConvertTime(now, TimeZoneInterval, TimeZoneInfo.FindSystemTimeZoneById(timeZoneId));
            return cetTime;
        }
    }
}
