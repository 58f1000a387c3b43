/*
 * Chooses breach entry rooms for the plan's agents. GetAccessibleRooms scores each room reached
 * through an outer entrance by its entrance count times its rounded-up area, and ranks the rooms
 * highest first. AutoAllocateRooms splits agents into camps and gives each camp a different room,
 * favouring rooms near the top of that ranking. Delayed start rooms are kept in their own
 * dictionary, and ClearAgentStartRoom clears both dictionaries for an agent.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Orders.Combat.Antagonists;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Player;
using Dalrolin.Unity;


namespace Assets.Scripts.WorldData.Orders
{
    public class BreachPlan : CombatPlan
    {
        /// <summary>
        /// Highest score first, so list position sets the weights in ChooseWeightedAccessibleRoom.
        /// </summary>
        public List<Partition> AccessibleRooms { get; private set; }
        public MultiCamp Camps { get; private set; }

        public readonly Dictionary<AgentWorldData, Partition> DelayedAgentStartRooms 
                     = new Dictionary<AgentWorldData, Partition>();

        public BreachPlan(OrderTemplate template, Location location, Antagonist.Flags antag) : base(template, location, antag)
        {
            AccessibleRooms = GetAccessibleRooms();
        }

        public override void SetAgentStartRoom(AgentWorldData agent)
        {
            // Draws from the ranked list with Random(), not with the rank weighting that
            // AutoAllocateRooms uses.
            var room = AccessibleRooms.Random();
            SetAgentStartRoom(agent, room);
        }

        public override void SetAgentStartRoom(AgentWorldData agent, Partition room)
        {
            // Adding a null entry before assigning makes a repeat call overwrite the agent's
            // earlier room.
            if(!AgentStartRooms.ContainsKey(agent))
                AgentStartRooms.Add(agent, null);
            AgentStartRooms[agent] = room;
        }

        public void SetDelayedAgentStartRoom(AgentWorldData agent, Partition room)
        {
            if(!DelayedAgentStartRooms.ContainsKey(agent))
                DelayedAgentStartRooms.Add(agent, null);
            DelayedAgentStartRooms[agent] = room;
        }
        
        public void SetDelayedAgentStartRoom(AgentWorldData agent)
        {
            if(!DelayedAgentStartRooms.ContainsKey(agent))
                DelayedAgentStartRooms.Add(agent, null);
            // Recomputes the ranking instead of reading AccessibleRooms, so the shuffle can order
            // tied rooms differently.
            DelayedAgentStartRooms[agent] = GetAccessibleRooms().Random();
        }

        public void ClearAgentStartRoom(AgentWorldData agent)
        {
            if(AgentStartRooms.ContainsKey(agent))
                AgentStartRooms.Remove(agent);
            DelayedAgentStartRooms.Remove(agent);
        }

        public void ClearAgentStartRooms()
        {
            // Copying the keys is needed because ClearAgentStartRoom removes entries, and removing
            // while enumerating the dictionary itself would throw.
            foreach (var agent in AgentStartRooms.Keys.ToList())
            {
                ClearAgentStartRoom(agent);
            }
        }

        private Partition ChooseWeightedAccessibleRoom()
        {
            int numRooms = AccessibleRooms.Count;
            // Weight is count minus index: with 3 rooms the weights are 3, 2 and 1, so the
            // top-ranked room gets the largest share.
            return AccessibleRooms.RandomElementByWeight(x => numRooms - AccessibleRooms.IndexOf(x));
        }

        private Partition ChooseWeightedAccessibleRoom(IEnumerable<Partition> exclusions)
        {
            // With nothing excluded, this draws from the full ranked list.
            if (!exclusions.Any()) return ChooseWeightedAccessibleRoom();
            var availableRooms = AccessibleRooms.Where(x => !exclusions.Contains(x)).ToList();
            int numRooms = availableRooms.Count;
            // Indices refer to the filtered list, so the remaining rooms are weighted again from
            // numRooms down to 1.
            return availableRooms.RandomElementByWeight(x => numRooms - availableRooms.IndexOf(x));
        }

        private List<Partition> GetAccessibleRooms()
        {
            var roomCounts = Location.EntranceInfo.OuterEntrances
                .Select(x => x.GetInnerRoom()).Where(innerRoom => innerRoom.IsRoom).CountByElement();
            foreach (var room in roomCounts.Keys.ToList())
            {
                // For example, two entrances into a room of area 4.2 score 2 × 5 = 10.
                roomCounts[room] *= (int)Math.Ceiling(room.Spatial.Area);
            }

            // Shuffling before the ordering means rooms with equal scores come out in random
            // order.
            return roomCounts.Shuffle().ToList()
                .OrderByDescending(kvp => kvp.Value).ToDictionary(x => x.Key, x => x.Value).Keys.ToList();
        }

        public void AutoAllocateRooms()
        {
            AutoAllocateRooms(Assigned);
        }

        public void AutoAllocateRooms(IEnumerable<AgentWorldData> agents)
        {
            // Only logs a warning and carries on.
            if (!agents.Any())
                Debugging.Log("Can't auto allocate breach rooms, no agents assigned", Debugging.MessageTypes.Warning);
            
            ClearAgentStartRooms();

            // Capping the camp count at the room count lets the exclusion set give each camp a
            // different room.
            int numCamps = Math.Min(agents.Count(), AccessibleRooms.Count);
            Camps = new MultiCamp(agents, true, true, new int[] {numCamps});

            var assignedRooms = new HashSet<Partition>();
            foreach (var kvp in Camps.Camps)
            {
                var room = ChooseWeightedAccessibleRoom(assignedRooms);
                assignedRooms.Add(room);
                foreach (var agent in kvp.Value)
                {
                    SetAgentStartRoom(agent, room);
                }
            }
            
            DebugReport();
        }

        public void DebugReport()
        {
            foreach (var kvp in GetAgentStartRooms())
            {
                Debugging.Log(kvp.Key.Identity.FullName + " -> " + kvp.Value.NameWithCoord);
            }
        }
    }
}
