using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using Dalrolin.Data;
using UnityEngine;
using PositionalBiases = Assets.Scripts.WorldData.Places.TownPlanner.TownPlanner.PositionalBiases;

namespace Assets.Scripts.WorldData.Templates.Places
{
    /// <summary>
    /// Template of a place of any level (domain, sector, location, partition), read from one row
    /// of the places table. Its size, how many children it takes and where the town planner puts
    /// it come from the row; the rules naming other place templates come from the place_rules
    /// table and are joined up as the templates are registered.
    /// </summary>
    public abstract class PlaceTemplate : DataTemplate
    {
        public enum Categories
        {
            DOMAIN,
            SECTOR,
            LOCATION,
            PARTITION
        }

        /// <summary>
        /// Size of the place: Width and Length on the map, Height upwards; its position is unused.
        /// </summary>
        public BoxSpatial SpatialRules { get; private set; }
        public string AbbreviatedName { get; private set; }
        public MinMax ChildLimit { get; private set; }

        /// <summary>
        /// Rules for the places this one may hold, and for the places it may be held by, keyed by
        /// the other template: each gives the weight and the min and max count.
        /// </summary>
        public readonly Dictionary<PlaceTemplate, MinMaxWeight> ChildRules = new Dictionary<PlaceTemplate, MinMaxWeight>();
        public readonly Dictionary<PlaceTemplate, MinMaxWeight> ParentRules = new Dictionary<PlaceTemplate, MinMaxWeight>();
        public readonly Dictionary<PositionalBiases, int> PositionalBiasRules = new Dictionary<PositionalBiases, int>();

        /// <summary>
        /// Child rules read from the database, by child id, until the child template is known.
        /// </summary>
        private readonly Dictionary<int, MinMaxWeight> _pendingChildRules = new Dictionary<int, MinMaxWeight>();

        protected PlaceTemplate(DataRow r, Database db) : base(r, db)
        {
            SpatialRules = new BoxSpatial(Vector3.zero, new Vector3(r.GetInt32("width"), r.GetInt32("length"), r.GetInt32("height")));
            AbbreviatedName = r.GetString("abbreviated_name", Name);
            ChildLimit = new MinMax(r.GetInt32("child_limit_min"), r.GetInt32("child_limit_max"));

            foreach (DataRow rule in PullRows(db, "SELECT child_id, min, max, weight FROM place_rules WHERE parent_id = @id").Rows)
            {
                _pendingChildRules[rule.GetInt32("child_id")] = new MinMaxWeight(rule.GetInt32("min"), rule.GetInt32("max"), rule.GetInt32("weight"));
            }

            foreach (DataRow bias in PullRows(db, "SELECT bias, weight FROM place_positional_biases WHERE place_id = @id").Rows)
            {
                PositionalBiasRules[(PositionalBiases)bias.GetEnum(typeof(PositionalBiases), "bias")] = bias.GetInt32("weight");
            }
        }

        /// <summary>
        /// The rows of a query about this template, its id passed as @id.
        /// </summary>
        protected DataTable PullRows(Database db, string sql)
        {
            var table = new DataTable();
            using (var command = new SQLiteCommand(sql, db.Connection))
            using (var adapter = new SQLiteDataAdapter(command))
            {
                command.Parameters.AddWithValue("@id", Id);
                adapter.Fill(table);
            }
            return table;
        }

        /// <summary>
        /// Joins this template to another when a rule read for this one names it as a child; the
        /// child then knows this one as a parent with the same rule.
        /// </summary>
        public void LinkRules(PlaceTemplate other)
        {
            MinMaxWeight rule;
            if (!_pendingChildRules.TryGetValue(other.Id, out rule)) return;

            ChildRules[other] = rule;
            other.ParentRules[this] = rule;
        }
    }
}
