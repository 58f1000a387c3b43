/*
 * Serves as the base for combat reactions at a location. The constructor looks up the antagonist
 * template through the parent hierarchy node, which must be a Sector; otherwise the `as` cast
 * yields null and dereferencing it throws. Each agent's start room is stored per agent, and an
 * agent gets a random room the first time one is needed. Routes between partitions are found by
 * breadth-first search over a lazily built graph of indoor partitions. Each route is cached in
 * both directions.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Orders.Combat.Antagonists;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Player.Diary;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Orders
{
    public abstract class CombatPlan : Reaction
    {
        /// <summary>
        /// Maps each agent to its start room. An entry can outlive the agent's presence, because
        /// GetAgentStartRooms filters on read.
        /// </summary>
        protected readonly Dictionary<AgentWorldData, Partition> AgentStartRooms = new Dictionary<AgentWorldData, Partition>();
        private readonly Dictionary<Partition, Dictionary<Partition, List<Partition>>> _routeCache = new Dictionary<Partition, Dictionary<Partition, List<Partition>>>();
        protected Dictionary<Partition, List<Partition>> RoomGraph;
        protected Antagonist Antag { get; private set; }
  

        protected CombatPlan(OrderTemplate template, Location location, Antagonist.Flags antag) : base(template, location)
        {
            Antag = (Location.Hierarchy.Parent as Sector).Scenario.Data.MiscTemplates.GetAntagonist(antag);
        }

        public virtual void SetAgentStartRoom(AgentWorldData agent)
        {
            // Picks a random child partition flagged as a room.
            SetAgentStartRoom(agent, Location.Hierarchy.Children.Cast<Partition>().Where(r => r.IsRoom).Random());
        }

        public virtual void SetAgentStartRoom(AgentWorldData agent, Partition room)
        {
            // Repeated calls overwrite the agent's earlier room instead of failing on a duplicate
            // key.
            if (!AgentStartRooms.ContainsKey(agent))
                AgentStartRooms.Add(agent, null);
            AgentStartRooms[agent] = room;
        }

        public Dictionary<AgentWorldData, Partition> GetAgentStartRooms()
        {
            // First gives every agent present without a room a random one. The returned dictionary
            // is a new copy holding only agents in LivingAndDead.
            foreach (var agent in Location.Agents.AgentsHere.Where(agent => !AgentStartRooms.ContainsKey(agent)))
                SetAgentStartRoom(agent);
            return AgentStartRooms.Where(agent => Location.Agents.LivingAndDead.Contains(agent.Key)).Select(agent => new {Key = agent.Key, agent.Value})
                .ToDictionary(x => x.Key, x => x.Value);
        }

        public Partition GetAgentStartRoom(AgentWorldData agent)
        {
            if (!AgentStartRooms.ContainsKey(agent))
                SetAgentStartRoom(agent);
            return AgentStartRooms[agent];
        }

        protected void SetRoomGraph()
        {
            // Only indoor partitions become nodes, and only indoor connections become edges, so
            // outdoor partitions are never on a route.
            RoomGraph = Location.Hierarchy.Children.Cast<Partition>().Where(r=>r.IsIndoor).ToDictionary(x => x, x=>x.Hierarchy.Connections.Cast<Partition>().Where(r => r.IsIndoor).ToList());
        }

        protected internal List<Partition> GetRoute(Partition p1, Partition p2)
        {
            if (RoomGraph == null)
                SetRoomGraph();
            if (_routeCache.ContainsKey(p1) && _routeCache[p1].ContainsKey(p2))
                return _routeCache[p1][p2];
            // Searches breadth-first from p1 until it reaches p2.
            var path = NumericUtilities.SimpleBFSPath(p1, RoomGraph, x => x == p2);
            RecordRoute(p1, p2, path);
            // A reversed copy is cached as the p2-to-p1 route. Because it is a copy, the list
            // returned for p1-to-p2 stays unchanged.
            var reverse = path.ToList();
            reverse.Reverse();
            RecordRoute(p2, p1, reverse);
            return path;
        }

        protected void RecordRoute(Partition p1, Partition p2, List<Partition> route)
        {
            if (!_routeCache.ContainsKey(p1))
                _routeCache.Add(p1, new Dictionary<Partition, List<Partition>>());
            // An existing entry is kept, so the first route recorded for a pair wins.
            if(!_routeCache[p1].ContainsKey(p2))
                _routeCache[p1].Add(p2, route);
        }


    }
}
