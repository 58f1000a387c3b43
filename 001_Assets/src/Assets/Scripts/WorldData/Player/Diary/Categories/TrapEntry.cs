/*
 * Diary entry that lists the FieldTrap objects for each agent in TrapResults, with the rest
 * handled by Entry.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Places;

namespace Assets.Scripts.WorldData.Player.Diary.Categories
{
    public class TrapEntry : Entry
    {
        public Dictionary<AgentWorldData, List<FieldTrap>> TrapResults;

        public TrapEntry(Dictionary<AgentWorldData, List<FieldTrap>> trapResults, Location location, string text = null, DateTime? timestamp = default(DateTime?), HashSet<AgentWorldData> agentsInvolved = null) : base(location, text, timestamp, agentsInvolved)
        {
            // Built with the same keys and values, so each trap list is the caller's own list
            // object.
            TrapResults = trapResults.ToDictionary(x => x.Key, x => x.Value);
        }

    }
}
