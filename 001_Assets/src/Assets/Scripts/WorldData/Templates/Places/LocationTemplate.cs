using System.Collections.Generic;
using System.Data;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Templates.Places
{
    /// <summary>
    /// Template of a location, one cell of the town map: a building or a field. The row names the
    /// kind of building, the map category, the photo used for its portrait and how big its icon is
    /// on the town map. What a new building holds comes from its artifact rules (location_artifacts,
    /// by artifact id) and category rules (location_artifact_categories): each gives the min and
    /// max count and, for a rule with no minimum, the percent chance that it applies.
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

        public readonly Dictionary<int, DistributionRule> ArtifactRules = new Dictionary<int, DistributionRule>();
        public readonly Dictionary<ArtifactCategory.Flags, DistributionRule> CategoryRules = new Dictionary<ArtifactCategory.Flags, DistributionRule>();

        public LocationTemplate(DataRow r, Database db) : base(r, db)
        {
            Flag = (Flags)r.GetEnum(typeof(Flags), "flag");
            Category = (Location.Categories)r.GetEnum(typeof(Location.Categories), "category");
            PhotoFlag = (Location.PhotoFlags)r.GetEnum(typeof(Location.PhotoFlags), "photo_flag");
            TownMapImportance = r.GetInt32("town_map_importance");

            foreach (DataRow rule in PullRows(db, "SELECT artifact_id, min, max, weight FROM location_artifacts WHERE location_id = @id").Rows)
            {
                ArtifactRules[rule.GetInt32("artifact_id")] = new DistributionRule(rule.GetInt32("min"), rule.GetInt32("max"), rule.GetInt32("weight"));
            }

            foreach (DataRow rule in PullRows(db, "SELECT category, min, max, weight FROM location_artifact_categories WHERE location_id = @id").Rows)
            {
                CategoryRules[(ArtifactCategory.Flags)rule.GetEnum(typeof(ArtifactCategory.Flags), "category")] =
                    new DistributionRule(rule.GetInt32("min"), rule.GetInt32("max"), rule.GetInt32("weight"));
            }
        }
    }
}
