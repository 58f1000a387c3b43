using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using Assets.Scripts.Managers;
using Dalrolin.Unity;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Templates.Artifacts
{
    /// <summary>
    /// A property an artifact can have (cutting, bandaging, a stack size...), read from a row of
    /// components. It counts the artifact into its associated category; the components it needs
    /// to work (a gun's rounds) are listed in component_consumables.
    /// </summary>
    public class ComponentTemplate : DataTemplate
    {
        public enum Flags
        {
            ACCUMULATION,
            VIRTUAL,
            CRAFTABLE,
            HISTORICAL,
            GENERATOR,
            MANUAL_SETTING,
            BLUDGEON,
            CUTTING,
            PIERCING,
            MAX_ATTACKS_PER_ROUND,
            MAX_TARGETS_PER_ATTACK,
            SHOTGUN_MECHANISM,
            SHOTGUN_ROUND,
            SNIPE_ASSIST,
            SPOT_ASSIST,
            MOTION_SENSOR,
            SURVIVOR_ATTRACTION,
            ZOMBIE_GRIPPING,
            BANDAGING,
            ENERGY_BOOST,
            ALERTNESS_BOOST,
            ENGINE_PART,
            DEAD_BODY_PART,
            JUNK,
            SPOILED_FOOD
        }

        private readonly List<int> _consumableIds = new List<int>();

        public Flags Flag { get; private set; }
        public ArtifactCategory.Flags AssociatedCategory { get; private set; }

        /// <summary>
        /// Looked up when first read, once every component is registered.
        /// </summary>
        public IEnumerable<ComponentTemplate> Consumables
        {
            get
            {
                var templates = Singleton<DataManager>.Instance.DataTemplates.ArtifactTemplates;
                return _consumableIds.Select(id => templates.GetComponentPropertyById(id));
            }
        }

        public ComponentTemplate(DataRow r, Database db) : base(r, db)
        {
            Flag = (Flags)r.GetEnum(typeof(Flags), "flag");
            AssociatedCategory = (ArtifactCategory.Flags)r.GetEnum(typeof(ArtifactCategory.Flags), "category");

            var consumables = new DataTable();
            using (var command = new SQLiteCommand("SELECT consumable_id FROM component_consumables WHERE component_id = @id", db.Connection))
            using (var adapter = new SQLiteDataAdapter(command))
            {
                command.Parameters.AddWithValue("@id", Id);
                adapter.Fill(consumables);
            }
            foreach (DataRow consumable in consumables.Rows)
            {
                _consumableIds.Add(consumable.GetInt32("consumable_id"));
            }
        }
    }
}
