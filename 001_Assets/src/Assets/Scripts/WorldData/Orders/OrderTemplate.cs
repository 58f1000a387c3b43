using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Templates;
using Assets.Scripts.WorldData.Templates.Agents;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Assets.Scripts.WorldData.Templates.Misc;
using Dalrolin.Data;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Orders
{
    /// <summary>
    /// One row of the orders table. An agent's skill at the order comes from the four attributes
    /// weighted by the order, shifted by the occupation's bias for it and scaled by the agent's
    /// modifiers; equipment then closes part of the gap to a perfect score.
    /// </summary>
    public class OrderTemplate : DataTemplate
    {
        public enum Flags
        {
            SEARCH,
            BARRICADE,
            DEFEND,
            BREACH,
            INVESTIGATE,
            /// <summary>
            /// The mission a survivor dropped on a building nobody holds asks for: an investigation.
            /// </summary>
            REGAIN = INVESTIGATE,
            SPOT,
            SNIPE,
            AMBUSH,
            PATROL,
            TRAPPING,
            DISTRACT,
            CLEAN,
            COOK,
            TREAT,
            MODIFY,
            FIX_POWER,
            REST,
            COLLECT_AMMO,
            COLLECT_INGREDIENTS,
            COLLECT_MEDICAL,
            EXIT_TOWN
        }

        /// <summary>
        /// A positive occupation bias adds this much to the skill score, a negative one takes it
        /// away.
        /// </summary>
        private const float OccupationBiasShift = 0.2f;

        /// <summary>
        /// Orders whose equipment carries a final bonus (the artifact side maps each of them to
        /// one); equipment gives nothing to the others.
        /// </summary>
        private static readonly HashSet<Flags> EquippedOrders = new HashSet<Flags>
        {
            Flags.DEFEND, Flags.BREACH, Flags.SPOT, Flags.INVESTIGATE, Flags.SEARCH, Flags.CLEAN, Flags.SNIPE,
            Flags.MODIFY, Flags.COOK, Flags.BARRICADE, Flags.TRAPPING, Flags.TREAT, Flags.PATROL, Flags.FIX_POWER
        };

        public Flags Flag { get; private set; }
        /// <summary>
        /// The order as an activity, e.g. "searching", for "X is searching" texts.
        /// </summary>
        public string Gerund { get; private set; }
        public bool ResidentsOnly { get; private set; }
        public bool ReactionOrder { get; private set; }
        /// <summary>
        /// Whether the order's screen rates the assigned survivors' skill in stars.
        /// </summary>
        public bool ShowStars { get; private set; }

        /// <summary>
        /// Weight of each attribute in the skill score, as fractions that should add up to 1.
        /// </summary>
        private readonly Dictionary<Vawg.Flags, float> _vawgWeights = new Dictionary<Vawg.Flags, float>();

        /// <summary>
        /// How much each artifact property adds to an item's bonus for this order (fractions).
        /// </summary>
        public readonly Dictionary<ComponentTemplate.Flags, float> PropertyBonuses = new Dictionary<ComponentTemplate.Flags, float>();

        /// <summary>
        /// Properties an item must all have to give any bonus for this order.
        /// </summary>
        public readonly HashSet<ComponentTemplate.Flags> MandatoryBonuses = new HashSet<ComponentTemplate.Flags>();

        public OrderTemplate(DataRow r, Database db) : base(r, db)
        {
            Flag = (Flags)r.GetEnum(typeof(Flags), "short_name");
            Gerund = r.GetString("gerund", Name.ToLower());
            ResidentsOnly = r.GetBool("residents_only");
            ReactionOrder = r.GetBool("reaction_order");
            ShowStars = r.GetBool("show_stars");
            _vawgWeights.Add(Vawg.Flags.VIGOR, r.GetAsPercent("vigor_weight"));
            _vawgWeights.Add(Vawg.Flags.ACUITY, r.GetAsPercent("acuity_weight"));
            _vawgWeights.Add(Vawg.Flags.WITS, r.GetAsPercent("wits_weight"));
            _vawgWeights.Add(Vawg.Flags.GRIT, r.GetAsPercent("grit_weight"));
            LoadPropertyBonuses(db);
        }

        /// <summary>
        /// Reads this order's rows of order_property_bonuses: property short name, percent and
        /// whether the property is mandatory.
        /// </summary>
        private void LoadPropertyBonuses(Database db)
        {
            if (db == null || !db.DatabaseSummary.Tables.ContainsKey("order_property_bonuses"))
            {
                return;
            }
            var table = new DataTable("order_property_bonuses");
            using (var command = new SQLiteCommand("SELECT * FROM order_property_bonuses WHERE order_id = @id", db.Connection))
            {
                command.Parameters.AddWithValue("@id", Id);
                using (var adapter = new SQLiteDataAdapter(command))
                {
                    adapter.Fill(table);
                }
            }
            foreach (DataRow row in table.Rows)
            {
                var property = (ComponentTemplate.Flags)row.GetEnum(typeof(ComponentTemplate.Flags), "property_short_name");
                PropertyBonuses[property] = row.GetAsPercent("percent");
                if (row.GetBool("mandatory"))
                {
                    MandatoryBonuses.Add(property);
                }
            }
        }

        /// <summary>
        /// Skill from the agent's unmodified attributes and occupation: what the agent could do at
        /// their best.
        /// </summary>
        public float GetIdealPerformance(AgentWorldData agent)
        {
            return Dalrolin.Core.Maths.ClampToPercent(GetWeightedVawg(agent, v => agent.Personal.GetBaseVawg(v)) + GetOccupationShift(agent));
        }

        /// <summary>
        /// Skill from the agent's current attributes, occupation and modifiers, without any
        /// equipment. Each modifier with a bonus for this order adds it (a knowledge modifier of
        /// 20 percent adds 0.2).
        /// </summary>
        public float GetNakedPerformance(AgentWorldData agent)
        {
            float raw = GetWeightedVawg(agent, v => agent.Personal.GetModifiedVawg(v)) + GetOccupationShift(agent);
            raw += agent.Status.Modifiers.GetMods().Where(m => m.HasOrderBonus(Flag)).Sum(m => m.GetOrderBonus(Flag));
            return Dalrolin.Core.Maths.ClampToPercent(raw);
        }

        /// <summary>
        /// The naked skill with the best of the given items: an item bonus of 0.5 closes half the
        /// gap to 1, so 0.4 becomes 0.7.
        /// </summary>
        public float GetBaseWithEquipment(AgentWorldData agent, params ArtifactWorldData[] equipment)
        {
            return GetBaseWithEquipment(agent, (IEnumerable<ArtifactWorldData>)equipment);
        }

        public float GetBaseWithEquipment(AgentWorldData agent, IEnumerable<ArtifactWorldData> equipment)
        {
            float naked = GetNakedPerformance(agent);
            float bonus = GetBestEquipmentBonus(equipment);
            return naked + (1f - naked) * bonus;
        }

        /// <summary>
        /// The largest bonus any of the items gives for this order, 0 with none.
        /// </summary>
        public float GetBestEquipmentBonus(IEnumerable<ArtifactWorldData> equipment)
        {
            if (equipment == null || !EquippedOrders.Contains(Flag))
            {
                return 0f;
            }
            float best = 0f;
            foreach (var item in equipment.Where(i => i != null))
            {
                float bonus;
                if (item.TryGetOrderBonus(this, out bonus) && bonus > best)
                {
                    best = bonus;
                }
            }
            return best;
        }

        private float GetWeightedVawg(AgentWorldData agent, Func<Vawg.Flags, int> value)
        {
            var templates = Singleton<DataManager>.Instance.DataTemplates.AgentTemplateManager;
            float total = 0f;
            foreach (var weight in _vawgWeights)
            {
                var range = templates.GetVawg(weight.Key).MinMax;
                // Each attribute counts as its place within the template range: 3 in 1..5 is 0.5.
                float span = range.Max - range.Min;
                float normalised = span <= 0 ? 1f : (value(weight.Key) - range.Min) / span;
                total += normalised * weight.Value;
            }
            return total;
        }

        private float GetOccupationShift(AgentWorldData agent)
        {
            var occupation = agent.Personal.Occupation;
            if (occupation == null)
            {
                return 0f;
            }
            Bias bias;
            if (!occupation.GetOrderBiases().TryGetValue(this, out bias) || bias == null)
            {
                return 0f;
            }
            switch (bias.Flag)
            {
                case Bias.Flags.POSITIVE:
                    return OccupationBiasShift;
                case Bias.Flags.NEGATIVE:
                    return -OccupationBiasShift;
                default:
                    return 0f;
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
