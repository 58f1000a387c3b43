using System.Collections.Generic;
using System.Data;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Places.Data.TownEvents.Events;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates
{
    /// <summary>
    /// Base for events that resolve without a player choice: one flat list of outcomes, run by the
    /// event the template creates.
    /// </summary>
    public abstract class AutoEventTemplate : BaseEventTemplate
    {
        public List<SimpleOutcome> Outcomes = new List<SimpleOutcome>();

        protected AutoEventTemplate(DataRow data, Database db) : base(data, db)
        {
        }

        public abstract AutoEvent InitialiseEvent(BaseEventTemplate template, Location loc, IEnumerable<AgentWorldData> focalAgents);
    }
}
