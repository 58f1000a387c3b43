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
    /// A focal survivor picks up a modifier through their occupation or a modifier they already
    /// hold (night terrors, a burst of energy, ...). Each candidate weighs by its chance per hour;
    /// modifiers still held back by their delay from the start of the game are left out.
    /// </summary>
    public class SpecialModEvents : SilentEvent
    {
        public AgentWorldData Agent { get; private set; }
        public Modifier Modifier { get; private set; }

        public SpecialModEvents(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents)
            : base(template, location, focalAgents)
        {
            var passed = TimeManager.GameWorldTime - Town.Time.StartTime;
            var candidates = FocalAgents.Living()
                .SelectMany(a => Town.Scenario.Data.MiscTemplates.GetAgentModifiers(), (a, m) => new { a, m, chance = m.GetAgentChancePerHour(a) })
                .Where(x => x.chance > 0 && !x.a.Status.Modifiers.HasMod(x.m.Flag))
                .Where(x => !x.m.DelayFromStart.HasValue || passed >= x.m.DelayFromStart.Value)
                .ToList();
            if (!candidates.Any())
                throw new Exception("Can't do special modifier event - no modifier can apply to the focal agents");

            var pick = candidates.RandomElementByWeight(x => x.chance);
            Agent = pick.a;
            Modifier = pick.m;
            ComplexOutcomes.Add(Apply);
        }

        private string Apply()
        {
            Agent.Status.Modifiers.AssignModifier(Modifier);
            return Agent.Identity.FirstName + " is affected by " + Modifier.Name.ToLower() + ". " + Modifier.GetToolTip(Agent);
        }
    }
}
