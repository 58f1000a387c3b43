/*
 * Counts the rooms directly under the focal agents' building whose partition template matches a
 * required one, and checks that count against at_least and at_most from the data row. The building
 * is taken from the first focal agent's current location.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Places;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates.ConditionTemplates
{
    public class RoomRestriction : ConditionTemplate
    {
        public PartitionTemplate RoomsRequired { get; private set; }
        public int Min { get; private set; }
        public int Max { get; private set; }


        public RoomRestriction(PartitionTemplate loc, String flagString, DataRow data, Database db) : base(flagString, data, db)
        {
            RoomsRequired = loc;
            Min = data.GetInt32("at_least");
            Max = data.GetInt32("at_most");
        }

        public override bool ConditionsMet(Sector town, IEnumerable<AgentWorldData> focalAgents)
        {
            // First throws on an empty agent list, and a location that is not a building throws
            // instead of returning false.
            var location = focalAgents.First().Place.CurrentLocation;
            if (location.Category != Location.Categories.BUILDING)
            {
                throw new Exception("Can only check room restriction if focal agents are in a building");
            }
            // how many of each room do we have?
            var rooms = location.Hierarchy.Children.Cast<Partition>();

            // Cast throws if any child is not a Partition. A Max of zero or less disables the
            // upper bound, while Min always applies, so Min 1 with no matching room fails.
            var count = rooms.Count(x => x.Template == RoomsRequired);
            if (count < Min)
                return false;
            if (this.Max > 0 && count > Max)
                return false;
            return true;
        }
    }


}
