/*
 * Keeps the sector passed to its constructor and defines an ordered scale of display levels.
 */
namespace Assets.Scripts.WorldData.Places.Data.TownEvents
{
    public class TownEventData
    {
        private readonly Sector _sector;

        public TownEventData(Sector sector) { _sector = sector; }

        /// <summary>
        /// Values rise by one from NONE at 0 to CERTAIN at 6, so levels compare as integers.
        /// </summary>
        public enum DisplayTypes : int
        {
            NONE        = 0,

            VERY_LOW    = 1,

            LOW         = 2,

            MODERATE    = 3,

            HIGH        = 4,

            VERY_HIGH   = 5,

            CERTAIN     = 6
        }
    }
}
