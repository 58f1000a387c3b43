using System.Data;
using Assets.Scripts.WorldData.Places;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Templates.Places
{
    /// <summary>
    /// Template of a location, one cell of the town map: a building or a field. The row names the
    /// kind of building, the map category, the photo used for its portrait and how big its icon is
    /// on the town map.
    /// </summary>
    public class LocationTemplate : PlaceTemplate
    {
        public enum Flags
        {
            NONE,
            HOUSE,
            CHURCH
        }

        public Flags Flag { get; private set; }
        public Location.Categories Category { get; private set; }
        public Location.PhotoFlags PhotoFlag { get; private set; }
        public int TownMapImportance { get; private set; }

        public LocationTemplate(DataRow r, Database db) : base(r, db)
        {
            Flag = (Flags)r.GetEnum(typeof(Flags), "flag");
            Category = (Location.Categories)r.GetEnum(typeof(Location.Categories), "category");
            PhotoFlag = (Location.PhotoFlags)r.GetEnum(typeof(Location.PhotoFlags), "photo_flag");
            TownMapImportance = r.GetInt32("town_map_importance");
        }
    }
}
