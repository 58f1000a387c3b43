/*
 * Records a sector's start and end times and answers time-window questions against the current
 * game world time. Window definitions are looked up in the scenario's misc templates. TimePassed
 * is measured from StartTime: a start of 08:00 with a game time of 10:30 gives 2:30.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.WorldData.Timelogs;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Places.Data
{
    public class TimeData
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        private readonly Sector _sector;

        //Calculations
        public TimeSpan TimePassed { get { return TimeManager.GameWorldTime - StartTime; } }

        public TimeData(Sector sector)
        {
            _sector = sector;
        }

        public bool IsInTimeWindow(TimeWindow.Flags window)
        {
            return _sector.Scenario.Data.MiscTemplates.GetTimeWindow(window).IsInWindow(TimeManager.GameWorldTime);
        }

        public HashSet<TimeWindow.Flags> ActiveTimeWindows()
        {
            // Collects the flag of each window that contains the current time; the set is empty
            // when none does.
            return _sector.Scenario.Data.MiscTemplates.GetTimeWindows().Where(tw => tw.IsInWindow(TimeManager.GameWorldTime)).Select(tw => tw.Flag).ToHashSet();
        }
    }
}
