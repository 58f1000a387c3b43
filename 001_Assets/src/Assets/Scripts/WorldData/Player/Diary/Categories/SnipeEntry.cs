/*
 * Diary entry for sniping that keeps an integer for each direction per agent in Kills.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places;
using static Dalrolin.Data.BoxSpatial;

namespace Assets.Scripts.WorldData.Player.Diary.Categories
{
    public class SnipeEntry : Entry
    {
        public Dictionary<AgentWorldData, Dictionary<Directions, int>> Kills;

        public SnipeEntry(Dictionary<AgentWorldData, Dictionary<Directions, int>> spotResults, Location location, string text = null, DateTime? timestamp = default(DateTime?), HashSet<AgentWorldData> agentsInvolved = null) : base(location, text, timestamp, agentsInvolved)
        {
            // The spotResults argument fills Kills with the same keys and values, so the inner
            // dictionaries stay shared with the caller.
            Kills = spotResults.ToDictionary(x => x.Key, x => x.Value);
        }

    }
}
