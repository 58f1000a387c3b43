using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using Assets.Scripts.WorldData.Artifacts;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Templates.Artifacts
{
    /// <summary>
    /// A category of artifacts (weapons, food, tools...), read from a row of artifact_categories.
    /// Its associated bonuses, from artifact_category_bonuses, are the ones that make up the
    /// quality of an artifact of this category.
    /// </summary>
    public class ArtifactCategory : DataTemplate
    {
        public enum Flags
        {
            NONE,
            WEAPON,
            AMMUNITION,
            PROTECTION,
            MEDICAL,
            FOOD,
            INGREDIENT,
            TOOL,
            CLEANING,
            DEFENSE,
            FURNITURE,
            GENERATOR,
            WASTE,
            SPECIAL
        }

        public Flags Flag { get; private set; }

        /// <summary>
        /// Whether traders deal in artifacts of this category.
        /// </summary>
        public bool IsTradeable { get; private set; }

        public readonly HashSet<ArtifactWorldData.FinalBonuses> AssociatedBonuses = new HashSet<ArtifactWorldData.FinalBonuses>();

        public ArtifactCategory(DataRow r, Database db) : base(r, db)
        {
            Flag = (Flags)r.GetEnum(typeof(Flags), "flag");
            IsTradeable = r.GetBool("tradeable");

            var bonuses = new DataTable();
            using (var command = new SQLiteCommand("SELECT bonus FROM artifact_category_bonuses WHERE category_id = @id", db.Connection))
            using (var adapter = new SQLiteDataAdapter(command))
            {
                command.Parameters.AddWithValue("@id", Id);
                adapter.Fill(bonuses);
            }
            foreach (DataRow bonus in bonuses.Rows)
            {
                AssociatedBonuses.Add((ArtifactWorldData.FinalBonuses)bonus.GetEnum(typeof(ArtifactWorldData.FinalBonuses), "bonus"));
            }
        }
    }
}
