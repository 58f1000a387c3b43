/*
 * Diary entry for spotting that lists the directions for each agent in SpotResults.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places;
using static Dalrolin.Data.BoxSpatial;

namespace Assets.Scripts.WorldData.Player.Diary.Categories
{
    public class SpotEntry : Entry
    {
        public Dictionary<AgentWorldData, List<Directions>> SpotResults;

        public SpotEntry(Dictionary<AgentWorldData, List<Directions>> spotResults, Location location, string text = null, DateTime? timestamp = default(DateTime?), HashSet<AgentWorldData> agentsInvolved = null) : base(location, text, timestamp, agentsInvolved)
        {
            // Rebuilt with each key and value unchanged, so every direction list is the caller's
            // own list.
            SpotResults = spotResults.ToDictionary(x => x.Key, x => x.Value);
        }

    }
}
