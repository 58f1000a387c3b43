using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Modifiers;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Autoevents
{
    /// <summary>
    /// Something about the place the group is in rubs off on one of them: a modifier that can be
    /// picked up in locations of this kind (a gym, a library, ...) goes to a focal survivor who
    /// lacks it.
    /// </summary>
    public class LocationBasic : SilentEvent
    {
        public AgentWorldData Agent { get; private set; }
        public Modifier Modifier { get; private set; }

        public LocationBasic(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents)
            : base(template, location, focalAgents)
        {
            Modifier = GetAvailableLocationEvent(Location, FocalAgents);
            if (Modifier == null)
                throw new Exception("Can't do location event - nothing available at " + Location.NameAndCoord);

            Agent = FocalAgents.Living().Where(a => !a.Status.Modifiers.HasMod(Modifier.Flag)).Random();
            ComplexOutcomes.Add(Apply);
        }

        /// <summary>
        /// A modifier the location's template gives, picked by its chance per hour among those at
        /// least one living focal agent lacks; null when there is none.
        /// </summary>
        public static Modifier GetAvailableLocationEvent(Location location, IEnumerable<AgentWorldData> focalAgents)
        {
            var living = focalAgents.Living().ToList();
            var candidates = location.Town.Scenario.Data.MiscTemplates.GetAgentModifiers()
                .Select(m => new { m, chance = m.GetPlaceChancePerHour(location.Template) })
                .Where(x => x.chance > 0 && living.Any(a => !a.Status.Modifiers.HasMod(x.m.Flag)))
                .ToList();
            if (!candidates.Any()) return null;
            return candidates.RandomElementByWeight(x => x.chance).m;
        }

        private string Apply()
        {
            Agent.Status.Modifiers.AssignModifier(Modifier);
            return Agent.Identity.FirstName + " spent some time around the " + Location.Name.ToLower() + ". " +
                   Agent.HeSheIt(true) + " is affected by " + Modifier.Name.ToLower() + ". ";
        }
    }
}
