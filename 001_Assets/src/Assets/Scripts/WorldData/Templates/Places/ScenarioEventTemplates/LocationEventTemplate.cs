/*
 * Template for location events, run through the silent auto event path. CanEventRun first runs the
 * SilentEventTemplate checks. It then drops agents the active player's
 * BlockAdditionalRelationshipAdjustments contains, requires the rest to share one location, and
 * succeeds only if LocationBasic finds an available event for that place and group.
 * InitialiseEvent builds a LocationBasic.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Places.Data.TownEvents.Events;
using Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Autoevents;
using Dalrolin.Data;
using Dalrolin.Unity.Entities;
using Autoevents = Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Autoevents;

namespace Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates
{
    public class LocationEventTemplate : SilentEventTemplate
    {
        public LocationEventTemplate(DataRow data, Database db)
            : base(data, db)
        {
        }

        public override bool CanEventRun(Sector town, out HashSet<AgentWorldData> focalAgents,  float chanceModifier = 1)
        {
            HashSet<AgentWorldData> localAgents;
            if (!base.CanEventRun(town, out localAgents, chanceModifier))
            {
                focalAgents = null;
                return false;
            }

            // Blocked agents are removed before the emptiness test. If every agent present is
            // blocked, the event cannot run.
            localAgents = localAgents.Where(a => !DomainGameEntity.CurrentModel.ActiveSector.Players.ActivePlayer.Social.BlockAdditionalRelationshipAdjustments.Contains(a)).ToHashSet();

            if ( !localAgents.Any())
            {
                focalAgents = null;
                return false;
            }

            // The filtered set, not the base set, becomes the focal set.
            focalAgents = localAgents;

            Location curr = focalAgents.First().Place.CurrentLocation;

            // Agents standing in different places cause an exception rather than a false result.
            // The message is followed by each agent's first name and location.
            if (focalAgents.Any(a => a.Place.CurrentLocation != curr))
            {
                StringBuilder sb = new StringBuilder("Location event check tried to supply focal agents from different locations");

                foreach (AgentWorldData focalAgent in focalAgents)
                {
                    sb.AppendLine(focalAgent.Identity.FirstName + " - " + focalAgent.Place.CurrentLocation.NameAndCoord);
                }

                throw new Exception(sb.ToString());
            }

            // When no location event is available this returns false, but focalAgents still holds
            // the filtered set rather than null.
            return Autoevents.LocationBasic.GetAvailableLocationEvent(curr, focalAgents) != null;
        }

        public override AutoEvent InitialiseEvent(BaseEventTemplate template, Location loc, IEnumerable<AgentWorldData> focalAgents)
        {
            // The is test also accepts subclasses of LocationEventTemplate. Any other template
            // throws before an event is built.
            if (!(template is LocationEventTemplate))
                throw new Exception("Can only initialise a location event from a location event template");

            

            return new Autoevents.LocationBasic(template, loc, focalAgents);
        }
    }
}
