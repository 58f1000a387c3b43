using System.Collections.Generic;
using System.Data;
using System.Linq;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Templates.Agents.Demographics;
using Assets.Scripts.WorldData.Templates.Misc;
using Assets.Scripts.WorldData.Templates.Places;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Templates.Agents
{
    /// <summary>
    /// A survivor's former job: it biases the attributes and order skills, may narrow the
    /// demographics of who holds it, and gives a bonus at some kinds of place. Core occupations
    /// come from the content database; custom ones are edited copies of them. Only occupations
    /// that events look for carry a flag other than NONE.
    /// </summary>
    public class Occupation : DataTemplate
    {
        public enum Flags { NONE, LIBRARIAN, PRIEST, SOLDIER }

        public Flags Flag { get; private set; }
        public string PluralName { get; set; }

        /// <summary>
        /// Custom copies can be edited and saved; the core occupations can't.
        /// </summary>
        public bool IsModifiable { get; private set; }
        public string CustomSourceFile { get; set; }
        public bool IsCustom { get { return CustomSourceFile != null; } }
        public Dictionary<string, string> CustomSpecialFlags = new Dictionary<string, string>();

        /// <summary>
        /// A core occupation is always available; a custom one unless it was switched off.
        /// </summary>
        public bool IsGloballyAvailable
        {
            get
            {
                return !IsCustom || !CustomSpecialFlags.ContainsKey(AgentWorldData.GlobalAvailabilityKey)
                    || CustomSpecialFlags[AgentWorldData.GlobalAvailabilityKey] == AgentWorldData.GlobalAvailabilityOptionOn;
            }
        }

        private Dictionary<Vawg.Flags, Bias> _vawgBiases = new Dictionary<Vawg.Flags, Bias>();
        private Dictionary<OrderTemplate, Bias> _orderBiases = new Dictionary<OrderTemplate, Bias>();
        private HashSet<Demographic> _demographicRestrictions = new HashSet<Demographic>();
        private HashSet<PlaceTemplate> _bonusPlaces = new HashSet<PlaceTemplate>();

        public Occupation(DataRow r, Database db) : base(r, db)
        {
            Flag = (Flags) r.GetEnum(typeof(Flags), "flag");
            PluralName = r.GetString("plural_name");
        }

        // For deep copies
        private Occupation()
        {
        }

        public void RegisterVawgBias(Vawg.Flags vawg, Bias bias)
        {
            _vawgBiases[vawg] = bias;
        }

        public void RegisterOrderBias(OrderTemplate order, Bias bias)
        {
            _orderBiases[order] = bias;
        }

        public void RegisterDemographicRestriction(Demographic demographic)
        {
            _demographicRestrictions.Add(demographic);
        }

        public void RegisterBonusPlace(PlaceTemplate place)
        {
            _bonusPlaces.Add(place);
        }

        public Bias GetVawgBias(Vawg.Flags vawg)
        {
            return _vawgBiases[vawg];
        }

        public Bias GetOrderBias(OrderTemplate order)
        {
            return _orderBiases[order];
        }

        /// <summary>
        /// A copy, so changes to it don't reach the occupation.
        /// </summary>
        public Dictionary<OrderTemplate, Bias> GetOrderBiases()
        {
            return _orderBiases.ToDictionary(x => x.Key, x => x.Value);
        }

        /// <summary>
        /// The demographics of type T that holders of this occupation are restricted to; empty
        /// when the occupation allows them all.
        /// </summary>
        public List<T> GetDemographicRestrictions<T>() where T : Demographic
        {
            return _demographicRestrictions.OfType<T>().ToList();
        }

        public bool HasBonusHere(Location location)
        {
            return location != null && _bonusPlaces.Contains(location.Template);
        }

        public void CustomiseOrderBias(OrderTemplate order, Bias bias)
        {
            _orderBiases[order] = bias;
        }

        public void SetCustomOccupationGlobalOn()
        {
            CustomSpecialFlags[AgentWorldData.GlobalAvailabilityKey] = AgentWorldData.GlobalAvailabilityOptionOn;
        }

        public void SetCustomOccupationGlobalOff()
        {
            CustomSpecialFlags[AgentWorldData.GlobalAvailabilityKey] = AgentWorldData.GlobalAvailabilityOptionOff;
        }

        /// <summary>
        /// An editable copy with its own bias tables, not yet tied to any custom pack file.
        /// </summary>
        public Occupation CloneForCustom()
        {
            var clone = (Occupation) MemberwiseClone();
            clone.IsModifiable = true;
            clone.CustomSourceFile = null;
            clone.CustomSpecialFlags = CustomSpecialFlags.ToDictionary(x => x.Key, x => x.Value);
            clone._vawgBiases = _vawgBiases.ToDictionary(x => x.Key, x => x.Value);
            clone._orderBiases = _orderBiases.ToDictionary(x => x.Key, x => x.Value);
            clone._demographicRestrictions = new HashSet<Demographic>(_demographicRestrictions);
            clone._bonusPlaces = new HashSet<PlaceTemplate>(_bonusPlaces);
            return clone;
        }
    }
}
