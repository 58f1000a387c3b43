/*
 * Base type for the diary entry kinds: it holds time, place, involved agents, text and an optional
 * cinematic, and supplies the entry's hash. Subclasses add their own fields and forward
 * constructor arguments here. Text can grow at either end, a cinematic can be attached once, and
 * the hash comes from the entry's position in the current diary.
 */
using System;
using System.Collections.Generic;
using Dalrolin.Core;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places;
using Dalrolin.Unity.Entities;

namespace Assets.Scripts.WorldData.Player.Diary.Categories
{
    public abstract class Entry : ICinematicData, IHashable
    {
        public DateTime Timestamp { get; private set; }
        public Location Location { get; private set; }
        public HashSet<AgentWorldData> AgentsInvolved { get; private set; }
        public CinematicData Cinematic { get; private set; }
        public string Text { get; private set; }

        private Hash64 cachedHash;

        public List<Milestone> Milestones = new List<Milestone>();

        protected Entry(Location location, string text = null, DateTime? timestamp = null,
            HashSet<AgentWorldData> agentsInvolved = null)
        {
            Location = location;
            // A missing timestamp falls back to the game world time read at construction.
            Timestamp = timestamp ?? TimeManager.GameWorldTime;
            AgentsInvolved = agentsInvolved ?? new HashSet<AgentWorldData>();
            // Null text becomes empty, so Text is never null afterwards.
            Text = text ?? string.Empty;
        }

        public void AppendText(string text)
        {
            if (string.IsNullOrEmpty(text)) return;
            // Lines join with a newline: Text "a" plus "b" gives "a\nb"; an empty Text is simply
            // replaced.
            if (string.IsNullOrEmpty(Text))
                Text = text;
            else
                Text = Text + "\n" + text;
        }

        public void PrependText(string text)
        {
            if (string.IsNullOrEmpty(text)) return;
            if (string.IsNullOrEmpty(Text))
                AppendText(text);
            else
                Text = text + "\n" + Text;
        }

        public CinematicData TryGetCinematicData()
        {
            return Cinematic;
        }

        public bool HasCinematic()
        {
            return Cinematic != null;
        }

        public void AttachCinematicData(CinematicData cinematic)
        {
            // One cinematic per entry; a second attach throws rather than replacing the first.
            if (Cinematic != null)
                throw new Exception("Can't attach cinematic to diary entry, cinematic data already attached");
            Cinematic = cinematic;
        }

        public virtual string GetDebugOutput()
        {
            return string.Empty;
        }

        /// <summary>
        /// Explicit interface member, so it is reachable only through an IHashable reference.
        /// </summary>
        ulong IHashable.Hash
        {
            get
            {
                // Computed only until a value is cached; later reads return it without a diary
                // lookup.
                if (cachedHash.IsEmpty)
                {
                    // Throws if the entry is not found in the current diary, so hash only entries
                    // already in it.
                    int index = DomainGameEntity.CurrentModel.Diary.GetIndexOfEntry(this);
                    if (index < 0) throw new InvalidOperationException("Tried to generate hash for diary entry, but entry doesn't exist or domain isn't loaded.");
                    // everything in the world data can be assumed to be constant
                    // for the purposes of this hash, thus we can safely
                    // *only* use the data index of the event!
                    cachedHash = Hash64.Start().Hash("DiaryEntry").Hash(index);
                }

                return cachedHash.Value;
            }
        }
    }
}
