/*
 * Map note for a point of interest; every argument goes to MapNote, and removeOnVisit defaults to
 * false unless the caller asks.
 */
using System;
using Assets.Scripts.WorldData.Player;

namespace Assets.Scripts.WorldData.Places.Data
{
    public class PointOfInterest : MapNote
    {
        public PointOfInterest(Location location, string text, WorldNote.Symbols symbol, DateTime? creationTime, bool removeOnVisit = false)
            : base(location, text, symbol, creationTime, removeOnVisit)
        {
        }
    }
}
