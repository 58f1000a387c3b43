/*
 * Diary entry that keeps, per agent, the set of artifacts cooked.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Places;

namespace Assets.Scripts.WorldData.Player.Diary.Categories
{
    public class CookEntry : Entry
    {
        public Dictionary<AgentWorldData, HashSet<ArtifactWorldData>> Cooked;

        public CookEntry(Dictionary<AgentWorldData, HashSet<ArtifactWorldData>> cooked, Location location, string text = null, DateTime? timestamp = null, HashSet<AgentWorldData> agentsInvolved = null)
            : base(location, text, timestamp, agentsInvolved)
        {
            // A new dictionary is kept, but each value is the caller's own HashSet, so changes to
            // those sets still appear here.
            Cooked = cooked.ToDictionary(x => x.Key, x => x.Value);
        }
    }
}
