/*
 * Turns the diary's power-loss and repair entries since this event's last run into a single power
 * entry in the diary. The constructor collects the locations and Execute writes the text. Execute
 * then logs the run time, which the next run's constructor reads as its starting point.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.Utilities;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Autoevents
{
    /// <summary>
    /// Sums up what happened to the power grid since this event last ran (or since the start):
    /// the places that lost power and are still broken, and those brought back, as a power entry
    /// in the diary.
    /// </summary>
    public class PowerHandling : AutoEvent
    {
        public HashSet<Location> FixedPower { get; private set; }
        public HashSet<Location> NewBrokenPower { get; private set; }

        public PowerHandling(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents)
            : base(template, location, focalAgents)
        {
            // If this event has never been logged, the summary covers everything since the game
            // began.
            var since = Events.GetLastOccuranceOfEvent(Template) ?? Town.Time.StartTime;
            var entries = Town.Players.ActivePlayer.Diary.GetEntriesSince(since);

            // Only places still broken now are listed. A place that was broken and then repaired
            // within the window shows up only in FixedPower, and the set removes repeated entries.
            NewBrokenPower = entries.OfType<PowerDestroyEntry>().Select(e => e.Destroyed).Where(l => l.Power.IsBroken).ToHashSet();
            FixedPower = entries.OfType<PowerRepairEntry>().Select(e => e.Location).Where(l => !l.Power.IsBroken).ToHashSet();
        }

        public override void Execute()
        {
            var text = new StringBuilder();
            if (NewBrokenPower.Any())
                text.AppendLine("The power is out at the " + NewBrokenPower.Select(l => l.NameLowerAndAddress).JoinAsString(",", "and", true) + ". ");
            if (FixedPower.Any())
                text.AppendLine("The power is back on at the " + FixedPower.Select(l => l.NameLowerAndAddress).JoinAsString(",", "and", true) + ". ");

            // This counts every broken place in town, including outages reported in earlier
            // summaries.
            int stillBroken = Town.TownMap.AllLocations.Count(l => l.Power.IsBroken);
            text.AppendLine(stillBroken == 0
                ? "The power grid is holding up. "
                : stillBroken.DigitToWord() + " " + (stillBroken == 1 ? "place is" : "places are") + " without power. ");

            Town.Players.ActivePlayer.Diary.RegisterEntry(new PowerEntry(FixedPower, NewBrokenPower, Location, text.ToString()));
            // This must come after the diary entry. The time logged here limits the next summary
            // to newer entries, so outages already reported are not repeated.
            Events.LogEventRun(this, TimeManager.GameWorldTime);
        }
    }
}
