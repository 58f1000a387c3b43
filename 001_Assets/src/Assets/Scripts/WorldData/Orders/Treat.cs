/*
 * Runs a treatment order at a location, where the assigned survivor with the best treatment skill
 * treats living, injured agents using the medical supplies that are visible there. Execute walks
 * the treatable patients one at a time, rolls a challenge for each group of a patient's injuries
 * and either applies one supply or spends supplies without effect. Results collect in the
 * per-doctor injury logs and the used-supply set. Report turns that shared state into a diary
 * entry, so it must follow Execute. ResetOrEnd then clears the state and removes the order once
 * nobody here is treatable.
 */
using Assets.Scripts.WorldData.Templates.Agents.Injuries;
using Assets.Scripts.WorldData.Templates.Artifacts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Agents.Injuries;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Places;
using Dalrolin.Unity;
using Assets.Scripts.Utilities;
using Dalrolin.Core;

namespace Assets.Scripts.WorldData.Orders
{
    public class Treat : Order
    {
        public Treat(OrderTemplate template, Location loc)
            : base(template, loc)
        {
        }
        /// <summary>
        /// Set during DoTreatHere and read by Report, then cleared to null in ResetOrEnd.
        /// </summary>
        public AgentWorldData Doctor;
        /// <summary>
        /// Optional patient to treat first; ResetOrEnd and DoTreatHere set it back to null when the
        /// agent is dead or no longer treatable here.
        /// </summary>
        public AgentWorldData PriorityAgent { get; set; }
        /// <summary>
        /// Adds one check to the base conditions: at least one agent here must be treatable,
        /// otherwise it sets the reason shown to the player.
        /// </summary>
        public override bool IsAvailable()
        {
            if (!base.IsAvailable())
                return false;


            if (!TreatableAgentsHere().Any())
            {
                WhyUnavailable = "Either no survivors are injured, or their injuries cannot be treated by the available medical supplies";
                return false;
            }
            return true;
        }
        /// <summary>
        /// Rebuilt on every call from the live location state, so its result changes as supplies
        /// are destroyed, injuries are treated and patients are marked seen.
        /// </summary>
        public List<AgentWorldData> TreatableAgentsHere()
        {
            var agents = Location.Agents.AgentsHere.Living();
            // An agent qualifies only if it is living, has not been seen in this execution, and
            // has an injury treatable by a visible medical artifact at this location; concealed
            // supplies never count.
            var available = agents.Where(agent => !SeenPatients.Contains(agent)
                && agent.Status.HasTreatableInjuries(Location.Artifacts.ArtifactsOfCategory(ArtifactCategory.Flags.MEDICAL).Where(a=>a.Concealment.Flag == ConcealmentState.Flags.VISIBLE)))
                .ToList();
            return available;
        }
        /// <summary>
        /// Keyed by the doctor, not the patient; each Injury carries its own Agent, which Report
        /// uses to find who was treated.
        /// </summary>
        public Dictionary<AgentWorldData, List<Injury>> TreatedInjuries = new Dictionary<AgentWorldData, List<Injury>>();
        public Dictionary<AgentWorldData, List<Injury>> UnTreatedInjuries = new Dictionary<AgentWorldData, List<Injury>>();
        public HashSet<ArtifactWorldData> UsedSupplies = new HashSet<ArtifactWorldData>();
        /// <summary>
        /// Copied so that removing them here doesn't remove them during the execution period
        /// </summary>
        public HashSet<AgentWorldData> UnseenPatients = new HashSet<AgentWorldData>();
        /// <summary>
        /// TreatableAgentsHere excludes these agents, so marking a patient here stops it being
        /// picked again in the same execution.
        /// </summary>
        public HashSet<AgentWorldData> SeenPatients = new HashSet<AgentWorldData>();
        public override void Execute()
        {
            DoTreatHere();
        }
        /// <summary>
        /// Loops over patients, taking one from UnseenPatients on each pass, and caps the work at
        /// 100 passes before throwing.
        /// </summary>
        public void DoTreatHere()
        {
            int sanity = 100;
            var treatableHere = TreatableAgentsHere().ToList();
            if (PriorityAgent != null)
            {
                // OrderByDescending on a bool puts true first, and because the sort is stable the
                // other patients keep their relative order.
                if (treatableHere.Contains(PriorityAgent))
                {
                    //STABLE since we checked if it contained the thing
                    treatableHere = treatableHere.OrderByDescending(a => a == PriorityAgent).ToList();
                }else
                {
                    PriorityAgent = null;
                }
            }
            UnseenPatients = treatableHere.ToHashSet();
            
            // Assigned must not be empty, since First throws on an empty sequence; the highest
            // TREAT skill score wins.
            Doctor = Assigned.OrderByDescending(x => x.Personal.GetActualSkillScore(OrderTemplate.Flags.TREAT)).First();
            while (treatableHere.Any() && sanity > 0)
            {

                sanity--;
                // A null here means every patient captured at the start has been handled, which
                // ends the loop even when the treatable list was not recomputed.
                AgentWorldData patient = UnseenPatients.FirstOrDefault();
                if (patient == null)
                    break;
                SeenPatients.Add(patient);
                UnseenPatients.Remove(patient);

                var meds = Location.Artifacts.ArtifactsOfCategory(ArtifactCategory.Flags.MEDICAL).Where(a=>a.Concealment.Flag == ConcealmentState.Flags.VISIBLE);
                if (meds.Any())
                {
                    // Keeps only injuries that some visible supply can treat and groups them by
                    // template, so one roll and one choice of supplies cover every injury of the
                    // same kind on this patient.
                    foreach (var pair in patient.Status.GetInjuries()
                        .Where(inj => inj.PotentialTreatments(meds).Any())
                        .GroupBy(inj => inj.Template)
                        .Select(grp => grp)
                        .ToDictionary(x => x.Key, x => x.ToList())
                        .ToList())
                    {

                        // Treatments are looked up again from the first injury in the group
                        // against current visible supplies, because earlier groups may have
                        // destroyed some.
                        var treatments = pair.Value.First().PotentialTreatments(Location.Artifacts.ArtifactsOfCategory(ArtifactCategory.Flags.MEDICAL).Where(a=>a.Concealment.Flag == ConcealmentState.Flags.VISIBLE)).ToList();

                        if (treatments.Any())
                        {
                            var result = RollChallenge(Doctor);
                            List<ArtifactWorldData> actionableSupplies = new List<ArtifactWorldData>();
                            // On GOOD or better, one supply is applied to every injury in the
                            // group but is only used up once below. POOR and CRIT_FAIL spend a
                            // random number of supplies from Rng.Range with a higher upper bound
                            // for CRIT_FAIL, and they treat nothing. Any other result below GOOD
                            // spends nothing and records nothing.
                            if (result >= Results.GOOD)
                            {
                                actionableSupplies.Add(treatments.Take(1).First());
                                foreach (var inj in pair.Value.ToList())
                                {
                                    inj.ApplyTreatment(actionableSupplies.First());
                                    RecordTreatment(Doctor, inj);
                                }
                            }
                            else if (result == Results.POOR)
                            {
                                // Take returns fewer items than asked for when fewer treatments
                                // exist, so the loss is limited by the supplies actually present.
                                actionableSupplies.AddRange(treatments.Take(Rng.Range(1, 3)));
                                foreach (var inj in pair.Value.ToList())
                                {
                                    RecordFail(Doctor, inj);
                                }
                            }
                            else if (result == Results.CRIT_FAIL)
                            {
                                actionableSupplies.AddRange(treatments.Take(Rng.Range(1, 4)));
                                foreach (var inj in pair.Value.ToList())
                                {
                                    RecordFail(Doctor, inj);
                                }
                            }
                            foreach (var supply in actionableSupplies)
                                UseSupply(supply);
                        }
                    }
                    // Recomputed only when supplies existed; as patients are marked seen and
                    // supplies are destroyed, this list shrinks until the while condition fails.
                    treatableHere = TreatableAgentsHere();
                }
            }
            if (sanity <= 0)
                throw new Exception("Blew sanity check while treating agents");
        }
        /// <summary>
        /// Records the supply before destroying it, so Report can still count it by group.
        /// </summary>
        private void UseSupply(ArtifactWorldData supply)
        {
            UsedSupplies.Add(supply);
            supply.Destroy();
        }
        /// <summary>
        /// Creates the doctor's list the first time that doctor is logged, then appends; duplicates
        /// are kept.
        /// </summary>
        private void Record(AgentWorldData doctor, Injury inj, Dictionary<AgentWorldData, List<Injury>> log)
        {
            if (!log.ContainsKey(doctor))
                log.Add(doctor, new List<Injury>());
            log[doctor].Add(inj);
        }
        private void RecordTreatment(AgentWorldData doctor, Injury treatedInj)
        {
            Record(doctor, treatedInj, TreatedInjuries);
        }
        private void RecordFail(AgentWorldData doctor, Injury treatedInj)
        {
            Record(doctor, treatedInj, UnTreatedInjuries);
        }
        /// <summary>
        /// Builds the diary text from the logs in this order: the doctor treating itself, other
        /// patients treated, failures, supplies used. It then sends the entry only if some text was
        /// produced and always calls ResetOrEnd.
        /// </summary>
        public override void Report()
        {
            var successfulDoctors = TreatedInjuries.Keys.ToList();
            var successfulTreated = TreatedInjuries.Values.SelectMany(x => x).Select(x => x.Agent).ToHashSet();
            // Patients never reached during the loop are counted as failures alongside those with
            // failed rolls.
            var failedTreated = UnTreatedInjuries.Values.SelectMany(x => x).Select(x => x.Agent).Concat(UnseenPatients).ToHashSet();

            var report = new StringBuilder();
            if (successfulDoctors.Any())
            {
                // Covers the case where the doctor was among its own patients; "some of" is added
                // while any of its injuries stay untreated.
                if (successfulTreated.Contains(Doctor))
                {
                    var text = Doctor.Identity.FirstName + " successfully treated ";
                    if (Doctor.Status.GetInjuries().Any(inj => !inj.IsTreated))
                    {
                        text += "some of ";
                    }
                    text += Doctor.HisHerIts() + " injuries. ";
                    report.AppendLine(text);
                }
                if (successfulTreated.Any(t=>t!=Doctor))
                {
                    var notDoctors = successfulTreated.Where(t => t != Doctor).ToHashSet();
                    string text = "";
                    // The wording depends on whether a self-treatment sentence was already added,
                    // so the doctor's name is not repeated.
                    if (report.Length > 0)
                    {
                        text = Doctor.HeSheIt(true) + " also treated " + notDoctors.FirstNames() + ". ";
                    }else
                    {
                        text = Doctor.Identity.FirstName + " successfully treated " + notDoctors.FirstNames() + ". ";
                    }
                    if (notDoctors.Any(a=>a.Status.GetInjuries().Any(inj=>!inj.IsTreated)))
                    {
                        text += "However, not all injuries were treated. ";
                    }
                    report.AppendLine(text);

                }

            }
            // Despite the name, this holds patients who had a failure or were never seen and had
            // no successful treatment at all.
            var doctorsWhoFailed = failedTreated.Where(x=>!successfulTreated.Contains(x));
            if (doctorsWhoFailed.Any())
            {
                if (doctorsWhoFailed.Contains(Doctor))
                {
                    report.AppendLine(Doctor.Identity.FirstName + " failed to treat " + Doctor.HimselfHerselfItself() + ". ");
                    var notDoctors = doctorsWhoFailed.Where(x => x != Doctor);
                    if (notDoctors.Any())
                        report.AppendLine(Doctor.HeSheIt(true) + " also failed to treat " + notDoctors.FirstNames() + ". ");
                }
                else
                {
                    report.Append(Doctor.Identity.FirstName + " failed to treat " + doctorsWhoFailed.FirstNames() +". ");
                }
            }
            if (UsedSupplies.Any())
            {
                string was = "was";
                // For example, two used supplies produce "were"; one produces "was".
                if (UsedSupplies.Count > 1)
                    was = "were";
                report.AppendLine(UsedSupplies.GroupsAndCountsAsString().Capitalise() + " " + was + " used during treatment. ");
            }
            if (report.Length > 0)
            {
                var entry = new TreatEntry(successfulTreated, Location, report.ToString());
                // Relationship changes are appended only when nothing succeeded and the order is
                // in the location's manual-only orders.
                if (!successfulDoctors.Any() && Location.Orders.ManualOnly.Contains(this))
                {
                    entry.AppendText(AdjustRelationshipsAndGenerateReport());
                }
                SendEntryToDiary(entry);
            }
            ResetOrEnd();
        }
        /// <summary>
        /// Clears all per-run state before the TreatableAgentsHere checks below. Otherwise
        /// SeenPatients would still exclude agents handled in this run and wrongly empty the
        /// treatable list.
        /// </summary>
        public override void ResetOrEnd()
        {
            base.ResetOrEnd();
            TreatedInjuries.Clear();
            UnTreatedInjuries.Clear();
            UsedSupplies.Clear();
            UnseenPatients.Clear();
            SeenPatients.Clear();
            Doctor = null;
            if (PriorityAgent != null)
            {
                if (PriorityAgent.Status.IsDead)
                {
                    PriorityAgent = null;
                }
                else
                {
                    var treatable = TreatableAgentsHere();
                    if (!treatable.Contains(PriorityAgent))
                        PriorityAgent = null;
                }
            }
            // With nobody left to treat, the order removes itself through RemoveAll.
            if (!TreatableAgentsHere().Any())
            {
                RemoveAll();
            }

        }
        /// <summary>
        /// Maps full names to agents for a priority choice, with "Any" mapped to null to mean no
        /// priority.
        /// </summary>
        public Dictionary<string, AgentWorldData> GetOptions()
        {
            var treatableAgents = TreatableAgentsHere();
            // Throws rather than returning empty options; callers must only ask when the order is
            // available.
            if (!treatableAgents.Any())
                throw new Exception("No treatable agents found - should be impossible?");
            var list = treatableAgents.ToList();

            if (!list.Any())
            {
                return new Dictionary<string, AgentWorldData>();
            }
            Dictionary<string, AgentWorldData> options = new Dictionary<string, AgentWorldData>
            {
                {"Any",null }
            };
            foreach (var agent in list)
            {
                // A second agent with the same full name is left out and a log line is written,
                // because dictionary keys must be unique.
                if (options.ContainsKey(agent.Identity.FullName))
                {
                    Debugging.LogAlways("Duplicate fullname found, can't add to Treat option");
                }
                else
                    options.Add(agent.Identity.FullName, agent);
            }
            return options;
        }
        /// <summary>
        /// Passes the change through the player's command layer instead of setting PriorityAgent
        /// directly here.
        /// </summary>
        public void ChangeTreatmentPriority(PlayerController player, AgentWorldData agent)
        {
            player.Commands.ChangeTreatmentPriorities(this, agent);

        }
        /// <summary>
        /// Picks one of four messages. If nobody is assigned, it explains assignment. If no
        /// priority is set, it lists the patients. If there is a single patient, it names the
        /// priority agent. Otherwise it gives both the list and the priority agent.
        /// </summary>
        public override string GetOptionSummary()
        {
            var treatableAgents = TreatableAgentsHere();
            if (!treatableAgents.Any())
                throw new Exception("Trying to get option summary for treatment, but no treatable agents here");
            var patients = treatableAgents.ToList();
            if (!Assigned.Any())
            {
                return "At least one survivor must be assigned to the order. The survivor with the best treatment skill will attempt to treat survivors at this location. ";
            }
            if (PriorityAgent == null)
                return "" + patients.FirstNames() + " will be treated at this location, if possible. To increase the chance that medical supplies can be reused, assign survivors with higher treatment skills. ";
            if (patients.Count == 1)
                return PriorityAgent.Identity.FirstName + "'s injuries will be prioritised. To increase the chance that medical supplies can be reused, assign survivors with higher treatment skills. ";
            return "" + patients.FirstNames() + " will be treated at this location, if possible. " + PriorityAgent.Identity.FirstName + "'s injuries will be prioritised. To increase the chance that medical supplies can be reused, assign survivors with higher treatment skills. ";
        }
    }
}
