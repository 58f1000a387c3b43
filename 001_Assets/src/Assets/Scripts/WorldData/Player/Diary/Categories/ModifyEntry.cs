/*
 * Diary entry recording, per agent, the artifacts modified and the final bonuses each received.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using static Assets.Scripts.WorldData.Orders.Modify;
using Assets.Scripts.WorldData.Places;

namespace Assets.Scripts.WorldData.Player.Diary.Categories
{
    public class ModifyEntry : Entry
    {
        public Dictionary<AgentWorldData, Dictionary<ArtifactWorldData, ArtifactWorldData.FinalBonuses>> RecentMods;

        public ModifyEntry(Dictionary<AgentWorldData, Dictionary<ArtifactWorldData, ArtifactWorldData.FinalBonuses>> recentMods, Location location, string text = null, DateTime? timestamp = null, HashSet<AgentWorldData> agentsInvolved = null)
            : base(location, text, timestamp, agentsInvolved)
        {
            // The entry keeps the dictionary built by ToDictionary, but each inner per-agent
            // dictionary is still the caller's own object.
            RecentMods = recentMods.ToDictionary(x => x.Key, x => x.Value);
        }
    }
}
