/*
 * Describes one timed phase of the game hour, loaded from a data row, and tests whether a given
 * time falls inside it.
 */
namespace Assets.Scripts.WorldData.Phases
{
    using System;
    using System.Data;

    using Assets.Scripts.WorldData.Timelogs;

    public class Phase
    {
        public enum Phases
        {
            PREPARE_ORDER,
            DO_ORDERS,
            EVENTS,
            TRY_ZOMBIE_ATTACK,
            INJURY_UPDATE,
            ZOMBIE_MOVE,
            TRAP_UPDATE,
            TRY_END_GAME
        }

        public Phases Flag { get; private set; }

        public int StartMinute { get; private set; }
        public int EndMinute { get; private set; }

        public int WindowStart { get; private set; }
        public int WindowEnd { get; private set; }

        /// <summary>
        /// A phase is hour-restricted only when WindowStart is above zero; zero or negative windows
        /// leave it active in every hour.
        /// </summary>
        private bool IsRestricted { get { return WindowStart > 0; } }

        public Phase(DataRow r)
        {
            Flag = (Phases)Dalrolin.Data.DataRowUtilities.GetEnum(r, typeof(Phases), "short_name");

            StartMinute = Dalrolin.Data.DataRowUtilities.GetInt32(r, "start_minute");
            EndMinute = Dalrolin.Data.DataRowUtilities.GetInt32(r, "end_minute");

            WindowStart = Dalrolin.Data.DataRowUtilities.GetInt32(r, "window_start");
            WindowEnd = Dalrolin.Data.DataRowUtilities.GetInt32(r, "window_end");

            // One is positive and the other is negative 
            if (WindowEnd * WindowStart < 0)
            {
                // A zero in either value makes the product zero and passes; start 6 with end -2
                // gives -12 and throws.
                throw new Exception("Phase window partially set - start and end must both be positive or negative");
            }
      
        }

        public bool IsActive(DateTime currentTime)
        {
            if (IsRestricted && !TimeLog.InHourlyWindow(currentTime, WindowStart, WindowEnd)) return false;

            // Minutes form a half-open range: start 0, end 15 is active for minutes 0 to 14, so
            // adjacent phases can share a boundary minute.
            return (currentTime.Minute >= StartMinute) && (currentTime.Minute < EndMinute);
        }
    }
}
