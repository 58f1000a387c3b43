/*
 * A world note pinned to a calendar day; the constructor drops the time of day, so 14:30 on a date
 * is stored as midnight.
 */
using System;

namespace Assets.Scripts.WorldData.Places.Data
{
    public class CalendarNote : WorldNote
    {
        public DateTime Day { get; private set; }

        public CalendarNote(DateTime day, string text, Symbols symbol, DateTime? creationTime)
            : base(text, symbol, creationTime)
        {
            Day = new DateTime(day.Year, day.Month, day.Day);
        }
    }
}
