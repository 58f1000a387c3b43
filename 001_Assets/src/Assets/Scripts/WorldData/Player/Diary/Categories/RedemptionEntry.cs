/*
 * Diary entry naming one prejudiced agent and the agents listed as redeemed, on top of the base
 * Entry data.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places;
using System.Linq;

namespace Assets.Scripts.WorldData.Player.Diary.Categories
{
    public class RedemptionEntry : Entry
    {
        public AgentWorldData Prejudiced { get; private set; }
        public List<AgentWorldData> Redeemed { get; private set; }


        public RedemptionEntry(AgentWorldData prejudiced, List<AgentWorldData> redeemed, Location location, string text = null, DateTime? timestamp = default(DateTime?), HashSet<AgentWorldData> agentsInvolved = null) : base(location, text, timestamp, agentsInvolved)
        {
            Prejudiced = prejudiced;
            // ToList makes a separate list, so later changes to the caller's list do not affect
            // Redeemed; a null list throws.
            Redeemed = redeemed.ToList();
        }

    }
}
