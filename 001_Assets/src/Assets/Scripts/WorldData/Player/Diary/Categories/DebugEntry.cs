/*
 * Diary entry kind carrying only the shared Entry data; CinematicModelTests uses it to register
 * sample entries with or without cinematic data.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places;

namespace Assets.Scripts.WorldData.Player.Diary.Categories
{
    public class DebugEntry : Entry
    {
        public DebugEntry(Location location, string text = null, DateTime? timestamp = null, HashSet<AgentWorldData> agentsInvolved = null)
            : base(location, text, timestamp, agentsInvolved)
        {
        }
    }
}
