/*
 * Abstract base for templates whose events the player answers. It keeps the row's intro_text as
 * RawCardText and holds Options, the map from option number to outcomes, which subclasses fill in.
 * Each subclass also supplies InitialiseEvent to build its event.
 */
using System.Collections.Generic;
using System.Data;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Places.Data.TownEvents;
using Assets.Scripts.WorldData.Places.Data.TownEvents.Events;
using Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates
{
    public abstract class InteractiveEventTemplate : BaseEventTemplate
    {
        public string RawCardText { get; private set; }
        public abstract InteractiveEvent InitialiseEvent(BaseEventTemplate template, Location loc, IEnumerable<AgentWorldData> focalAgents);
        /// <summary>
        /// NotifyEventTemplate stores every outcome under key 1. ChoiceEventTemplate uses whatever
        /// keys its outcome source supplies.
        /// </summary>
        public Dictionary<int, List<SimpleOutcome>> Options = new Dictionary<int, List<SimpleOutcome>>();

        protected InteractiveEventTemplate(DataRow data, Database db) : base(data, db)
        {
            // RawCardText is set only here, because its setter is private.
            RawCardText = data.GetString("intro_text");
        }
    }
}
