/*
 * Diary entry naming one infected agent, stored as passed and not added to the AgentsInvolved set
 * by this constructor.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places;

namespace Assets.Scripts.WorldData.Player.Diary.Categories
{
    public class InfectedEntry : Entry
    {
        public AgentWorldData Infected;

        public InfectedEntry(AgentWorldData infected, Location location, string text = null, DateTime? timestamp = null, HashSet<AgentWorldData> agentsInvolved = null)
            : base(location, text, timestamp, agentsInvolved)
        {
            Infected = infected;
        }
    }
}
