/*
 * Diary entry holding the set of treated agents, which can differ from the agentsInvolved set
 * handed to Entry.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places;

namespace Assets.Scripts.WorldData.Player.Diary.Categories
{
    public class TreatEntry : Entry
    {
        public HashSet<AgentWorldData> Treated { get; private set; }

        public TreatEntry(HashSet<AgentWorldData> treated, Location location, string text = null, DateTime? timestamp = default(DateTime?), HashSet<AgentWorldData> agentsInvolved = null) : base(location, text, timestamp, agentsInvolved)
        {
            // Kept as the caller's set reference.
            Treated = treated;
        }

    }
}
