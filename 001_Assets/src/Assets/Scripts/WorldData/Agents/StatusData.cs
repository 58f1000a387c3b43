using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.Utilities;
using Assets.Scripts.WorldData.Agents.Injuries;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Modifiers;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Player.BalanceOptions;
using Assets.Scripts.WorldData.Templates;
using Assets.Scripts.WorldData.Orders.Combat.Antagonists;
using Assets.Scripts.WorldData.Templates.Agents;
using Assets.Scripts.WorldData.Templates.Agents.Injuries;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using Dalrolin.Core;

namespace Assets.Scripts.WorldData.Agents
{
    /// <summary>
    /// Everything about an agent's current condition: life and death, injuries by body part,
    /// needs (rest, food, hygiene), infection and timed modifiers. The personal make-up lives in
    /// PersonalData.
    /// </summary>
    public class StatusData
    {
        /// <summary>
        /// What an injury update did to one agent.
        /// </summary>
        public class InjuryUpdateResult
        {
            public AgentWorldData Agent { get; private set; }

            /// <summary>
            /// Injuries whose treatment wore off, that healed on their own, that got worse where
            /// they are, and that turned into another injury (with the new one).
            /// </summary>
            public readonly List<Injury> TreatmentsWornOff = new List<Injury>();
            public readonly List<Injury> Healed = new List<Injury>();
            public readonly List<Injury> Worsened = new List<Injury>();
            public readonly Dictionary<Injury, Injury> Progressed = new Dictionary<Injury, Injury>();

            /// <summary>
            /// Set when the injuries killed the agent in this update.
            /// </summary>
            public bool Died { get; internal set; }

            public bool HasChanged
            {
                get { return TreatmentsWornOff.Any() || Healed.Any() || Worsened.Any() || Progressed.Any() || Died; }
            }

            public InjuryUpdateResult(AgentWorldData agent)
            {
                Agent = agent;
            }

            /// <summary>
            /// The update as the diary tells it, one sentence a change.
            /// </summary>
            public override string ToString()
            {
                var name = Agent.Identity.FirstName + "'s ";
                var sb = new StringBuilder();
                foreach (var injury in TreatmentsWornOff)
                    sb.Append("The treatment of " + name + injury.Name.ToLower() + " wore off. ");
                foreach (var injury in Healed)
                    sb.Append(name + injury.Name.ToLower() + " healed. ");
                foreach (var injury in Worsened)
                    sb.Append(name + injury.Name.ToLower() + " got worse (" + injury.CurrentSeverity.Name.ToLower() + "). ");
                foreach (var injury in Progressed)
                    sb.Append(name + injury.Key.Name.ToLower() + " became " + injury.Value.Name.AorAn().ToLower() + ". ");
                if (Died)
                    sb.Append(Agent.Identity.FirstName + " died of " + Agent.HisHerIts() + " injuries. ");
                return sb.ToString();
            }
        }

        /// <summary>
        /// What an hour of the needs' course did to one agent.
        /// </summary>
        public class NeedsUpdateResult
        {
            public AgentWorldData Agent { get; private set; }

            /// <summary>
            /// The agent was put on the rest order, the food item it ate, whether it washed, and
            /// what taking painkillers told (null when it took none).
            /// </summary>
            public bool WentToRest { get; internal set; }
            public ArtifactWorldData Ate { get; internal set; }
            public bool Washed { get; internal set; }
            public string Painkillers { get; internal set; }

            public NeedsUpdateResult(AgentWorldData agent)
            {
                Agent = agent;
            }
        }

        /// <summary>
        /// Below this much rest an agent counts as exhausted.
        /// </summary>
        private const float ExhaustionThreshold = 0.25f;

        private readonly AgentWorldData _agent;
        private readonly AgentTemplateManager _templates;
        private readonly List<Injury> _injuries = new List<Injury>();

        public AgentModifierData Modifiers { get; private set; }
        public Obituary Obituary { get; private set; }

        /// <summary>
        /// Needs run from 0 (none left) to 1 (fully met).
        /// </summary>
        public float Rest { get; set; }
        public float Satiation { get; set; }
        public float Hygiene { get; set; }
        /// <summary>
        /// How far the zombie infection has got, from 0 (none) to 1 (turning).
        /// </summary>
        public float InfectionProgress { get; set; }

        public bool IsDead { get { return Obituary != null; } }
        public bool IsAlive { get { return !IsDead; } }
        public bool IsExhausted { get { return Rest < ExhaustionThreshold; } }

        /// <summary>
        /// An agent is resting while it is assigned to the rest order of its location.
        /// </summary>
        public bool IsResting
        {
            get
            {
                var location = _agent.Place.CurrentLocation;
                return location != null && location.Orders.AllOrders.OfType<Orders.Rest>().Any(o => o.Assigned.Contains(_agent));
            }
        }

        /// <summary>
        /// Every body part, each with the injuries on it (an empty list for an unhurt part).
        /// </summary>
        public Dictionary<BodyPartTemplate, List<Injury>> AllBodyPartsAndInjuries
        {
            get { return _templates.GetBodyPartTemplates().ToDictionary(p => p, p => _injuries.Where(i => i.BodyPart == p).ToList()); }
        }

        public StatusData(AgentWorldData agent, AgentTemplateManager templates)
        {
            _agent = agent;
            _templates = templates;
            Modifiers = new AgentModifierData(agent);
            Rest = 1f;
            Satiation = 1f;
            Hygiene = 1f;
        }

        #region injuries

        public List<Injury> GetInjuries()
        {
            return _injuries.ToList();
        }

        public List<Injury> GetInjuries(InjuryTemplate.Flags flag)
        {
            return _injuries.Where(i => i.Template.Flag == flag).ToList();
        }

        /// <summary>
        /// Health is whole (1) less the reduction of every injury, never below 0.
        /// </summary>
        public float GetHealthAsPercent()
        {
            return Maths.Clamp(1f - _injuries.Sum(i => i.FinalHealthReduction), 0f, 1f);
        }

        /// <summary>
        /// True once the injuries have used up all health or one of them is at the fatal
        /// severity. Killing is left to the caller.
        /// </summary>
        public bool ShouldBeDead()
        {
            return GetHealthAsPercent() <= 0f || _injuries.Any(i => !i.IsTreated && i.CurrentSeverity.Flag == Severity.Flags.FATAL);
        }

        public bool HasTreatableInjuries(IEnumerable<ArtifactWorldData> supplies)
        {
            var supplyList = supplies.ToList();
            return _injuries.Any(i => i.TreatmentPossible(supplyList));
        }

        /// <summary>
        /// An injury of the template on a random body part it can affect. Null when the agent is
        /// dead, no body part fits, or (unless ignoreProtection) worn protection turns it away.
        /// </summary>
        public Injury CauseInjury(InjuryTemplate template, bool ignoreProtection = false)
        {
            var parts = _templates.GetBodyPartTemplates().Where(p => template.CanAffect(p.Category)).ToList();
            return parts.Any() ? AddInjury(template, parts.Random(), null, ignoreProtection) : null;
        }

        /// <summary>
        /// As above, on a body part of the given category.
        /// </summary>
        public Injury CauseInjury(InjuryTemplate template, BodyPartCategory category, bool ignoreProtection = false)
        {
            var parts = _templates.GetBodyPartTemplates().Where(p => p.Category == category).ToList();
            return parts.Any() ? AddInjury(template, parts.Random(), null, ignoreProtection) : null;
        }

        /// <summary>
        /// An injury of the given severity from one of the templates the cause can inflict,
        /// picked by their weights.
        /// </summary>
        public Injury CauseInjury(Severity.Flags severity, ComponentTemplate.Flags cause, bool ignoreProtection = false)
        {
            var candidates = _templates.GetInjuries().Where(i => i.CausedBy.ContainsKey(cause)).ToList();
            if (!candidates.Any()) return null;
            return CauseInjury(candidates.RandomElementByWeight(i => i.CausedBy[cause]), severity, ignoreProtection);
        }

        /// <summary>
        /// An injury of the given severity from one of the templates the antagonist can inflict,
        /// picked by their weights.
        /// </summary>
        public Injury CauseInjury(Severity.Flags severity, Antagonist antagonist, bool ignoreProtection = false)
        {
            var candidates = _templates.GetInjuries().Where(i => i.CausedByAntagonist.ContainsKey(antagonist.Flag)).ToList();
            if (!candidates.Any()) return null;
            return CauseInjury(candidates.RandomElementByWeight(i => i.CausedByAntagonist[antagonist.Flag]), severity, ignoreProtection);
        }

        private Injury CauseInjury(InjuryTemplate template, Severity.Flags severity, bool ignoreProtection)
        {
            var parts = _templates.GetBodyPartTemplates().Where(p => template.CanAffect(p.Category)).ToList();
            return parts.Any() ? AddInjury(template, parts.Random(), _templates.GetSeverity(severity), ignoreProtection) : null;
        }

        private Injury AddInjury(InjuryTemplate template, BodyPartTemplate part, Severity severity, bool ignoreProtection)
        {
            if (IsDead) return null;
            // The best protection worn over the part is the chance that the injury is turned away.
            if (!ignoreProtection)
            {
                float protection = _agent.Inventory.All
                    .Select(a => a.Template.BodyPartAssociation.TryGetValue(part.Category, out var value) ? value : 0f)
                    .DefaultIfEmpty(0f).Max();
                if (Rng.Value < protection) return null;
            }

            var injury = new Injury(template, _agent, part);
            if (severity != null) injury.CurrentSeverity = severity;
            _injuries.Add(injury);
            return injury;
        }

        /// <summary>
        /// The injury has healed (by treatment or on its own).
        /// </summary>
        public void Cure(Injury injury)
        {
            _injuries.Remove(injury);
        }

        public bool RemoveInjury(Injury injury)
        {
            return _injuries.Remove(injury);
        }

        /// <summary>
        /// Removes the injury only when it sits on the given body part.
        /// </summary>
        public bool RemoveInjury(Injury injury, BodyPartTemplate bodyPart)
        {
            return injury.BodyPart == bodyPart && _injuries.Remove(injury);
        }

        /// <summary>
        /// An hour of the injuries' course: a timed treatment may wear off, an untreated injury
        /// may heal on its own, or, once its time is up, get worse or turn into another. Injuries
        /// that are too much kill the agent.
        /// </summary>
        public InjuryUpdateResult UpdateInjuries()
        {
            var result = new InjuryUpdateResult(_agent);
            foreach (var injury in GetInjuries())
            {
                if (injury.TryExpireTreatment(out _))
                    result.TreatmentsWornOff.Add(injury);

                Injury next;
                if (injury.TrySelfHeal())
                    result.Healed.Add(injury);
                else if (injury.TryIncreaseSeverity(out _))
                    result.Worsened.Add(injury);
                else if (injury.TryProgressToNew(out next))
                    result.Progressed.Add(injury, next);
            }
            if (ShouldBeDead())
            {
                Kill(Obituary.Flags.INJURIES);
                result.Died = true;
            }
            return result;
        }

        public void ClearInjuries()
        {
            _injuries.Clear();
        }

        /// <summary>
        /// Gives back an injury from a save, unchecked, as it was saved.
        /// </summary>
        public void RestoreInjury(Injury injury)
        {
            _injuries.Add(injury);
        }

        #endregion injuries

        /// <summary>
        /// The sum of every held modifier's adjustment to the attribute.
        /// </summary>
        public int GetVawgModifier(Vawg.Flags flag)
        {
            return Modifiers.GetMods().Sum(m => m.GetVawgAdjustment(flag));
        }

        /// <summary>
        /// Puts the agent on the rest order of its location. False when it has no location, no
        /// rest order there, or is resting already.
        /// </summary>
        public bool TrySleep()
        {
            var location = _agent.Place.CurrentLocation;
            if (location == null || IsResting) return false;
            var rest = location.Orders.AllOrders.OfType<Orders.Rest>().FirstOrDefault();
            if (rest == null) return false;
            rest.AssignAgent(_agent);
            return true;
        }

        /// <summary>
        /// An hour of the needs' course. Rest, satiation and hygiene fall at their rates times the
        /// status impact (none at 0 or below, the option off). An exhausted agent gets EXHAUSTED and,
        /// unless on a mission, leaves its order here for the rest order; a hungry one eats the most
        /// nourishing food item at its building; a dirty one washes where the building has a
        /// bathroom. An addicted agent now and then takes painkillers from the building's medical
        /// supplies, whatever the impact.
        /// </summary>
        public NeedsUpdateResult UpdateNeeds(float impact, SurvivorStatusRates rates)
        {
            var result = new NeedsUpdateResult(_agent);
            var location = _agent.Place.CurrentLocation;
            var atBuilding = location != null && location.Category == Location.Categories.BUILDING;
            if (impact > 0f)
            {
                Rest = Maths.Clamp(Rest - rates.RestPerHour * impact, 0f, 1f);
                Satiation = Maths.Clamp(Satiation - rates.SatiationPerHour * impact, 0f, 1f);
                Hygiene = Maths.Clamp(Hygiene - rates.HygienePerHour * impact, 0f, 1f);

                if (IsExhausted)
                {
                    if (!Modifiers.HasMod(Modifier.Flags.EXHAUSTED))
                        Modifiers.AssignModifier(Modifier.Flags.EXHAUSTED);
                    if (atBuilding && !IsResting && !location.MissionController.MissionsHere.Any(m => m.Assigned.Contains(_agent)))
                    {
                        location.Orders.TryRemoveAgentFromOrderHere(_agent);
                        result.WentToRest = TrySleep();
                    }
                }
                if (atBuilding && Satiation < rates.HungerThreshold)
                {
                    result.Ate = location.Artifacts.GetArtifactsOfPrimaryCategory(ArtifactCategory.Flags.FOOD, true)
                        .Where(a => a.HasFinalBonus(ArtifactWorldData.FinalBonuses.NUTRITION))
                        .OrderByDescending(a => a.GetFinalBonus(ArtifactWorldData.FinalBonuses.NUTRITION)).FirstOrDefault();
                    if (result.Ate != null)
                    {
                        Satiation = Maths.Clamp(Satiation + result.Ate.GetFinalBonus(ArtifactWorldData.FinalBonuses.NUTRITION), 0f, 1f);
                        result.Ate.Consume(new[] { result.Ate });
                    }
                }
                if (atBuilding && Hygiene < rates.DirtThreshold && location.Hierarchy.Children.Cast<Partition>().Any(p => p.Template.Name == "Bathroom"))
                {
                    Hygiene = 1f;
                    result.Washed = true;
                }
            }
            if (atBuilding && Modifiers.HasMod(Modifier.Flags.ADDICTION) && Rng.Value < rates.PainkillerChancePerHour)
                result.Painkillers = SimpleEventOutcomeCreator.StealPainkillers(location, new[] { _agent });
            return result;
        }

        /// <summary>
        /// While infected the infection runs the course of the infected modifier, which is never
        /// expired with the others: once it has run out the modifier goes and the agent turns.
        /// True when the agent turned.
        /// </summary>
        public bool TryTurn()
        {
            if (IsDead || !Modifiers.HasMod(Modifier.Flags.INFECTED))
                return false;

            var infection = Modifiers.GetMods().First(m => m.Flag == Modifier.Flags.INFECTED);
            InfectionProgress = infection.Duration == null ? 0f
                : Maths.Clamp((float)(Modifiers.GetModDuration(Modifier.Flags.INFECTED).TotalHours / infection.Duration.Value.TotalHours), 0f, 1f);
            if (!Modifiers.HasModExpired(Modifier.Flags.INFECTED))
                return false;

            Modifiers.UnassignModifier(Modifier.Flags.INFECTED);
            Kill(Obituary.Flags.TURNED);
            return true;
        }

        public void Kill(Obituary.Flags cause)
        {
            Kill(new Obituary(cause, _agent));
        }

        /// <summary>
        /// A survivor first leaves the player (and with it its orders and missions); the agent
        /// then moves from the living to the dead of its place. Killing the dead does nothing.
        /// </summary>
        public void Kill(Obituary obituary)
        {
            if (IsDead) return;
            if (_agent.Controller != null)
                _agent.Controller.DeregisterSurvivor(_agent);

            // The place files agents by their state when they are (de)registered, so the agent
            // leaves the living before it dies and rejoins as dead.
            var partition = _agent.Place.CurrentPartition;
            if (partition != null) partition.Agents.DeregisterAgent(_agent);
            Obituary = obituary;
            if (partition != null) partition.Agents.RegisterAgent(_agent);
        }

        public override string ToString()
        {
            if (IsDead) return "DEAD: " + Obituary.Flag;
            return "health " + GetHealthAsPercent().ToString("P0") + ", injuries " + _injuries.Count
                + ", rest " + Rest.ToString("0.00") + ", satiation " + Satiation.ToString("0.00")
                + ", hygiene " + Hygiene.ToString("0.00") + ", infection " + InfectionProgress.ToString("0.00");
        }
    }
}
