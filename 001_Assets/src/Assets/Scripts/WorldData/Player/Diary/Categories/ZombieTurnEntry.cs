/*
 * Diary entry that stores an infected agent on top of the location, text, timestamp and involved
 * agents handled by Entry.
 */
using System;
using System.Collections.Generic;

using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places;

namespace Assets.Scripts.WorldData.Player.Diary.Categories {
    public class ZombieTurnEntry : Entry {
        public AgentWorldData Infected;

        /// <summary>
        /// The infected agent is stored separately and is not added to agentsInvolved.
        /// </summary>
        public ZombieTurnEntry(AgentWorldData infected, Location location, string text = null, DateTime? timestamp = null, HashSet<AgentWorldData> agentsInvolved = null) : base(location, text, timestamp, agentsInvolved) {
            this.Infected = infected;
        }
    }
}
