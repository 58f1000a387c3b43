/*
 * Template for events that offer a single option. The base eligibility result passes through
 * unchanged, every outcome is placed under option 1, and each event built is a NotifyEvent that is
 * initialised before it is returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Places.Data.TownEvents.Events;
using Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates
{
    public class NotifyEventTemplate : InteractiveEventTemplate
    {

        public Type EventType = typeof(NotifyEvent);

        public NotifyEventTemplate(DataRow data, Database db)
            : base(data, db)
        {
        }

        /// <summary>
        /// Adds no conditions of its own. On failure focalAgents is null; on success it is the base
        /// set.
        /// </summary>
        public override bool CanEventRun(Sector town, out HashSet<AgentWorldData> focalAgents, float chanceModifier = 1)
        {
            HashSet<AgentWorldData> localAgents;
            if (!base.CanEventRun(town, out localAgents, chanceModifier))
            {
                focalAgents = null;
                return false;
            }

            focalAgents = localAgents;
            return true;
        }

        public override void ConfigureSimpleOutcomes()
        {
            // The option keys from the outcome source are ignored. All the outcome lists are
            // joined in the order they are enumerated.
            var outcomes = SimpleEventOutcomeCreator.GetOutcomes(this).SelectMany(x => x.Value);


            foreach (var outcome in outcomes)
            {
                RegisterOutcome(outcome);
            }
        }

        /// <summary>
        /// Option 1 is created on first use and then appended to. Running ConfigureSimpleOutcomes
        /// twice therefore stores each outcome twice.
        /// </summary>
        public void RegisterOutcome(SimpleOutcome simpleOutcome)
        {
            if (!Options.ContainsKey(1))
                Options.Add(1, new List<SimpleOutcome>());

            Options[1].Add(simpleOutcome);
        }

        /// <summary>
        /// Unlike ChoiceEventTemplate, a null template is not replaced with this one. The argument
        /// goes straight to the NotifyEvent constructor.
        /// </summary>
        public override InteractiveEvent InitialiseEvent(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents)
        {
            var ev = new NotifyEvent(template, location, focalAgents);
            ev.Initialise();
            return ev;
        }
    }
}
