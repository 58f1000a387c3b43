using System;

namespace Assets.Scripts.WorldData.Timelogs
{
    /// <summary>
    /// Time arithmetic shared by phases, time windows and durations.
    /// </summary>
    public static class TimeLog
    {
        /// <summary>
        /// True when the hour of the time lies in [startHour, endHour). A window whose end is
        /// before its start wraps past midnight, e.g. 20 to 6 holds 23:00 and 02:00; equal start
        /// and end hold the whole day.
        /// </summary>
        public static bool InHourlyWindow(DateTime time, int startHour, int endHour)
        {
            int hour = time.Hour;
            if (startHour == endHour) return true;
            if (startHour < endHour) return hour >= startHour && hour < endHour;
            return hour >= startHour || hour < endHour;
        }

        /// <summary>
        /// The time both spans share; zero when they only touch or do not meet at all.
        /// </summary>
        public static TimeSpan GetOverlappingTime(DateTime firstStart, DateTime firstEnd, DateTime secondStart, DateTime secondEnd)
        {
            DateTime start = firstStart > secondStart ? firstStart : secondStart;
            DateTime end = firstEnd < secondEnd ? firstEnd : secondEnd;
            return end > start ? end - start : TimeSpan.Zero;
        }
    }
}
