/*
 * Diary entry that carries one ZombieDefenseResult, set only in the constructor because the setter
 * is private; the other arguments go to Entry.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Orders.Combat;
using Assets.Scripts.WorldData.Places;

namespace Assets.Scripts.WorldData.Player.Diary.Categories
{
    public class ZombieDefenseEntry : Entry
    {
        public ZombieDefenseResult Result { get; private set; }

        public ZombieDefenseEntry(ZombieDefenseResult result, Location location, string text = null, DateTime? timestamp = default(DateTime?), HashSet<AgentWorldData> agentsInvolved = null) : base(location, text, timestamp, agentsInvolved)
        {
            Result = result;
        }

    }
}
