/*
 * Diary entry naming one fevered agent; that agent is kept apart from AgentsInvolved and is not
 * added to that set here.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places;

namespace Assets.Scripts.WorldData.Player.Diary.Categories
{
    public class FeverEntry : Entry
    {
        public AgentWorldData Fevered;

        public FeverEntry(AgentWorldData fevered, Location location, string text = null, DateTime? timestamp = null, HashSet<AgentWorldData> agentsInvolved = null)
            : base(location, text, timestamp, agentsInvolved)
        {
            Fevered = fevered;
        }
    }
}
