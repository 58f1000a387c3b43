/*
 * A silent event marking sunrise or sunset in a location's sector. The constructor reads the
 * sector's active time windows, records which change is happening, and throws if neither is
 * active. That recorded flag then picks both the cinematic effect and the message text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using Assets.Scripts.WorldData.Timelogs;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Autoevents
{
    public class DayNightChange : SilentEvent
    {
        public TimeWindow.Flags CycleChange { get; private set; }

        public DayNightChange(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents) 
            : base(template, location, focalAgents)
        {
            // Assumes the location's parent in the hierarchy is a Sector; if it is not, the
            // as-cast yields null and reading Time throws.
            var tws = (Location.Hierarchy.Parent as Sector).Time.ActiveTimeWindows();
            // SUNRISE is tested first, so it wins if both windows are active at once.
            if (tws.Any(tw => tw == TimeWindow.Flags.SUNRISE))
                CycleChange = TimeWindow.Flags.SUNRISE;
            else if (tws.Any(tw => tw == TimeWindow.Flags.SUNSET))
                CycleChange = TimeWindow.Flags.SUNSET;
            else
                throw new Exception("Trying to cycle on day/night event, but it's neither sunrise or sunset");
            ComplexOutcomes.Add(GetMessage);
        }

        public override void InitialiseEntry()
        {
            base.InitialiseEntry();
            DiaryEntry.AttachCinematicData(new CinematicData());
            // Any value other than SUNRISE gets the sunset effect; the constructor only ever
            // stores SUNRISE or SUNSET.
            DiaryEntry.Cinematic.CustomEffects.Add(
                        CycleChange == TimeWindow.Flags.SUNRISE
                        ? CinematicData.CustomEffectTypes.SUNRISE
                        : CinematicData.CustomEffectTypes.SUNSET);
        }

        private string GetMessage()
        {
            return CycleChange == TimeWindow.Flags.SUNRISE 
                ? "The sun is rising. It will be easier to spot zombies. "
                : "The sun is setting. It will be harder to spot zombies. ";
        }
    }
}
