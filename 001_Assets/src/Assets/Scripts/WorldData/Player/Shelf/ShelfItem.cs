/*
 * Describes an item the player can find on the shelf: its flag, starting location, discovery time
 * and text. Name and description are looked up by flag in the active scenario. Setting either
 * delegate makes an item dynamic, so Update recomputes its final text and state.
 */
using System;
using Dalrolin.Core;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.GlobalFlags;
using Assets.Scripts.WorldData.Player.Diary;
using Assets.Scripts.WorldData.Places;
using System.Collections.Generic;
using Dalrolin.Unity.Entities;
using Assets.Scripts.WorldData.Player.Shelf;
using Assets.Scripts.WorldData.Player.Diary.Categories;

namespace Assets.Scripts.WorldData.Player.Shelf
{
    public abstract class ShelfItem : IHashable
    {
        private Hash64 cachedHash;

        public ShelfData.ShelfItemFlags Flag { get; private set; }
        /// <summary>
        /// ShelfData discovers an item when the searched location equals this value, so changing it
        /// moves where the item can be found.
        /// </summary>
        public Location StartingLocation { get; set; }
        /// <summary>
        /// Null until the item is discovered; ShelfData sets it to the game-world time on
        /// discovery.
        /// </summary>
        public DateTime? DiscoveryTime { get; set; }
        /// <summary>
        /// Script-readable name is in localisation file - name has 
        /// a human readable counterpart, generic to all shelf items
        /// </summary>
        public string Name
        {
            get
            {
                // Read from the current model's active sector on every access, so nothing is
                // stored on the item.
                return DomainGameEntity.CurrentModel.ActiveSector.Scenario.Data.ScenarioTemplateManager.GetShelfItemName(Flag);
            }
        }

        public string Desc
        {
            get
            {
                return DomainGameEntity.CurrentModel.ActiveSector.Scenario.Data.ScenarioTemplateManager.GetShelfItemDesc(Flag);
            }
        }

        public string RawText { get; set; }
        public string FinalText { get; set; }
        public Func<string> TextUpdater { get; set; }
        public Action<SimpleFlag> StateUpdater { get; set; }
        public SimpleFlag State { get; set; }
        /// <summary>
        /// An item with either delegate set counts as dynamic; ShelfData only calls Update on
        /// discovered items for which this is true.
        /// </summary>
        public bool IsDynamic { get { return (TextUpdater != null || StateUpdater != null); } }

        /// <summary>
        /// If this is null, the diary-entry string is taken from the FinalText property of this object. 
        /// Delegate is always called when registering the diary entry, and receives this object for the agent & location.
        /// 
        /// </summary>
        public Func<Location, IEnumerable<AgentWorldData>, string> DiaryString { get; set; }

        protected ShelfItem(ShelfData.ShelfItemFlags flag, Location startingLoc, string rawText)
        {
            Flag = flag;
            StartingLocation = startingLoc;
            RawText = rawText;
            FinalText = rawText;
        }
        
        public virtual ShelfDiscoverEntry GetDiaryEntry(Location associatedLocation, IEnumerable<AgentWorldData> associatedAgents)
        {
            // Without a DiaryString delegate the entry reuses FinalText, so a dynamic item's entry
            // shows the text from its latest Update.
            string diaryEntryText = DiaryString == null ? FinalText : DiaryString.Invoke(associatedLocation, associatedAgents);
            return new ShelfDiscoverEntry(this, associatedLocation, diaryEntryText);
        }

        public virtual void Update()
        {
            if (TextUpdater != null)
            {
                // Text is refreshed before the state delegate runs; that delegate gets the current
                // State value, and nothing is assigned back to State here.
                FinalText = TextUpdater.Invoke();
            }
            if (StateUpdater != null)
            {
                StateUpdater.Invoke(State);
            }
        }

        public override string ToString()
        {
            var s = new System.Text.StringBuilder();
            s.AppendLine(Flag + ": " + StartingLocation.NameAndCoord + " | " + (DiscoveryTime == null ? "NO DISCOVER TIME" : "DISCOVERED: " + DiscoveryTime));
            s.AppendLine("RAW: " + RawText);
            s.AppendLine("FINAL: " + FinalText);
            s.AppendLine("TEXT UPDATER: " + (TextUpdater == null ? "NONE" : TextUpdater.ToString()));
            s.AppendLine("STATE UPDATER: " + (StateUpdater == null ? "NONE" : StateUpdater.ToString()));
            return s.ToString();
        }
        
        ulong IHashable.Hash
        {
            get {
                if (cachedHash.IsEmpty)
                {
                    // Built once from a fixed tag and the flag name only, so any two items with
                    // the same flag hash alike regardless of location or text.
                    cachedHash = Hash64.Start().Hash("ShelfItem")
                                     .Hash(Flag.GetName());
                }
                return cachedHash.Value;
            }
        }
    }

    /// <summary>
    /// ShelfNote and ShelfObject add nothing to the base class; only the type separates them.
    /// </summary>
    public class ShelfNote : ShelfItem
    {
        public ShelfNote(ShelfData.ShelfItemFlags flag, Location startingLoc, string rawText) : base(flag,startingLoc,rawText)
        {
        }
    }

    public class ShelfObject : ShelfItem
    {
        public ShelfObject(ShelfData.ShelfItemFlags flag, Location startingLoc, string rawText) : base(flag, startingLoc, rawText)
        {
        }
    }
    
}
