/*
 * Tracks one injury on an agent from its start time through treatment, self-healing, worsening
 * severity or turning into a different injury. The state that matters is the active treatment, its
 * application time, the SelfHealed flag and the current severity. IsTreated combines the treatment
 * and SelfHealed, and it gates self-healing, progression and the list of possible treatments. Time
 * checks compare TimeManager.GameWorldTime with StartTime or the treatment time. Cures and
 * replacements go back through Agent.Status, and chance rolls use Rng.Value weighed by the agent's
 * FVigor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Templates.Agents;
using Assets.Scripts.WorldData.Templates.Agents.Injuries;
using Dalrolin.Core;

namespace Assets.Scripts.WorldData.Agents.Injuries
{
	public class Injury : WorldData
	{
		public AgentWorldData Agent { get; private set; }
		public InjuryTemplate Template { get; private set; }
		public bool SelfHealed;
		public string Name { get { return Template.Name; } }
		public string ExtendedName
		{
			get
			{
				if (IsTreated)
					return Template.Name + " (treated)";

				return Template.Name + " (" + CurrentSeverity.Name.ToLower() + ")";
			}
		}
		public DateTime StartTime { get; private set; }
		public BodyPartTemplate BodyPart { get; private set; }
		private DateTime? _treatmentApplied { get; set; }
		public DateTime? TreatmentApplied { get { return _treatmentApplied; } }
		public InjuryTreatment ActiveTreatment { get; private set; }

		public bool IsTreated { get { return ActiveTreatment != null || SelfHealed; } }
		
		private Severity _currentSeverity;
		/// <summary>
		/// Until a severity is assigned, the template's starting severity is reported, and
		/// assigning null falls back to it again.
		/// </summary>
		public Severity CurrentSeverity { get { return _currentSeverity ?? Template.StartingSeverity; } set { _currentSeverity = value; } }
		public float FinalHealthReduction
		{
			get
			{
				// A present treatment scales the severity's reduction by CurePercent, so
				// CurePercent 0.5 with HealthReduction 20 gives 10; a self-healed injury with no
				// treatment keeps the full reduction.
				if (IsTreated && ActiveTreatment != null)
					return ActiveTreatment.CurePercent * CurrentSeverity.HealthReduction;

				return CurrentSeverity.HealthReduction;
			}
		}

		public Injury(InjuryTemplate template, AgentWorldData agent, BodyPartTemplate bodyPart, DateTime? time = null)
		{
			Agent = agent;
			Template = template;
			StartTime = time ?? TimeManager.GameWorldTime;
			BodyPart = bodyPart;
		}

		public void ApplyTreatment(InjuryTreatment treatment)
		{
			ActiveTreatment = treatment;
			_treatmentApplied = TimeManager.GameWorldTime;
			// A CurePercent of 1.0 or more cures the injury at once through the agent's status.
			if (ActiveTreatment.CurePercent >= 1.0f)
				Agent.Status.Cure(this);
		}

		public void ApplyTreatment(ArtifactWorldData treatment)
		{
			ApplyTreatment(FindAssociatedTreatment(treatment));
		}

		/// <summary>
		/// Takes the first template treatment whose component the supply has, and throws if the
		/// template has none or none match, so callers check with TreatmentPossible or
		/// PotentialTreatments first.
		/// </summary>
		private InjuryTreatment FindAssociatedTreatment(ArtifactWorldData supply)
		{
			if (!Template.Treatments.Any())
				throw new Exception("No treatments for this injury - caller must check first");

			var treatment = Template.Treatments.Where(t => supply.HasProperty(t.Component)).FirstOrDefault();

			if (treatment == null)
				throw new Exception("Couldn't find associated treatment; check call, it should be impossible");

			return treatment;
		}
		
		/// <summary>
		/// Puts back a treatment from a save as it was, when it was applied; nothing is cured.
		/// </summary>
		public void RestoreTreatment(InjuryTreatment treatment, DateTime? applied)
		{
			ActiveTreatment = treatment;
			_treatmentApplied = applied;
		}

		public void ForceTreatment()
		{
			SelfHealed = true;
		}

		/// <summary>
		/// Expiry clears only the application time, so ActiveTreatment stays set and IsTreated
		/// stays true; a later call returns false because the time is null. Treatments without an
		/// EffectDuration never expire here.
		/// </summary>
		public bool TryExpireTreatment(out InjuryTreatment expiredTreatment)
		{
			expiredTreatment = null;
			if (ActiveTreatment == null)
				return false;

			if (ActiveTreatment.EffectDuration == null || _treatmentApplied == null)
				return false;

			// _treatmentApplied is set by ApplyTreatment and cleared on expiry, so Value is
			// present here.
			if (!TimeManager.GameWorldTime.HasDurationPassed(_treatmentApplied.Value, ActiveTreatment.EffectDuration.Value))
				return false;

			expiredTreatment = ActiveTreatment;
			_treatmentApplied = null;

			return true;
		}

		public bool TrySelfHeal()
		{
			if (IsTreated)
				return false;

			if (!Template.IsSelfHealing)
				return false;

			if (Template.Duration == null)
				return false;

			if (TimeManager.GameWorldTime.HasDurationPassed(StartTime, Template.Duration.Value))
			{
				SelfHealed = true;
				Agent.Status.Cure(this);
				return true;
			}

			// Only begin attempting after the first quarter of healing time.
			double quarterHealHours = 0.25 * Template.Duration.Value.TotalHours;

			var quarterTime = StartTime + TimeSpan.FromHours(quarterHealHours);
			var fullTime = StartTime + Template.Duration.Value;
			var durationMultiplier = 1.0f - Agent.Personal.FVigor;
			var offset = TimeSpan.FromHours((fullTime - quarterTime).TotalHours * durationMultiplier);
			quarterTime += offset;
			if (TimeManager.GameWorldTime < quarterTime)
				return false;

			// Once attempts have started, each call heals only when Rng.Value is at most 0.1.
			if (Rng.Value > 0.1f)
				return false;

			SelfHealed = true;
			Agent.Status.Cure(this);
			return true;
		}

		private bool CanProgress()
		{
			if (IsTreated)
				return false;

			if (Template.Duration == null)
				return false;

			if (!TimeManager.GameWorldTime.HasDurationPassed(StartTime, Template.Duration.Value))
				return false;

			if (!Template.Progressions.Any())
				return false;

			// Likelihood of progression dependent on current vigor.
			float progressionThreshold = (1.0f - Agent.Personal.FVigor).Clamp(0.01f, 0.9f);
			return (Rng.Value < progressionThreshold);
		}

		public bool TryIncreaseSeverity(out Severity.Flags? newSeverity)
		{
			newSeverity = null;

			if (!CanProgress())
				return false;
			
			// A weighted pick of the template itself worsens this injury in place. Any other pick
			// returns false here and is left to TryProgressToNew, which rolls CanProgress and the
			// pick again on its own.
			if (Template.Progressions.RandomElementByWeight(x => x.Value).Key == Template)
			{
				CurrentSeverity = GetNextSeverity();
				newSeverity = CurrentSeverity.Flag;
				return true;
			}

			return false;
		}
		
		public void ForceIncreaseSeverity()
		{
			CurrentSeverity = GetNextSeverity();
		}

		public bool TryProgressToNew(out Injury newInjury)
		{
			newInjury = null;

			if (!CanProgress())
				return false;

			var newTemplate = Template.Progressions.RandomElementByWeight(x => x.Value).Key;
			
			if (newTemplate == Template)
				return false;
			
			// The replacement is created before this injury is removed, so if creation returns
			// null this injury stays.
			newInjury = Agent.Status.CauseInjury(newTemplate, false);

			if (newInjury == null)
				return false;

			Agent.Status.RemoveInjury(this);
			return true;
		}
		
		Severity GetNextSeverity()
		{
			if (CurrentSeverity.Flag == Severity.Flags.FATAL)
				return CurrentSeverity;

			// The next severity is the flag one integer value higher; FATAL maps to itself, so
			// repeated forcing stops there.
			var newSeverity = (Severity.Flags) ((int)CurrentSeverity.Flag + 1);
			return Agent.Controller.CurrentSector.Scenario.Data.AgentTemplateManager.GetSeverity(newSeverity);
		}

		public IEnumerable<ArtifactWorldData> PotentialTreatments(IEnumerable<ArtifactWorldData> supplies)
		{
			if (IsTreated || !Template.Treatments.Any())
				return new List<ArtifactWorldData>();

			// Pairs each supply with each of its properties and keeps supplies whose property
			// matches a treatment component; a supply with two matching properties appears twice.
			return supplies.SelectMany(supply => supply.GetAllProperties(), ((supply, component) => new {supply, component}))
				.Where(a => Template.Treatments.Any(t => t.Component == a.component)).Select(a => a.supply).ToList();
		}

		public bool TreatmentPossible(IEnumerable<ArtifactWorldData> supplies)
		{
			return PotentialTreatments(supplies).Any();
		}
	}
}
