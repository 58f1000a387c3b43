/*
 * Diary entry kind with nothing beyond Entry's location, text, timestamp and involved agents,
 * which it forwards to the base.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places;

namespace Assets.Scripts.WorldData.Player.Diary.Categories
{
    public class FenceBlockEntry : Entry
    {
        public FenceBlockEntry(Location location, string text = null, DateTime? timestamp = null, HashSet<AgentWorldData> agentsInvolved = null)
            : base(location, text, timestamp, agentsInvolved)
        {
        }
    }
}
