/*
 * Diary entry that records the agent a rumour starts from as RumourAgent, passing all other data
 * to Entry.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places;

namespace Assets.Scripts.WorldData.Player.Diary.Categories
{
    public class RumourStartEntry : Entry
    {
        public AgentWorldData RumourAgent { get; private set; }

        public RumourStartEntry(AgentWorldData rumourAgent, Location location, string text = null, DateTime? timestamp = default(DateTime?), HashSet<AgentWorldData> agentsInvolved = null) : base(location, text, timestamp, agentsInvolved)
        {
            // Set only here, because the setter is private to this class.
            RumourAgent = rumourAgent;
        }

    }
}
