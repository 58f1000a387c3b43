/*
 * Diary entry carrying a list of injury update results.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Agents.Injuries;
using static Assets.Scripts.WorldData.Agents.StatusData;
using Assets.Scripts.WorldData.Places;

namespace Assets.Scripts.WorldData.Player.Diary.Categories
{
    public class InjuryUpdateEntry : Entry
    {
        public List<InjuryUpdateResult> Updates { get; private set; }

        public InjuryUpdateEntry(List<InjuryUpdateResult> updates, Location location, string text = null,
            DateTime? timestamp = null, HashSet<AgentWorldData> agentsInvolved = null)
            : base(location, text, timestamp, agentsInvolved)
        {
            // Stores the caller's list itself, not a copy, so later changes to that list show in
            // this entry.
            Updates = updates;
        }
    }
}
