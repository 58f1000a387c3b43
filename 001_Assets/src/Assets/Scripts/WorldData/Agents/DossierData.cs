/*
 * Builds a readable profile of one agent from its identity, personal stats and inventory: name,
 * age, occupation, a prose bio, equipped items and skill scores limited to a fixed set of order
 * types. GetBio assembles sentences from demographic names, an optional prejudice line and a
 * closing sentence about high attribute values. That closing phrase is built once by SetVawgString
 * and cached, so later bios reuse the same adjectives. ToString stacks name, age, occupation and
 * bio on separate lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.Utilities;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Templates.Agents;

namespace Assets.Scripts.WorldData.Agents
{
    public class DossierData
    {
        private readonly AgentWorldData _agent;
        /// <summary>
        /// Null until the first GetBio call fills it. When several attributes qualify, each one's
        /// adjective is picked at random, so caching keeps repeated bios identical for the life of
        /// this object.
        /// </summary>
        private string _vawgStatement;
        public DossierData(AgentWorldData agent)
        {
            _agent = agent;
        }

        public string GetName()
        {
            return _agent.Identity.FullName;
        }

        public string GetAge()
        {
            return _agent.Personal.Age.ToString();
        }

        public string GetOccupation()
        {
            return _agent.Personal.Occupation.Name;
        }

        public string GetBio()
        {
            var b = new StringBuilder();
            // The first sentence comes entirely from demographic template names: the occupation
            // name goes through AorAn and is then lowercased, and the pronoun is capitalised to
            // open the second clause.
            b.AppendLineFormat("{0} was {1}. {2} is {3}, {4}, {5} and has {6}. ", _agent.Identity.FullName,
                _agent.Personal.Occupation.Name.AorAn(true).ToLower(), _agent.HeSheIt(false).Capitalise(),
                _agent.Personal.AgeGroup.Name.ToLower(), _agent.Personal.Wealth.Name.ToLower(),
                _agent.Personal.Sexuality.Name.ToLower(), _agent.Personal.Education.Name.ToLower());

            // Next: Prejudice
            if (_agent.Personal.Prejudice != null)
                b.AppendFormat("{0} {1}. ",
                    _agent.HeSheIt(false).Capitalise(),
                    _agent.Personal.Prejudice.GetText(_agent, _agent.Controller.Survivors).FirstCharacterToLowerCase());

            // Lazily built here rather than in the constructor, so the agent's attributes are read
            // at the first bio request.
            if (_vawgStatement == null) SetVawgString();
            // Next: VAWG flags
            b.AppendFormat(_agent.HeSheIt(false).Capitalise() + " " + _vawgStatement + ". ");
            return b.ToString();
        }

        public ArtifactWorldData GetPrimaryItem()
        {
            return _agent.Inventory.Primary;
        }

        public ArtifactWorldData GetSecondaryItem()
        {
            return _agent.Inventory.Secondary;
        }

        private void SetVawgString()
        {
            // Only attributes with a base value of 3 or more count; for example, VIGOR 4 and WITS
            // 2 leave just VIGOR. The query is deferred, so Any, Count and First below each run it
            // again.
            var vawgFlags = _agent.Personal.GetBaseVawg().Where(v => v.Value >= 3).Select(v => v.Key);
            // Three cases: no flags gives the fixed phrase; one flag lists both of its adjectives,
            // e.g. VIGOR alone gives "is" with "fit" and "strong" joined; several flags take one
            // random adjective each, e.g. VIGOR and WITS might give "fit" and "capable".
            if (!vawgFlags.Any())
                _vawgStatement = "has no notable physical or mental attributes";
            else if (vawgFlags.Count() == 1)
                _vawgStatement = "is " + _vawgAdjectives[vawgFlags.First()].JoinAsString(",", "and", true, true);
            else
            {
                var adjectives = vawgFlags.Select(flag => _vawgAdjectives[flag].Random()).ToList();
                _vawgStatement = "is " + adjectives.JoinAsString(",", "and", true, true);
            }
        }

        public Dictionary<string, float> GetIdealSkills()
        {
            // Keys become order names, so ToDictionary throws if two visible orders share a name;
            // only orders whose flag is in VisibleOrders survive the filter.
            return _agent.Personal.GetIdealSkillScores().Where(o => VisibleOrders.Contains(o.Key.Flag))
                .ToDictionary(x => x.Key.Name, x => x.Value);
        }

        public Dictionary<string, float> GetActualSkills()
        {
            return _agent.Personal.GetActualSkillScores().Where(o => VisibleOrders.Contains(o.Key.Flag))
                .ToDictionary(x => x.Key.Name, x => x.Value);
        }

        public override string ToString()
        {
            var b = new StringBuilder();
            b.AppendLine(GetName());
            b.AppendLine(GetAge());
            b.AppendLine(GetOccupation());
            b.AppendLine(GetBio());
            return b.ToString();
        }

        /// <summary>
        /// The order types whose skill scores a dossier exposes; orders outside this set are left
        /// out of both skill dictionaries.
        /// </summary>
        public static readonly HashSet<OrderTemplate.Flags> VisibleOrders = new HashSet<OrderTemplate.Flags>
        {
            OrderTemplate.Flags.BARRICADE,
            OrderTemplate.Flags.BREACH,
            OrderTemplate.Flags.CLEAN,
            OrderTemplate.Flags.COOK,
            OrderTemplate.Flags.DEFEND,
            OrderTemplate.Flags.INVESTIGATE,
            OrderTemplate.Flags.PATROL,
            OrderTemplate.Flags.SPOT,
            OrderTemplate.Flags.SNIPE,
            OrderTemplate.Flags.TREAT,
            OrderTemplate.Flags.TRAPPING,
            OrderTemplate.Flags.SEARCH,
            OrderTemplate.Flags.MODIFY
        };

        /// <summary>
        /// Two adjectives per attribute. A qualifying flag missing from this table makes the lookup
        /// in SetVawgString throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<Vawg.Flags, string[]> _vawgAdjectives =
            new Dictionary
                <Vawg.Flags, string[]>
                {
                    {Vawg.Flags.VIGOR, new[] {"fit", "strong"}},
                    {Vawg.Flags.ACUITY, new[] {"perceptive", "focused"}},
                    {Vawg.Flags.WITS, new[] {"smart", "capable"}},
                    {Vawg.Flags.GRIT, new[] {"experienced", "stable"}}
                };
    }
}
