/*
 * Tracks which room each agent starts in for a defense combat plan at a location. The one-argument
 * overload picks a random room and passes it to the two-argument overload. That overload stores it
 * in the inherited AgentStartRooms map, which the clearing and lookup methods also read.
 */
namespace Assets.Scripts.WorldData.Orders
{
    using System.Collections.Generic;
    using System.Linq;

    using Assets.Scripts.WorldData.Agents;
    using Assets.Scripts.WorldData.Orders.Combat.Antagonists;
    using Assets.Scripts.WorldData.Player.Diary.Categories;
    using Assets.Scripts.WorldData.Places;
    using Assets.Scripts.WorldData.Templates.Artifacts;

    public abstract class DefensePlan : CombatPlan
    {
        protected DefensePlan(OrderTemplate template, Location location, Antagonist.Flags antag)
            : base(template, location, antag)
        {
        }

        public override void SetAgentStartRoom(AgentWorldData agent)
        {
            // Only child partitions with IsRoom set are candidates; Cast throws if any child of
            // the hierarchy is not a Partition.
            SetAgentStartRoom(agent, (this.Location.Hierarchy.Children.Cast<Partition>().Where(r => r.IsRoom)).Random());
        }

        public override void SetAgentStartRoom(AgentWorldData agent, Partition room)
        {
            // Keeps exactly one entry per agent, so a second call overwrites the earlier room
            // instead of throwing on a duplicate key.
            if (!AgentStartRooms.ContainsKey(agent))
            {
                AgentStartRooms.Add(agent, null);
            }

            AgentStartRooms[agent] = room;
        }

        public void ClearAgentStartRoom(AgentWorldData agent)
        {
            AgentStartRooms.Remove(agent);
        }

        public void ClearAgentStartRooms()
        {
            // Keys are copied to a list first, because removing from the dictionary while
            // enumerating its live Keys would throw.
            foreach (var agent in AgentStartRooms.Keys.ToList()) this.ClearAgentStartRoom(agent);
        }

        public List<AgentWorldData> GetAgentsAssignedHere(Partition room)
        {
            // Returns an empty list when no agent is mapped to the room.
            var agents = AgentStartRooms.Where(kvp => kvp.Value == room).Select(kvp => kvp.Key).Distinct().ToList();
            return agents;
        }
    }
}
