/*
 * Diary entry for a patrol, holding a count for each direction per agent in RecentKills;
 * everything else goes to Entry.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Orders.Missions;
using Assets.Scripts.WorldData.Places;
using static Dalrolin.Data.BoxSpatial;

namespace Assets.Scripts.WorldData.Player.Diary.Categories
{
    public class PatrolEntry : Entry
    {
        public Dictionary<AgentWorldData, Dictionary<Directions, int>> RecentKills; 

        public PatrolEntry(Dictionary<AgentWorldData, Dictionary<Directions, int>> recentKills, Location location, string text = null, DateTime? timestamp = default(DateTime?), HashSet<AgentWorldData> agentsInvolved = null) : base(location, text, timestamp, agentsInvolved)
        {
            // Rebuilt with the same keys and values, so each inner direction dictionary is the
            // caller's own object.
            RecentKills = recentKills.ToDictionary(x => x.Key, x => x.Value);
        }

    }
}
