/*
 * Captures a combat moment at a location: waiting antag amounts per direction, antag amounts per
 * child partition, and the agents in each partition. The constructor fills in any omitted
 * dictionary from the location's current state, and ToString condenses the snapshot into one log
 * line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Extensions;
using Assets.Scripts.Utilities;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places;
using static Dalrolin.Data.BoxSpatial;

namespace Assets.Scripts.WorldData.Orders.Combat
{
    public class Snapshot : Moment
    {
        public Dictionary<Directions, float> WaitingAntags { get; private set; }

        public Dictionary<Partition, float> AntagsInRooms { get; private set; }

        public Dictionary<Partition, HashSet<AgentWorldData>> AgentsInRooms { get; private set; }



        /// <summary>
        /// A null argument becomes a default: zero for every Directions value, zero per child
        /// partition, or a new set of the agents now in each partition. Non-null arguments are
        /// copied into new dictionaries.
        /// </summary>
        public Snapshot(Location loc, Dictionary<Partition, float> antagsInRooms = null, Dictionary<Partition, HashSet<AgentWorldData>> agentsInRooms = null, Dictionary<Directions, float> waiting = null) : base(loc)
        {
            WaitingAntags = waiting == null ? Enum.GetValues(typeof(Directions)).Cast<Directions>().ToDictionary(x => x, x => 0f) : waiting.ToDictionary(x => x.Key, x => x.Value);
            AntagsInRooms = antagsInRooms == null ? Location.Hierarchy.Children.Cast<Partition>().ToDictionary(x => x, x => 0f) : antagsInRooms.ToDictionary(x => x.Key, x => x.Value);
            // Passed-in HashSets keep their references, so later changes to them show here.
            AgentsInRooms = agentsInRooms == null ? Location.Hierarchy.Children.Cast<Partition>().ToDictionary(x => x, x => x.Agents.AgentsHere.ToHashSet()) : agentsInRooms.ToDictionary(x => x.Key, x => x.Value);
        }

        public override string ToString()
        {
            // Sections with a zero total print a placeholder. Rooms are listed only with positive
            // counts or agents, joined by ';'.
            var waiting = WaitingAntags.Values.Sum() > 0 ? WaitingAntags.PrettyPrint(true) : "No waiting Antags";
            var antags = AntagsInRooms.Values.Sum() > 0 ? "Antags rooms: " + AntagsInRooms.Where(x => x.Value > 0).Select(x => x.Key.NameWithCoord + "(" + x.Value + ")").JoinAsString(";") : "No Antags inside";
            var agentsInRooms = AgentsInRooms.Where(x => x.Value.Any()).Select(x => x.Key.NameWithCoord + "(" + x.Value.FullNames() + ")").JoinAsString(";");
            return $"[SNAPSHOT] {waiting} | {antags} | Agents: {agentsInRooms}";
        }
    }
}
