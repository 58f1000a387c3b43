/*
 * Wraps a delegate supplied by the caller as a condition. LogicCondition parses the flag string,
 * and each ConditionsMet call hands the sector and focal agents straight to the delegate and
 * returns its answer unchanged.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places;

namespace Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates.ConditionTemplates
{
    public class CustomLogicCondition : LogicCondition
    {
        private Func<Sector, IEnumerable<AgentWorldData>, bool> _logic { get; set; }

        public CustomLogicCondition(String flagString, Func<Sector, IEnumerable<AgentWorldData>, bool> logic)
            : base(flagString)
        {
            this._logic = logic;
        }

        public override bool ConditionsMet(Sector town, System.Collections.Generic.IEnumerable<AgentWorldData> focalAgents)
        {
            return _logic.Invoke(town, focalAgents);
        }

    }
}
