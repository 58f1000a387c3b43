using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places;

namespace Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates.ConditionTemplates
{
    /// <summary>
    /// A check that events and scenario endings run against a sector and a group of agents.
    /// </summary>
    public interface ICondition
    {
        ConditionTemplate.Flags Flag { get; }

        bool ConditionsMet(Sector town, IEnumerable<AgentWorldData> focalAgents);
    }
}
