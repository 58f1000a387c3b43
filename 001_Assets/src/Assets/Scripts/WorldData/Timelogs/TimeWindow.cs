/*
 * Reads a named window of whole hours from a data row and tests times against it. The constructor
 * sets the flag and both hours once. IsInWindow passes the two hours to TimeLog.InHourlyWindow,
 * and ToString prints them as zero-padded clock hours.
 */
using System;
using System.Data;
using Assets.Scripts.WorldData.Templates;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Timelogs
{
    /// <summary>
    /// A named daily window of whole hours (day, night, sunrise, ...), read from a data row.
    /// </summary>
    public class TimeWindow : DataTemplate
    {
        public enum Flags
        {
            ANYTIME,
            DAY,
            NIGHT,
            DAWN,
            DUSK,
            SUNRISE,
            SUNSET
        }

        public Flags Flag { get; private set; }
        public int StartHour { get; private set; }
        public int EndHour { get; private set; }

        public TimeWindow(DataRow r, Database db) : base(r, db)
        {
            // The short_name column is read as a member of Flags.
            Flag = (Flags)r.GetEnum(typeof(Flags), "short_name");
            StartHour = r.GetInt32("start_hour");
            EndHour = r.GetInt32("end_hour");
        }

        public bool IsInWindow(DateTime time)
        {
            return TimeLog.InHourlyWindow(time, StartHour, EndHour);
        }

        public override string ToString()
        {
            // For example, DAY with hours 6 and 18 prints "DAY (06:00 - 18:00)".
            return Flag + " (" + StartHour.ToString("00") + ":00 - " + EndHour.ToString("00") + ":00)";
        }
    }
}
