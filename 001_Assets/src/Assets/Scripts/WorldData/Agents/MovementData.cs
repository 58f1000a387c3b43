/*
 * Tracks where an agent is: its partition, the location above it, its position and the movement
 * log open there. Move requests are handed to MovementController. TimeInLocSinceArrival adds up
 * the agent's recent logs at the current location after checking that the last of them is the open
 * log.
 */
using System;
using System.Linq;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Timelogs;
using UnityEngine;

namespace Assets.Scripts.WorldData.Agents
{
    public class MovementData
    {
        public Partition CurrentPartition;

        public Location CurrentLocation
        {
            get
            {
                // The location is the partition's hierarchy parent. It is null when the agent is
                // unplaced or that parent is not a Location.
                return CurrentPartition != null ? CurrentPartition.Hierarchy.Parent as Location : null;
            }
        }

        public bool HasBonusHere
        {
            get { return _agent.Personal.Occupation.HasBonusHere(CurrentLocation); }
        }

        // Note Vector3 is not serializable!
        public Vector3 Position { get; set; }

        public TimeSpan TimeInLocSinceArrival
        {
            get
            {
                // An agent not at any location has spent zero time there.
                if (CurrentLocation == null) { return TimeSpan.Zero; }
                // Only the agent's recent logs at this location count, so the sum covers partition
                // moves within it since arrival.
                var recentLogs = CurrentLocation.Hierarchy.Parent.Agents.Movement.GetRecentLogs(_agent, log => log.Location == CurrentLocation).ToList();
                if (!recentLogs.Any()) { throw new Exception("Can't find any last logs since arrival"); }
                // The newest log must be the open one; otherwise the sum would not run up to now,
                // so this throws instead.
                if (recentLogs.Last() != ActiveMovementLog) { throw new Exception("Current open movement log doesn't match last log since arrival here"); }
                return recentLogs.SumDuration();
            }
        }

        public MovementLog ActiveMovementLog
        {
            // The open log is looked up in the current partition's records, and is null when the
            // agent is unplaced.
            get { return CurrentPartition != null ? CurrentPartition.Agents.Movement.GetOpenMovementLog(_agent) : null; }
        }

        private readonly AgentWorldData _agent;

        public MovementData(AgentWorldData agent)
        {
            _agent = agent;
        }

        public void MoveTo(Partition destination)
        {
            MovementController.MoveAgent(_agent, destination);
        }

        public void MoveTo(Location destination)
        {
            MovementController.MoveAgent(_agent, destination);
        }

        public override string ToString()
        {
            if (CurrentPartition == null) { return "[NOT POSITIONED]"; }
            return "Partition: " + CurrentPartition.Template.Name + "; Location: " + CurrentLocation.Template.Name + " " + ActiveMovementLog;
        }
    }
}
