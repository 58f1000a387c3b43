/*
 * Passes when at least one focal agent is currently in a location built from a given location
 * template. It implements ICondition directly instead of deriving from a template class, and its
 * flag is fixed to LOCATION.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Places;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates.ConditionTemplates
{
    public class LocationRestriction : ICondition
    {
        public ConditionTemplate.Flags Flag { get; set; }
        public LocationTemplate RestrictedLocationTemplate { get; private set; }
        public LocationRestriction(LocationTemplate loc)
        {
            RestrictedLocationTemplate = loc;
            Flag = ConditionTemplate.Flags.LOCATION;
        }

        public bool ConditionsMet(Sector town, IEnumerable<AgentWorldData> focalAgents)
        {
            // Any over an empty sequence gives false, so with no agents the restriction fails.
            return focalAgents.Any(x => x.Place.CurrentLocation.Template == RestrictedLocationTemplate);
        }
        public override String ToString()
        {
            return "Restriction: " + RestrictedLocationTemplate.Name;
        }

    }
}
