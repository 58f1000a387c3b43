/*
 * Diary entry that records which artifacts were cleaned, grouped by cleaning priority.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using static Assets.Scripts.WorldData.Orders.Clean;
using Assets.Scripts.WorldData.Places;

namespace Assets.Scripts.WorldData.Player.Diary.Categories
{
    public class CleanEntry : Entry
    {
        public Dictionary<CleaningPriorities, HashSet<ArtifactWorldData>> CleanedByCategory;

        public CleanEntry(Dictionary<CleaningPriorities, HashSet<ArtifactWorldData>> cleanedByCategory, Location location, string text = null, DateTime? timestamp = null, HashSet<AgentWorldData> agentsInvolved = null)
            : base(location, text, timestamp, agentsInvolved)
        {
            // The entry keeps the dictionary built by ToDictionary, not the argument itself, but
            // each HashSet value is the caller's same object, so edits to those sets show here.
            CleanedByCategory = cleanedByCategory.ToDictionary(x => x.Key, x => x.Value);
        }
    }
}
