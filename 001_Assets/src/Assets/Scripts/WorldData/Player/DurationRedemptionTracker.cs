/*
 * Base for redemption trackers that run for a fixed number of game hours from a start time,
 * leaving PercentComplete to each subclass.
 */
using System;
using Assets.Scripts.WorldData.Agents;

namespace Assets.Scripts.WorldData.Player
{
    public abstract class DurationRedemptionTracker : RedemptionTracker
    {
        public TimeSpan Duration { get; private set; }
        public DateTime StartTime { get; private set; }

        protected DurationRedemptionTracker(PlayerController controller, AgentWorldData prejudiced, AgentWorldData target, int hours, DateTime? startTime) : base(controller, prejudiced, target)
        {
            Duration = TimeSpan.FromHours(hours);
            // A null start time means the current game world time.
            StartTime = startTime ?? TimeManager.GameWorldTime;
        }

        public abstract override float PercentComplete();
    }
}
