using System;
using System.Data;
using Assets.Scripts.WorldData.Templates;
using Dalrolin.Data;
using Dalrolin.Unity.Entities;

namespace Assets.Scripts.WorldData.Timelogs
{
    /// <summary>
    /// A span of hours counted from the start of the active sector, read from a data row; a
    /// negative maximum leaves the span open-ended.
    /// </summary>
    public class TimeDuration : DataTemplate
    {
        public enum Flags
        {
            AT_LEAST_WEEK
        }

        public Flags Flag { get; private set; }
        public int MinHours { get; private set; }
        public int MaxHours { get; private set; }

        public TimeDuration(DataRow r, Database db) : base(r, db)
        {
            Flag = (Flags)r.GetEnum(typeof(Flags), "short_name");
            MinHours = r.GetInt32("min_hours");
            MaxHours = r.GetInt32("max_hours");
        }

        /// <summary>
        /// Measures the game time passed since the active sector started.
        /// </summary>
        public bool IsInWindow()
        {
            TimeSpan passed = TimeManager.GameWorldTime - DomainGameEntity.CurrentModel.ActiveSector.Time.StartTime;
            if (passed.TotalHours < MinHours) return false;
            return MaxHours < 0 || passed.TotalHours <= MaxHours;
        }

        public override string ToString()
        {
            return Flag + " (" + MinHours + "h - " + (MaxHours < 0 ? "open" : MaxHours + "h") + ")";
        }
    }
}
