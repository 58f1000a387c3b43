/*
 * Diary entry kind with no fields of its own; null text, timestamp and agents get Entry's
 * defaults.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places;

namespace Assets.Scripts.WorldData.Player.Diary.Categories
{
    public class EatEntry : Entry
    {
        public EatEntry(Location location, string text = null, DateTime? timestamp = null, HashSet<AgentWorldData> agentsInvolved = null)
            : base(location, text, timestamp, agentsInvolved)
        {
        }
    }
}
