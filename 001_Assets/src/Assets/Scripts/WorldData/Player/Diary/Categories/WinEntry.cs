/*
 * Diary entry for a win; it has no fields of its own, so every argument goes unchanged to the
 * Entry constructor.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places;

namespace Assets.Scripts.WorldData.Player.Diary.Categories
{
    public class WinEntry : Entry
    {
        public WinEntry(Location location, string text = null, DateTime? timestamp = default(DateTime?), HashSet<AgentWorldData> agentsInvolved = null) : base(location, text, timestamp, agentsInvolved)
        {
        }
    }
}
