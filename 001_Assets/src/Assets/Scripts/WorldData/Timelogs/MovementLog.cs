using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places;

namespace Assets.Scripts.WorldData.Timelogs
{
    /// <summary>
    /// One stay of an agent in one partition, from arrival until it moves on; an open log has no
    /// end yet. The same log is kept by the partition and by every place above it.
    /// </summary>
    public class MovementLog
    {
        public AgentWorldData Agent { get; private set; }
        public Partition Partition { get; private set; }
        public Location Location { get { return Partition.Hierarchy.Parent as Location; } }
        public DateTime Start { get; private set; }
        public DateTime? End { get; private set; }
        public bool IsOpen { get { return End == null; } }

        /// <summary>
        /// An open log runs until the current game time.
        /// </summary>
        public TimeSpan Duration { get { return (End ?? TimeManager.GameWorldTime) - Start; } }

        public MovementLog(AgentWorldData agent, Partition partition, DateTime start)
        {
            Agent = agent;
            Partition = partition;
            Start = start;
        }

        public void Close(DateTime end)
        {
            End = end;
        }

        public override string ToString()
        {
            return "[" + Partition.Template.Name + " " + Start + " - " + (End.HasValue ? End.ToString() : "now") + "]";
        }
    }

    public static class MovementLogExtensions
    {
        public static TimeSpan SumDuration(this IEnumerable<MovementLog> logs)
        {
            return logs.Aggregate(TimeSpan.Zero, (total, log) => total + log.Duration);
        }
    }
}
