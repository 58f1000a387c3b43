/*
 * Passes when at least AtLeast living focal agents carry a modifier with the configured flag. An
 * agent counts once, however many matching modifiers it has.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Modifiers;
using Assets.Scripts.WorldData.Places;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates.ConditionTemplates
{
    public class SurvivorStatusTemplate : ConditionTemplate
    {
        private Modifier.Flags modifier { get; set; }
        private int AtLeast { get; set; }

        public SurvivorStatusTemplate(Modifier.Flags modFlag, String flagString, DataRow data, Database db) : base(flagString, data, db)
        {
            modifier = modFlag;
            AtLeast = data.GetInt32("at_least");
        }

        public override bool ConditionsMet(Sector town, IEnumerable<AgentWorldData> focalAgents)
        {
            var alive = focalAgents.Where(a => a.Status.IsAlive).ToList();

            // With no living agents the result is false even when AtLeast is zero or less.
            // Otherwise, an AtLeast of zero always passes.
            if (!alive.Any())
                return false;

            return (alive.Where(agent => agent.Status.Modifiers.GetMods().Any(m => m.Flag == modifier))).ToList().Count >= AtLeast;
        }

        public override string ToString()
        {
            return "SNAPSHOT: survivor status - " + modifier + " | at least: " + AtLeast;
        }
    }
}
