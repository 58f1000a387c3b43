/*
 * Diary entry recording the discovered shelf item; Item is set once in the constructor, and the
 * remaining arguments go to Entry.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Player.Shelf;
using Assets.Scripts.WorldData.Places;

namespace Assets.Scripts.WorldData.Player.Diary.Categories
{
    public class ShelfDiscoverEntry : Entry
    {
        public ShelfItem Item { get; private set; }

        public ShelfDiscoverEntry(ShelfItem item, Location location, string text = null, DateTime? timestamp = default(DateTime?), HashSet<AgentWorldData> agentsInvolved = null) : base(location, text, timestamp, agentsInvolved)
        {
            Item = item;
        }
        
    }
}
