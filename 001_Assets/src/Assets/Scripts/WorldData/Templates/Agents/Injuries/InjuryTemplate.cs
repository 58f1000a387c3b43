using System;
using System.Collections.Generic;
using System.Data;
using Assets.Scripts.WorldData.Orders.Combat.Antagonists;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Templates.Agents.Injuries
{
    /// <summary>
    /// A kind of injury: how it starts, how long it takes to heal or worsen, what it can turn
    /// into, what treats it and what causes it. Injuries without special handling use NONE.
    /// </summary>
    public class InjuryTemplate : DataTemplate
    {
        public enum Flags { NONE, LACERATIONS, CONCUSSION, GUNSHOT_WOUND, AMPUTATED_LIMB }

        /// <summary>
        /// How an injury is shown when a fight is replayed.
        /// </summary>
        public enum CinematicEffects { BITE, TEARING, BREAKING_BONES }

        public Flags Flag { get; private set; }
        public string PluralName { get; private set; }
        public Severity StartingSeverity { get; private set; }
        public bool IsSelfHealing { get; private set; }
        /// <summary>
        /// Time to heal on its own, and after which an untreated injury may progress; null for an
        /// injury that does neither.
        /// </summary>
        public TimeSpan? Duration { get; private set; }
        public string GetUntreatedTooltip { get; private set; }
        public CinematicEffects CinematicEffect { get; private set; }

        public readonly List<InjuryTreatment> Treatments = new List<InjuryTreatment>();
        /// <summary>
        /// What the injury may progress to, by weight; itself means worsening in place.
        /// </summary>
        public readonly Dictionary<InjuryTemplate, int> Progressions = new Dictionary<InjuryTemplate, int>();
        public readonly Dictionary<ComponentTemplate.Flags, int> CausedBy = new Dictionary<ComponentTemplate.Flags, int>();
        public readonly Dictionary<Antagonist.Flags, int> CausedByAntagonist = new Dictionary<Antagonist.Flags, int>();
        private readonly HashSet<BodyPartCategory> _bodyPartCategories = new HashSet<BodyPartCategory>();

        public InjuryTemplate(DataRow r, Database db, Severity startingSeverity) : base(r, db)
        {
            Flag = (Flags) r.GetEnum(typeof(Flags), "flag");
            PluralName = r.GetString("plural_name");
            StartingSeverity = startingSeverity;
            IsSelfHealing = r.GetBool("self_healing");
            var hours = r.GetString("duration_hours");
            Duration = string.IsNullOrEmpty(hours) ? (TimeSpan?) null : TimeSpan.FromHours(r.GetInt32("duration_hours"));
            GetUntreatedTooltip = r.GetString("untreated_tooltip", string.Empty);
            CinematicEffect = (CinematicEffects) r.GetEnum(typeof(CinematicEffects), "cinematic_effect");
        }

        /// <summary>
        /// An injury with no body part categories registered can affect any part.
        /// </summary>
        public bool CanAffect(BodyPartCategory category)
        {
            return _bodyPartCategories.Count == 0 || _bodyPartCategories.Contains(category);
        }

        public void RegisterBodyPartCategory(BodyPartCategory category)
        {
            _bodyPartCategories.Add(category);
        }

        public void RegisterTreatment(InjuryTreatment treatment)
        {
            Treatments.Add(treatment);
        }

        public void RegisterProgression(InjuryTemplate template, int weight)
        {
            Progressions.Add(template, weight);
        }

        public void RegisterCause(ComponentTemplate.Flags component, int weight)
        {
            CausedBy.Add(component, weight);
        }

        public void RegisterCause(Antagonist.Flags antagonist, int weight)
        {
            CausedByAntagonist.Add(antagonist, weight);
        }
    }
}
