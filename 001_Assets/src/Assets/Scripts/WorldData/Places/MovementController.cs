using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Timelogs;
using UnityEngine;

namespace Assets.Scripts.WorldData.Places
{
    /// <summary>
    /// The movement history of one place: every stay (MovementLog) of an agent in it or in a place
    /// below it, oldest first. The static methods move agents and keep the histories, the agent
    /// registers of the places and the agents' positions in step.
    /// </summary>
    public class MovementController
    {
        private readonly PlaceData _place;
        private readonly List<MovementLog> _logs = new List<MovementLog>();

        public MovementController(PlaceData place)
        {
            _place = place;
        }

        public MovementLog GetOpenMovementLog(AgentWorldData agent)
        {
            return _logs.LastOrDefault(l => l.Agent == agent && l.IsOpen);
        }

        /// <summary>
        /// The agent's latest run of logs that all pass the condition, oldest first: walking back
        /// from the newest log, it stops at the first one that fails.
        /// </summary>
        public IEnumerable<MovementLog> GetRecentLogs(AgentWorldData agent, Func<MovementLog, bool> condition)
        {
            var recent = new List<MovementLog>();
            foreach (var log in _logs.Where(l => l.Agent == agent).Reverse())
            {
                if (!condition(log)) break;
                recent.Add(log);
            }
            recent.Reverse();
            return recent;
        }

        private void Record(MovementLog log)
        {
            _logs.Add(log);
            if (!_place.Hierarchy.IsRoot) _place.Hierarchy.Parent.Agents.Movement.Record(log);
        }

        /// <summary>
        /// Closes the agent's open stay, takes it out of the old partition's register and puts it
        /// into the destination, opening a new stay there.
        /// </summary>
        public static void MoveAgent(AgentWorldData agent, Partition destination)
        {
            var now = TimeManager.GameWorldTime;
            var origin = agent.Place.CurrentPartition;
            if (origin != null)
            {
                var open = agent.Place.ActiveMovementLog;
                if (open != null) open.Close(now);
                origin.Agents.DeregisterAgent(agent);
            }

            agent.Place.CurrentPartition = destination;
            destination.Agents.RegisterAgent(agent);
            destination.Agents.Movement.Record(new MovementLog(agent, destination, now));
            UpdateAgentPosition(agent);
        }

        /// <summary>
        /// Moves the agent into a random room of the location, or any of its partitions when it has
        /// no rooms.
        /// </summary>
        public static void MoveAgent(AgentWorldData agent, Location destination)
        {
            var partitions = destination.Hierarchy.Children.OfType<Partition>().ToList();
            if (!partitions.Any())
                throw new Exception("Can't move agent to location without partitions: " + destination.Template.Name);
            var rooms = partitions.Where(p => p.IsRoom).ToList();
            MoveAgent(agent, (rooms.Any() ? rooms : partitions).Random());
        }

        /// <summary>
        /// Places the agent at the centre of its partition, on the plan's x and y.
        /// </summary>
        public static void UpdateAgentPosition(AgentWorldData agent)
        {
            var partition = agent.Place.CurrentPartition;
            if (partition == null) return;
            Vector2 centre = partition.Spatial.GetCentre();
            agent.Place.Position = new Vector3(centre.x, centre.y, 0f);
        }
    }
}
