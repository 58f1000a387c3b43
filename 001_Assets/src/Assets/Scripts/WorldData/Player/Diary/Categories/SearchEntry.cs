/*
 * Diary entry for a search, holding counts keyed by string in Discovered and a photo file name,
 * plus the Entry data.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places;

namespace Assets.Scripts.WorldData.Player.Diary.Categories
{
    public class SearchEntry : Entry
    {
        
        public Dictionary<string, int> Discovered;
        public string PhotoFilename { get; private set; }



        public SearchEntry(Dictionary<string, int> discovered, string photoFilename, Location location, string text = null, DateTime? timestamp = default(DateTime?), HashSet<AgentWorldData> agentsInvolved = null) : base(location, text, timestamp, agentsInvolved)
        {
            // The dictionary is kept by reference; PhotoFilename is fixed after construction
            // because its private setter is used only here.
            Discovered = discovered;
            PhotoFilename = photoFilename;
        }

    }
}
