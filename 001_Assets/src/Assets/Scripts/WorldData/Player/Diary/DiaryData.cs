/*
 * Keeps a player's diary as an ordered in-memory list of Entry objects and tells subscribed
 * listeners about each newly registered entry. RegisterEntry is the main path: it stores the
 * entry, logs it, and, unless a type filter excludes it, broadcasts the newest entry.
 * SideLoadEntries stores entries without logging or broadcasting. The time-based queries walk the
 * list from its end backwards and stop at the first entry older than their cutoff. They therefore
 * assume entries were appended in timestamp order. Some queries return newest-first and others
 * oldest-first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Extensions;
using Assets.Scripts.Managers;
using Assets.Scripts.WorldData.Broadcast;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using UnityEngine;
using Dalrolin.Collections.Generic;
using Dalrolin.Core;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Player.Diary
{
    /// <summary>
    /// Acts as the broadcaster for Entry values. Listeners is bound to this instance in the
    /// constructor, and Broadcast, ClearListeners and UnsubscribeListener all act on it.
    /// </summary>
    public class DiaryData : IWorldBroadcaster<Entry>
    {
        public BroadcastRegister.ListenerData<Entry> Listeners { get; private set; }
        /// <summary>
        /// This filter is static, so it is shared by every diary. When empty, every entry type is
        /// broadcast. When non-empty, only the exact runtime types listed are broadcast; subclasses
        /// of a listed type do not match.
        /// </summary>
        private static readonly HashSet<Type> AllowableEntries = new ();

        private readonly PlayerController _controller;
        private readonly List<Entry> _entries = new();
        public ReadOnlyList<Entry> Entries;

        public HashSet<string> ItemPhotosDiscovered = new();

        /// <summary>
        /// _entries is already initialised by its field initialiser when the body runs, so Entries
        /// can be built from it here.
        /// </summary>
        public DiaryData(PlayerController controller) 
        {
            _controller = controller;
            Entries = new(_entries);
            Listeners = new(this);
        }

        /// <summary>
        /// Builds a random DebugEntry for testing and sends it through RegisterEntry, so it is
        /// logged and broadcast like a real entry.
        /// </summary>
        public void TestEntry(bool adjustTime = true)
        {
            if (adjustTime)
            {
                // This moves the shared world clock forward, so every reader of
                // TimeManager.GameWorldTime sees the jump, not just the diary.
                TimeManager.GameWorldTime += TimeSpan.FromHours(Rng.Range(1, 50));
            }
            
            // Take never fails when fewer survivors exist than requested; it just yields all of
            // them.
            var sentence = "<b>" + _controller.Survivors.Take(Rng.Range(1, 6)).FirstNames(true) + "</b>";
            // The names are either followed by one lowercased generated sentence or placed between
            // two generated sentences.
            if (Coin.Toss())
            {
                sentence +=
                    " " + Singleton<DataManager>.Instance.ThemedWordGenerators[1].GenerateSentence(Rng.Range(5, 20))
                        .ToLower() + ". ";
            }
            else
            {
                sentence = Singleton<DataManager>.Instance.ThemedWordGenerators[1].GenerateSentence(Rng.Range(5, 10))
                           + " " + sentence + ". " +
                           Singleton<DataManager>.Instance.ThemedWordGenerators[1].GenerateSentence(Rng.Range(5, 10))
                           + ". ";
            }
            
            // The location comes from one randomly chosen survivor, not necessarily one named in
            // the text.
            var entry = new DebugEntry(_controller.Survivors.Random().Place.CurrentLocation, sentence);

            RegisterEntry(entry);
        }
        
        /// <summary>
        /// The entry is stored before the filter check, so a squelched entry still shows up in
        /// every query and in OutputEntries. It is only logged with a prefix and never broadcast.
        /// </summary>
        public void RegisterEntry(Entry e)
        {
            _entries.Add(e);

            if (AllowableEntries.Any() && !AllowableEntries.Contains(e.GetType()))
            {
                Debugging.Log($"[SQUELCHED] {e.GetDebugOutput()}");
                return;
            }

            Debugging.Log(e.GetDebugOutput());

            // Broadcast sends the last stored entry, which is the one just added.
            Broadcast();
        }

        /// <summary>
        /// Appends in the given order with no filtering, logging or broadcast. The
        /// backward-scanning queries assume these entries are newer than existing ones and sorted
        /// by time.
        /// </summary>
        public void SideLoadEntries(List<Entry> entries)
        {
            foreach (var e in entries)
            {
                _entries.Add(e);
            }
        }

        /// <summary>
        /// Returns entries oldest-first, starting at the first entry whose timestamp is at or after
        /// date. Later entries that are older are still included; timestamps 1, 3, 2, 5 with date 3
        /// give 3, 2, 5.
        /// </summary>
        public List<Entry> GetEntriesSince(DateTime date)
        {
            return _entries.SkipWhile(e => e.Timestamp < date).ToList();
        }
        
        /// <summary>
        /// The cutoff is inclusive, so an entry stamped exactly one hour before the current game
        /// time is returned.
        /// </summary>
        public List<Entry> GetEntriesWithinLastHour()
        {
            return GetEntriesWithinLastTimespan(TimeManager.GameWorldTime, TimeSpan.FromHours(1));
        }

        /// <summary>
        /// Returns newest-first and has no upper bound, so entries after date are included. With
        /// date 12:00 and span 1h the cutoff is 11:00; entries 10:30, 11:00 and 11:45 give 11:45
        /// then 11:00.
        /// </summary>
        public List<Entry> GetEntriesWithinLastTimespan(DateTime date, TimeSpan span)
        {
            var workingList = new List<Entry>();

            if (_entries.Count == 0)
            {
                return workingList;
            }

            var filterTimestamp = date - span;
            for (var i = _entries.Count - 1; i >= 0; i--)
            {
                var entry = _entries[i];
                if (entry.Timestamp < filterTimestamp)
                {
                    break;
                }
                workingList.Add(entry);
            }

            return workingList;
        }

        /// <summary>
        /// A negative count returns a copy of the whole diary oldest-first.
        /// </summary>
        public List<Entry> GetRecentEntries(int count)
        {
            if (count < 0)
            {
                return _entries.ToList();
            }
            
            return _entries.TakeLastN(count).ToList();
        }
        
        /// <summary>
        /// The last count entries are taken first and then filtered by type. If only 2 of the last
        /// 5 entries are T, asking for 5 returns 2.
        /// </summary>
        public List<T> GetRecentEntries<T>(int count) where T : Entry => GetRecentEntries(count).Where(e => e is T).Cast<T>().ToList();

        /// <summary>
        /// A negative span returns all entries oldest-first. Otherwise the scan is newest-first and
        /// stops at the first entry for which HasDurationPassed reports true.
        /// </summary>
        public List<Entry> GetRecentEntries(TimeSpan since)
        {
            if (since < TimeSpan.Zero)
            {
                return _entries.ToList();
            }
            
            var workingList = new List<Entry>();

            if (!_entries.Any())
            {
                return _entries.ToList();
            }

            for (var i = _entries.Count - 1; i >= 0; i--)
            {
                var entry = _entries[i];
                if (TimeManager.GameWorldTime.HasDurationPassed(entry.Timestamp, since))
                {
                    break;
                }
                workingList.Add(entry);
            }

            return workingList;
        }
        
        /// <summary>
        /// Non-T entries are skipped before the time check, so an old entry of another type does
        /// not end the scan; only the first old T entry does.
        /// </summary>
        public List<T> GetRecentEntries<T>(TimeSpan since) where T : Entry
        {
            if (since < TimeSpan.Zero)
            {
                return _entries.OfType<T>().ToList();
            }

            if (!_entries.Any())
            {
                // Casting an empty list yields an empty list, so no cast can fail here.
                return _entries.Cast<T>().ToList();
            }

            var workingList = new List<T>();
            for (var i = _entries.Count - 1; i >= 0; i--)
            {
                var entry = _entries[i];
                if (!(entry is T))
                {
                    continue;
                }

                if (TimeManager.GameWorldTime.HasDurationPassed(entry.Timestamp, since))
                {
                    break;
                }
                // The earlier is-check guarantees this cast is non-null.
                workingList.Add(entry as T);
            }

            return workingList;
        }

        /// <summary>
        /// The search runs from the end, so if the same entry was added twice, the later index is
        /// returned. Absence gives -1.
        /// </summary>
        public int GetIndexOfEntry(Entry entry)
        {
            if (_entries.Count == 0)
            {
                return -1;
            }

            for (var i = _entries.Count - 1; i >= 0; i--)
            {
                if (_entries[i] == entry)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Logs the count, then each entry in stored order; every entry must have a Location with a
        /// Template.
        /// </summary>
        public void OutputEntries()
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine($"ENTRIES: {_entries.Count}");
            foreach(var e in _entries)
            {
                sb.AppendLine($"{e.Timestamp} - {e.Location.Template.Name}: {e.Text}");
            }
            Debugging.Log(sb.ToString());
        }
        
        /// <summary>
        /// On an empty diary, LastOrDefault yields null, so listeners receive null.
        /// </summary>
        public void Broadcast()
        {
            Listeners.Send(_entries.LastOrDefault());
        }

        public void ClearListeners()
        {
            Listeners.Clear();
        }
        
        public void UnsubscribeListener(IWorldListener listener)
        {
            Listeners.Unsubscribe(listener);
        }
    }
}
