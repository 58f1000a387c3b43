/*
 * Diary entry marking a power repair; it adds no data of its own and passes every argument
 * straight to Entry.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places;

namespace Assets.Scripts.WorldData.Player.Diary.Categories
{
    public class PowerRepairEntry : Entry
    {

        public PowerRepairEntry(Location location, string text = null, DateTime? timestamp = default(DateTime?), HashSet<AgentWorldData> agentsInvolved = null) : base(location, text, timestamp, agentsInvolved)
        {
        }

    }
}
