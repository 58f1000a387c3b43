/*
 * Abstract note holding a map symbol, text, creation time and seen flag. Subclasses supply all
 * three values; text and symbol can later be replaced through the two Update overloads.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.WorldData.Places.Data
{
    /// <summary>
    /// WorldNotes are a quick and dirty way to overlay tiles in a place.  
    /// </summary>
    public abstract class WorldNote
    {
        public Symbols Symbol;

        public DateTime CreationTime { get; private set; }

        public String Text { get; private set; }
        public bool IsSeen { get; private set; }


        protected WorldNote(string text, Symbols symbol, DateTime? creationTime)
        {
            Symbol = symbol;

            Text = text;
            // A null creationTime falls back to the game-world clock at construction, not the real
            // clock.
            CreationTime = creationTime ?? TimeManager.GameWorldTime;
        }

        /// <summary>
        /// IsSeen starts false and nothing here ever resets it.
        /// </summary>
        public void MakeSeen()
        {
            IsSeen = true;
        }

        public void Update(string text)
        {
            Text = text;
        }

        public void Update(Symbols symbol)
        {
            Symbol = symbol;
        }

        public enum Symbols
        {
            NONE,
            CIRCLE,
            QUESTION_MARK,
            CROSS,
            SQUARE
        }
    }
}
