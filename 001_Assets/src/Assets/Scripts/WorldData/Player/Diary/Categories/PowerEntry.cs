/*
 * Diary entry listing the locations whose power was fixed and those newly broken; location, text,
 * time and agents go to Entry.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places;

namespace Assets.Scripts.WorldData.Player.Diary.Categories
{
    public class PowerEntry : Entry
    {
        public HashSet<Location> FixedPower;
        public HashSet<Location> NewBrokenPower; 

        public PowerEntry(HashSet<Location> fixedPower, HashSet<Location> newBrokenPower, Location location, string text = null, DateTime? timestamp = default(DateTime?), HashSet<AgentWorldData> agentsInvolved = null) : base(location, text, timestamp, agentsInvolved)
        {
            // Both sets are kept as the caller's references, so later edits to them show through
            // this entry.
            FixedPower = fixedPower;
            NewBrokenPower = newBrokenPower;
        }

    }
}
