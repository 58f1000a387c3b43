/*
 * Repairs power at this building or a bordering location. Execute hands WorkOnNextTarget the first
 * broken on-grid place, and a result of GOOD or better repairs it and records who did it. Report
 * turns those records into a diary entry, then resets.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.Utilities;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Player.Diary.Categories;

namespace Assets.Scripts.WorldData.Orders
{
    /// <summary>
    /// Order that has assigned survivors repair broken power at their building or on the grid
    /// right next to it; a good roll mends one break.
    /// </summary>
    public class FixPower : Order
    {
        /// <summary>
        /// Locations each survivor repaired since the last reset. RecordFor fills it and ResetOrEnd
        /// clears it.
        /// </summary>
        private readonly Dictionary<AgentWorldData, List<Location>> _recentRepairs = new Dictionary<AgentWorldData, List<Location>>();

        public FixPower(OrderTemplate template, Location loc) : base(template, loc)
        {
        }

        private List<Location> Broken
        {
            get
            {
                // This building comes first, then its neighbours. Distinct drops repeats, and only
                // on-grid broken places count.
                return new[] { Location }.Concat(Location.Borders.BorderLocations.Values)
                    .Where(l => l.Power.IsOnGrid && l.Power.IsBroken).Distinct().ToList();
            }
        }

        public override bool IsAvailable()
        {
            return base.IsAvailable() && AvailableIf(Broken.Any(), "There is no broken power here to fix. ");
        }

        public override void Execute()
        {
            WorkOnNextTarget(() => Broken.FirstOrDefault(), (agent, target, result) =>
            {
                // A result below GOOD leaves the power broken and records nothing.
                if (result < Results.GOOD)
                {
                    return;
                }
                target.Power.Repair();
                RecordFor(_recentRepairs, agent, target);
            });
        }

        public override void Report()
        {
            var report = new StringBuilder();
            if (_recentRepairs.Any())
            {
                var fixedPlaces = _recentRepairs.SelectMany(r => r.Value).Distinct().ToList();
                // Says "at the" this building when it was among the places repaired, and "nearby"
                // otherwise.
                report.Append(_recentRepairs.Keys.FirstNames() + " fixed the power " + (fixedPlaces.Contains(Location) ? "at the " + Location.Name.ToLower() : "nearby") + ". ");
            }
            else if (Assigned.Living().Any())
            {
                report.Append(Assigned.Living().FirstNames() + " couldn't fix the power yet. ");
            }
            if (report.Length > 0)
            {
                var entry = new PowerRepairEntry(Location, report.ToString());
                SendWorkEntryToDiary(entry);
            }
            ResetOrEnd();
        }

        public override void ResetOrEnd()
        {
            base.ResetOrEnd();
            // Cleared after the base reset, so the next report covers only new repairs.
            _recentRepairs.Clear();
        }
    }
}
