/*
 * Diary entry that adds a distraction intensity to the shared Entry data, fixed once constructed.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using static Assets.Scripts.WorldData.Orders.Distract;
using Assets.Scripts.WorldData.Places;

namespace Assets.Scripts.WorldData.Player.Diary.Categories
{
    public class DistractEntry : Entry
    {
        public readonly Intensities Intensity;

        /// <summary>
        /// intensity defaults to SMALL and sits between text and timestamp, so a caller passing
        /// timestamp positionally must also pass it.
        /// </summary>
        public DistractEntry(Location location, string text = null, Intensities intensity = Intensities.SMALL,
            DateTime? timestamp = null, HashSet<AgentWorldData> agentsInvolved = null)
            : base(location, text, timestamp, agentsInvolved)
        {
            Intensity = intensity;
        }
    }
}
