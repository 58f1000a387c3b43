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
            var candidates = GetCandidates(Town, FocalAgents);
            if (!candidates.Any())
                throw new Exception("Can't do special modifier event - no modifier can apply to the focal agents");

            var pick = candidates.RandomElementByWeight(x => x.chance);
            Agent = pick.agent;
            Modifier = pick.modifier;
            ComplexOutcomes.Add(Apply);
        }

        /// <summary>
        /// Each living focal survivor with each modifier they lack and can pick up by now, with its
        /// chance per hour; empty when none can apply.
        /// </summary>
        public static List<(AgentWorldData agent, Modifier modifier, float chance)> GetCandidates(Sector town, IEnumerable<AgentWorldData> focalAgents)
        {
            var passed = TimeManager.GameWorldTime - town.Time.StartTime;
            return focalAgents.Living()
                .SelectMany(a => town.Scenario.Data.MiscTemplates.GetAgentModifiers(), (a, m) => (agent: a, modifier: m, chance: m.GetAgentChancePerHour(a)))
                .Where(x => x.chance > 0 && !x.agent.Status.Modifiers.HasMod(x.modifier.Flag))
                .Where(x => !x.modifier.DelayFromStart.HasValue || passed >= x.modifier.DelayFromStart.Value)
                .ToList();
        }

        private string Apply()
        {
            Agent.Status.Modifiers.AssignModifier(Modifier);
            return Agent.Identity.FirstName + " is affected by " + Modifier.Name.ToLower() + ". " + Modifier.GetToolTip(Agent);
        }
    }
}
