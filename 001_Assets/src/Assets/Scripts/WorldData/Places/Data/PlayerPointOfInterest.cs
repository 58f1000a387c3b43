/*
 * Map note for a point of interest the player marks; location, text, symbol and creation time go
 * unchanged to MapNote.
 */
using System;

namespace Assets.Scripts.WorldData.Places.Data
{
    public class PlayerPointOfInterest : MapNote
    {
        /// <summary>
        /// POI hence removeOnVisit is false
        /// </summary>
        public PlayerPointOfInterest(Location location, string text, WorldNote.Symbols symbol, DateTime? creationTime)
            : base(location, text, symbol, creationTime, false)
        {
        }
    }
}
