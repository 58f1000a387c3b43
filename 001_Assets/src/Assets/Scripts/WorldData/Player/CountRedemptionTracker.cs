/*
 * Measures redemption progress as growth in a per-agent count since a baseline. The abstract
 * tracker stores a counting function and a starting count, and PercentComplete divides the growth
 * by TargetCount. The defend subclass supplies a counter that reads DEFEND-type kills from the
 * controller's current sector.
 */
using System;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Places.Data;
using Dalrolin.Unity;
using UnityEngine;

namespace Assets.Scripts.WorldData.Player {
    public abstract class CountRedemptionTracker : RedemptionTracker {
        public int TargetCount { get; private set; }
        internal Func<AgentWorldData, int> Counter;
        internal int StartCount;
        protected CountRedemptionTracker(PlayerController controller, AgentWorldData prejudiced, AgentWorldData target, int targetCount, Func<AgentWorldData, int> counter, int? startCount) : base(controller, prejudiced, target)
        {
            TargetCount = targetCount;
            Counter = counter;
            // When no start count is given, the baseline is the target's count at construction, so
            // only later increases move progress.
            StartCount = startCount ?? Counter(target);
        }

        /// <summary>
        /// Example: StartCount 2, current count 5 and TargetCount 6 give 3 / 6 = 0.5. The result is
        /// not clamped, so a count past the target returns more than 1.
        /// </summary>
        public override float PercentComplete()
        {
            int difference = Counter(Target) - StartCount;
            if (difference == 0)
            {
                return 0.0f;
            }
            if (difference == TargetCount)
            {
                return 1.0f;
            }
            else
            {
                return (float)difference / (float)TargetCount;
            }
        }
    }

    public class DefendRedemptionTracker : CountRedemptionTracker {
        /// <summary>
        /// The lambda reads controller.CurrentSector on every call, so progress follows whichever
        /// sector is current when PercentComplete runs.
        /// </summary>
        public DefendRedemptionTracker(PlayerController controller, AgentWorldData prejudiced, AgentWorldData target, int targetCount, int? startCount = null) : 
            base(controller, prejudiced, target, targetCount, agent => controller.CurrentSector.Zombies.GetKillsByType(agent, ZombieData.ZombieKillTypes.DEFEND), startCount)
        {
        }
    }
}
