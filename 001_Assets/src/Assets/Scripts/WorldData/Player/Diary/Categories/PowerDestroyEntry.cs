/*
 * Diary entry recording the location whose power was destroyed in Destroyed, kept apart from the
 * Location where the entry itself sits.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places;

namespace Assets.Scripts.WorldData.Player.Diary.Categories
{
    public class PowerDestroyEntry : Entry
    {
        public Location Destroyed;


        public PowerDestroyEntry(Location destroyed, Location location, string text = null, DateTime? timestamp = default(DateTime?), HashSet<AgentWorldData> agentsInvolved = null) : base(location, text, timestamp, agentsInvolved)
        {
            // Stored exactly as given, with no checks.
            Destroyed = destroyed;
        }

    }
}
