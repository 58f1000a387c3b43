/*
 * Diary entry kind with no data of its own; it passes location, text, timestamp and involved
 * agents to Entry, whose defaults fill any nulls.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places;

namespace Assets.Scripts.WorldData.Player.Diary.Categories
{
    public class CollectEntry : Entry
    {
        public CollectEntry(Location location, string text = null, DateTime? timestamp = null, HashSet<AgentWorldData> agentsInvolved = null)
            : base(location, text, timestamp, agentsInvolved)
        {
        }
    }
}
