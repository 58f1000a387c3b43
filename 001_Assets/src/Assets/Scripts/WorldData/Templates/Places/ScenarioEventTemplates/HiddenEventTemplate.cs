/*
 * Template for hidden auto events. It passes the base eligibility result through unchanged,
 * flattens every outcome from SimpleEventOutcomeCreator into the single Outcomes list and drops
 * their option keys. It builds a HiddenEvent no matter what the label is.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Places.Data.TownEvents.Events;
using Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Autoevents;
using Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive;
using Dalrolin.Data;
using Dalrolin.Unity.Entities;

namespace Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates
{
    public class HiddenEventTemplate : AutoEventTemplate
    {
        

        public HiddenEventTemplate(DataRow data, Database db)
            : base(data, db)
        {
        }

        /// <summary>
        /// Adds no conditions of its own. On failure focalAgents is null; on success it is exactly
        /// the base set.
        /// </summary>
        public override bool CanEventRun(Sector town, out HashSet<AgentWorldData> focalAgents, float chanceModifier = 1f)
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
            // SelectMany joins each key's outcome list in the order they are enumerated. Outcomes
            // is replaced rather than appended to, so calling this again does not duplicate
            // entries.
            Outcomes = SimpleEventOutcomeCreator.GetOutcomes(this).SelectMany(x => x.Value).ToList();
        }

        public override AutoEvent InitialiseEvent(BaseEventTemplate template, Location loc, IEnumerable<AgentWorldData> focalAgents)
        {
            // The template argument goes to the event as given, whether or not it is this
            // template.
            return new HiddenEvent(template, loc, focalAgents);
        }
    }
}
