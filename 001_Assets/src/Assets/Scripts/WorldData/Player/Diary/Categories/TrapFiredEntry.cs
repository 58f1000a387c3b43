/*
 * Diary entry recording where a trap fired in TrapLocation, kept apart from the entry's own
 * Location, which goes to Entry.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places;

namespace Assets.Scripts.WorldData.Player.Diary.Categories
{
    public class TrapFiredEntry : Entry
    {
        public Location TrapLocation; 

        public TrapFiredEntry(Location trapLocation, Location location, string text = null, DateTime? timestamp = default(DateTime?), HashSet<AgentWorldData> agentsInvolved = null) : base(location, text, timestamp, agentsInvolved)
        {
            TrapLocation = trapLocation;
        }

    }
}
