/*
 * Map note type that adds nothing of its own: every argument goes straight to MapNote, and
 * removeOnVisit defaults to false.
 */
using System;
using Assets.Scripts.WorldData.Broadcast;

namespace Assets.Scripts.WorldData.Places.Data
{
    public class TutorialPointOfInterest : MapNote
    {
        public TutorialPointOfInterest(Location location, string text, WorldNote.Symbols symbol, DateTime? creationTime, bool removeOnVisit = false) : base(location, text, symbol, creationTime, removeOnVisit)
        {
        }
    }
}
