/*
 * Holds an agent's personal traits: six demographics, occupation, prejudice, rumour memories and
 * four Vawg base values, and turns them into derived views. Vawg reads add the agent's status
 * modifier to the stored base value and clamp the sum to the range from the Vawg template manager
 * passed to the constructor. Skill scores come from an order template manager that is looked up
 * again on every call, taken from the loaded domain, the current sector's scenario, or global
 * data. Portrait flags are built once from the demographics that influence portraits and then
 * kept, so demographics should be set before the first read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Extensions;
using Assets.Scripts.Managers;
using Assets.Scripts.Utilities;
using Assets.Scripts.WorldData.Modifiers;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Templates;
using Assets.Scripts.WorldData.Templates.Agents;
using Assets.Scripts.WorldData.Templates.Agents.Demographics;
using Assets.Scripts.WorldData.Templates.Agents.Rumours;
using Assets.Scripts.WorldData.Timelogs;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;


namespace Assets.Scripts.WorldData.Agents
{
    /// <summary>
    /// This class encapsulates everything that makes an agent's personality unique.
    /// It separates out the personal details (e.g. an agent's demographics, attributes, prejudices and rumours)
    /// from the agent's status, which is concerned with everything else about the agent
    /// (such as their modifiers and current situation).
    /// </summary>

    public class PersonalData
    {
        public int Age { get; set; }

        private readonly AgentWorldData _agent;
        public DossierData Dossier;
        private AgeDemographic _ageGroup;
        public AgeDemographic AgeGroup
        {
            get { return _ageGroup; }
            set
            {
                _ageGroup = value;
                // A null group keeps the previous Age; any other value draws a fresh Age from the
                // group's flag on every assignment, so reassigning the same group can change Age.
                if (_ageGroup != null)
                    Age = AgeDemographic.GenerateAge(value.Flag);
            }
        }
        public Occupation Occupation { get; set; }
        public WealthDemographic Wealth { get; set; }
        public SexualityDemographic Sexuality { get; set; }
        public AppearanceDemographic Appearance { get; set; }
        public EducationDemographic Education { get; set; }
        public GenderDemographic Gender { get; set; }
        public HashSet<Demographic> Demographics
        {
            get
            {
                // A new set is built on each read, so edits to it change nothing here; unset
                // demographics collapse into a single null entry.
                return new HashSet<Demographic>
                {
                    AgeGroup,
                    Wealth,
                    Sexuality,
                    Appearance,
                    Education,
                    Gender
                };
            }
        }
        private List<string> _portraitDemographics;
        public List<string> PortraitDemographics
        {
            get
            {
                // The list is computed once and kept; each read returns a copy, so callers cannot
                // alter the stored list.
                if (_portraitDemographics != null) return _portraitDemographics.ToList();
                if (Demographics.Any(d => d == null))
                    throw new Exception("Can't get portrait demographic flags - demographics haven't been initialised");
                _portraitDemographics = new List<string>();
                // Ordering by the numeric category value fixes the flag order and therefore the
                // prefix string. Only appearance, gender and age group are handled; any other
                // portrait-influencing category throws.
                foreach (var p in Demographics.Where(d => d.InfluencesPortrait).OrderBy(d => (int) d.Category).ToList())
                {
                    switch (p.Category)
                    {
                        case Demographic.Categories.APPEARANCE:
                            _portraitDemographics.Add((p as AppearanceDemographic).Flag.ToString());
                            break;
                        case Demographic.Categories.GENDER:
                            _portraitDemographics.Add((p as GenderDemographic).Flag.ToString());
                            break;
                        case Demographic.Categories.AGE_GROUP:
                            _portraitDemographics.Add((p as AgeDemographic).Flag.ToString());
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                return _portraitDemographics.ToList();
            }
        }
        /// <summary>
        /// For example, flags A, B and C give the prefix "A.B.C".
        /// </summary>
        public string PortraitPrefix { get { return PortraitDemographics.JoinAsString("."); } }
        public Prejudice Prejudice { get; set; }
        public HashSet<AgentWorldData> PrejudiceAgainst
        {
            get
            {
                // A forced target overrides the prejudice rule completely and becomes the only
                // target.
                if (ForcedPrejudice != null) return new HashSet<AgentWorldData> {ForcedPrejudice};
                // Targets are chosen from the survivors of the agent's controller; with no
                // prejudice the result is an empty set.
                return Prejudice != null ? Prejudice.GetTargetsOfPrejudice(_agent.Controller.Survivors) : new HashSet<AgentWorldData>();
            }
        }

        public AgentWorldData ForcedPrejudice;
        private readonly AgentTemplateManager _vawgTemplates;
        private OrderTemplateManager OrderTemplates
        {
            get
            {
                // Lookup order: the loaded domain's active sector scenario, then the scenario of
                // the sector that is the parent of the agent's current location, then the global
                // data templates.
                if (DomainGameEntity.IsDomainLoaded)
                    return DomainGameEntity.CurrentModel.ActiveSector.Scenario.Data.OrderTemplateManager;
                return _agent.Place.CurrentLocation != null
                    ? (_agent.Place.CurrentLocation.Hierarchy.Parent as Sector).Scenario.Data.OrderTemplateManager
                    : DataManager.Instance.DataTemplates.OrderTemplateManager;
            }
        }

        /// <summary>
        /// Keyed by rumour runtime type, so an agent holds at most one rumour of each type; values
        /// pair the rumour text with when it was learned.
        /// </summary>
        public Dictionary<Type, ExtTimeStamp<string>> RumourHistory = new Dictionary<Type, ExtTimeStamp<string>>();
        public List<string> RumoursByRecency
        {
            get
            {
                // Newest first: entries are sorted by timestamp descending and only the text is
                // kept.
                return RumourHistory.Any()
                    ? RumourHistory.Values.Select(r => new { r, text = r.Association }).OrderByDescending(a => a.r.Timestamp).Select(a => a.text).ToList()
                    : new List<string>();
            }
        }

        /// <summary>
        /// Each of the four flags starts at 1; these starting values are not clamped against the
        /// template ranges.
        /// </summary>
        private readonly Dictionary<Vawg.Flags, int> _baseVawgByFlag = new Dictionary<Vawg.Flags, int>
        {
            { Vawg.Flags.VIGOR, 1 },
            { Vawg.Flags.ACUITY, 1 },
            { Vawg.Flags.WITS, 1 },
            { Vawg.Flags.GRIT, 1 },
        };
        public int Vigor { get { return GetModifiedVawg(Vawg.Flags.VIGOR); } }
        public int Acuity { get { return GetModifiedVawg(Vawg.Flags.ACUITY); } }
        public int Wits { get { return GetModifiedVawg(Vawg.Flags.WITS); } }
        public int Grit { get { return GetModifiedVawg(Vawg.Flags.GRIT); } }
        /// <summary>
        /// Normalised value: for example, a modified value of 6 against a template maximum of 10
        /// gives 0.6.
        /// </summary>
        public float FVigor { get { return GetModifiedVawg(Vawg.Flags.VIGOR)/(float)_vawgTemplates.GetVawg(Vawg.Flags.VIGOR).MinMax.Max; } }
        public float FAcuity { get { return GetModifiedVawg(Vawg.Flags.ACUITY) / (float)_vawgTemplates.GetVawg(Vawg.Flags.ACUITY).MinMax.Max; } }
        public float FWits { get { return GetModifiedVawg(Vawg.Flags.WITS) / (float)_vawgTemplates.GetVawg(Vawg.Flags.WITS).MinMax.Max; } }
        public float FGrit { get { return GetModifiedVawg(Vawg.Flags.GRIT) / (float)_vawgTemplates.GetVawg(Vawg.Flags.GRIT).MinMax.Max; } }

        public PersonalData(AgentWorldData agent, AgentTemplateManager vawgTemplates)
        {
            _agent = agent;
            // The dossier is created together with this object and refers to the same agent.
            Dossier = new DossierData(_agent);
            _vawgTemplates = vawgTemplates;
        }

        public void ApplyNewRumour(Rumour r, DateTime? time = null)
        {
            var t = r.GetType();
            // A second rumour of an already recorded type is rejected with an exception rather
            // than replacing the first.
            if (RumourHistory.ContainsKey(t)) throw new Exception("Agent already has this rumour type");
            RumourHistory.Add(t, new ExtTimeStamp<string>(r.GetDynamicString(), time ?? TimeManager.GameWorldTime));
            // The modifier receives the caller's time as given, which can be null even though the
            // history entry then uses the current game time.
            _agent.Status.Modifiers.AssignModifier(Modifier.Flags.RUMOUR_MEMORY, time);
        }

        public void SideloadRumour(string type, string text, DateTime timestamp)
        {
            // The name must be one Type.GetType can resolve; unlike ApplyNewRumour this records
            // the entry without assigning a rumour memory modifier.
            var t = Type.GetType(type);
            if (t == null) throw new Exception("Couldn't parse rumour type from " + type);
            if (RumourHistory.ContainsKey(t)) throw new Exception("Agent already has this rumour type");
            RumourHistory.Add(t, new ExtTimeStamp<string>(text, timestamp));
        }

        public void SetGender(GenderDemographic g) { Gender = g; }

        /// <summary>
        /// Clamped to the template range: if the range were 1 to 10, setting 12 stores 10.
        /// </summary>
        public void SetBaseVawg(Vawg.Flags vawg, int val) { _baseVawgByFlag[vawg] = (int)_vawgTemplates.GetVawg(vawg).MinMax.Clamp(val); }
        /// <summary>
        /// Adjusting goes through SetBaseVawg, so the result is clamped too; a flag with no entry
        /// in the base table throws.
        /// </summary>
        public void AdjustBaseVawg(Vawg.Flags vawg, int adj) { SetBaseVawg(vawg, _baseVawgByFlag[vawg] + adj); }
        public int GetBaseVawg(Vawg.Flags vawg) { return _baseVawgByFlag[vawg]; }
        /// <summary>
        /// The base value stays stored apart from modifiers: if the base were 4 and the status
        /// modifier +3 with a maximum of 6, this returns 6 and the base stays 4.
        /// </summary>
        public int GetModifiedVawg(Vawg.Flags vawg) { return (int)_vawgTemplates.GetVawg(vawg).MinMax.Clamp(_baseVawgByFlag[vawg] + _agent.Status.GetVawgModifier(vawg)); }
        /// <summary>
        /// Returns a copy, so changing it does not affect stored values.
        /// </summary>
        public Dictionary<Vawg.Flags, int> GetBaseVawg() { return _baseVawgByFlag.ToDictionary(x => x.Key, x => x.Value); }

        public Dictionary<OrderTemplate, float> GetIdealSkillScores()
        {
            // One entry per template; ideal and actual scores use the same templates, which lets
            // ToString look up one by the other's keys.
            return OrderTemplates.GetAllTemplates().Cast<OrderTemplate>().ToDictionary(o => o, o => o.GetIdealPerformance(_agent));
        }
        public Dictionary<OrderTemplate, float> GetActualSkillScores()
        {
            return OrderTemplates.GetAllTemplates().Cast<OrderTemplate>().ToDictionary(o => o, o => o.GetNakedPerformance(_agent));
        }
        public float GetIdealSkillScore(OrderTemplate.Flags order)
        {
            return OrderTemplates.GetOrderTemplate(order).GetIdealPerformance(_agent);
        }
        public float GetActualSkillScore(OrderTemplate.Flags order)
        {
            return OrderTemplates.GetOrderTemplate(order).GetNakedPerformance(_agent);
        }

        public override string ToString()
        {
            // Every demographic and Occupation must be set, or building this string fails.
            var s = Gender.Flag
                + "; " + Occupation.Name
                + "; v-a-w-g = " + Vigor + "-" + Acuity + "-" + Wits + "-" + Grit
                + "; " + AgeGroup.Flag
                + "; " + Wealth.Flag
                + "; " + Sexuality.Flag
                + "; " + Appearance.Flag
                + "; " + Education.Flag;

            // The prejudice section is added only when a prejudice rule is set; a forced target
            // alone does not trigger it.
            if (_agent.Personal.Prejudice != null)
            {
                s += " Prejudice against: " + Prejudice.TargetDemographic.Name + " - " + PrejudiceAgainst.FullNames(true) + " - *" + Prejudice.GetText(_agent, _agent.Controller.Survivors) + "*";
            }

            // Each template line shows the ideal score followed by the actual score for the same
            // template.
            var ideal = GetIdealSkillScores();
            var scores = GetActualSkillScores();
            foreach (var a in ideal)
                s += "\n" + a.Key.Flag + ": " + a.Value + " (actual: " + scores[a.Key] + ")";

            s += "\nDOSSIER DATA: " + Dossier;
            s += "\nPORTRAIT PREFIX: " + PortraitPrefix;
            return s;
        }
    }
}
