/*
 * Diary entry that keeps an entry type as a plain name string, with no other data beyond the
 * shared Entry fields.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places;

namespace Assets.Scripts.WorldData.Player.Diary.Categories
{
    public class LoadedEntry : Entry
    {
        public string EntryTypeName { get; private set; }

        public LoadedEntry(string entryType, Location location, string text = null,
            DateTime? timestamp = null, HashSet<AgentWorldData> agentsInvolved = null)
            : base(location, text, timestamp, agentsInvolved)
        {
            // The name is stored exactly as given.
            EntryTypeName = entryType;
        }
    }
}
