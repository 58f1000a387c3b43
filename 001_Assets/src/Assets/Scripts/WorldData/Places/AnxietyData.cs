using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.Managers;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Broadcast;
using Assets.Scripts.WorldData.Modifiers;
using Assets.Scripts.WorldData.Phases;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Player.DiffOptions;
using Assets.Scripts.WorldData.Templates.Agents;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Assets.Scripts.WorldData.Templates.Places;
using Dalrolin.Core;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;

namespace Assets.Scripts.WorldData.Places
{
    public class AnxietyData : IWorldListener, IDisposable
    {
        public enum Types { FOOD, MEDICINE, SAFETY }


        public readonly Location Location;
        private const float SpecialConcernCommentThreshold = 0.5f; // Threshold over which an anxiety must be to trigger a talk about it
        private const float AnxiousApplyThreshold = 0.75f; // Anxiety level at which survivors may start gaining 'anxiety'.
        private const float AnxiousRemoveThreshold = 0.65f; // Anxiety must drop below this for survivors to lose 'anxiety'.
        private const float GritSafety = 0.75f; // People with grit above this never gain 'anxiety'


        private List<ArtifactWorldData> _visibleArtifacts
        {
            get { return Location.Artifacts.ArtifactsHere.Where(a => a.Concealment.Flag == ConcealmentState.Flags.VISIBLE).ToList(); }
        }

        public float AgentCount { get { return Location.Agents.AgentsHere.Count; } }
        public float InjuredAgents { get { return Location.Agents.AgentsHere.Count(a => a.Status.GetInjuries().Any()); } }

        public float FoodHere { get { return _visibleArtifacts.Where(a => a.Template.PrimaryCategory == ArtifactCategory.Flags.FOOD || a.Template.PrimaryCategory == ArtifactCategory.Flags.INGREDIENT).Count(); } }
        private float FoodAnxiety
        {
            get
            {
                var foodHere = FoodHere;
                if (foodHere <= 0)
                    return 1.0f; // If there's no food, then there's full anxiety.
                // Food counts visible food and ingredient artifacts, not quantities: 3 items for 4
                // agents gives 1 - 3/4 = 0.25 anxiety.
                if (foodHere >= AgentCount)
                    return 0.0f; // If there's more food than agents, then there's no anxiety to be had.

                return Maths.Clamp((1.0f - (foodHere / AgentCount)), 0f, 1f);
            }
        }

        public float MedicineHere { get { return _visibleArtifacts.Where(a => a.Template.PrimaryCategory == ArtifactCategory.Flags.MEDICAL).Count(); } }

        public float ZombiesHere { get { return Location.Town.Zombies.GetZombieBorderCounts(Location, false).Values.Sum(); } }


        private float MedicalAnxiety
        {
            get
            {
                var medsHere = MedicineHere;
                var injuredCount = InjuredAgents;

                if (injuredCount <= 0) return 0.0f; // If there are no injuries, then there's no anxiety.
                if (medsHere <= 0 && injuredCount > 0) return 1.0f; // If there's no meds, then there's full anxiety.
                // 2 meds for 5 injured agents gives 1 - 2/5 = 0.6, so meds are compared with the
                // injured only, not with everyone here.
                if (medsHere >= injuredCount) return 0.0f; // If there's more meds than injured agents, then there's no anxiety to be had.

                return Maths.Clamp((1.0f - (medsHere / injuredCount)), 0f, 1f);
            }
        }

        private float ZombieAnxiety
        {
            get
            {
                var securityLevel = Location.Summary.GetSecurityLevel();
                // Any security level that compares at or above SHAKY returns zero here, so the
                // SECURED scaling further down only takes effect if SECURED orders below SHAKY in
                // the enum.
                if (securityLevel.CompareTo(Entrance.Statuses.SECURED) >= 0) return 0.0f; // Secured locations don't cause zeds anxiety

                var zedCount = ZombiesHere;
                if (zedCount <= 5.0f) return 0.0f; // Don't care about 5 or under zeds

                // This is a zombies-per-agent ratio. SECURED raises it to 22.5, so more pressure
                // is needed to reach full anxiety.
                var requiredZedsForMaxAnxiety = 15.0f; // For fewer than this number of zeds, we'll hit the max anxiety. These are merely tipping points to start the anxiety, though more zeds can really elevate it.

                if (securityLevel == Entrance.Statuses.SECURED)
                    requiredZedsForMaxAnxiety *= 1.5f; // Secured zombies cause less anxiety, than ones who are hammering against an 0 or 1 point defense

                // Anxiety scales with zombies per agent, not the raw count: with 30 zombies, 2
                // agents and an unsecured entrance, 30 / 2 = 15 gives full anxiety (15 / 15),
                // while 20 agents give 1.5 / 15 = 0.1.
                return Maths.Clamp((Math.Min(requiredZedsForMaxAnxiety, zedCount / AgentCount) / requiredZedsForMaxAnxiety), 0f, 1f);
            }
        }

        /// <summary>
        /// A priest and a church each halve the difficulty modifier, so a priest inside a church
        /// leaves a quarter of it.
        /// </summary>
        private float AnxietyModifier
        {
            get
            {
                var diffMod = DomainGameEntity.CurrentModel.Player.Difficulty.GetModifier(DiffOption.DiffFlags.ANXIETY_IMPACT);

                // If there's a priest here, then cut the impact in half
                if (Location.Agents.AgentsHere.Living().OfOccupation(Occupation.Flags.PRIEST).Any())
                    diffMod *= 0.5f;

                // Churches provide a natural meditative feel
                if (Location.Flag == LocationTemplate.Flags.CHURCH)
                    diffMod *= 0.5f;

                // A modifier of zero or below turns every concern to zero, so GetAnxiety cannot go
                // negative because of the difficulty setting.
                if (diffMod <= 0)
                    return 0.0f; // Nothing to do, since the survivor will gain no anxiety ever, based on difficulty.

                return diffMod;
            }
        }


        public AnxietyData(Location location)
        {
            Location = location;

            // The callback is registered with the phase manager's listeners, and only
            // INJURY_UPDATE phases reach Trigger.
            Singleton<DataManager>.Instance.PhaseManager.Listeners.Subscribe(this, Trigger, (ph) => ph.Flag == Phase.Phases.INJURY_UPDATE);
        }

        public void Trigger(Phase ph)
        {
            // Anxiety is not yet implemented for zombies, so only listen to player locations.
            if (Location.Category != Location.Categories.BUILDING) return;

            // Only player locations with an open entrance are checked.
            if (Location.Accessibility != Location.Accessibilities.ACCESSIBLE) return;

            // No REAL reason to worry about anxiety, if no agent is here
            if (!Location.Agents.AgentsHere.Any()) return;

            // There's been a report that an exception was only hit when calling this. No reason was ever found for why a mismatch would exist.
            if (!Location.Agents.AgentsHere.Living().Any())
            {
                // Still, silently ignore the situation - best I can figure, whatever triggered this, all the AgentsHere are injured, but they were not during the switch case?
                Debugging.Log("Anxiety check mismatch between between AgentsHere and AgentsHere.Living; possibly due to this running in an injury update...?",
                    Debugging.MessageTypes.Default);
                return;
            }

            if (!Location.Agents.AgentsHere.Living().OrderBy(a => a.Personal.Grit).Any())
            {
                // Still, silently ignore the situation - no apparent reason for this to happen, as of this writing.
                Debugging.Log("Anxiety check mismatch between between AgentsHere, AgentsHere.Living, and grit ordering; possibly due to this running in an injury update...?",
                    Debugging.MessageTypes.Default);
                return;
            }


            // A difficulty setting of zero or below turns off every anxiety change and note at
            // every location.
            if (DomainGameEntity.CurrentModel.Player.Difficulty.GetModifier(DiffOption.DiffFlags.ANXIETY_IMPACT) <= 0) return; // It's disabled.

            // Nothing changes within an hour of a breach, so a breach cannot add or clear anxiety.
            if (Location.MissionController.BreachInLastHour) return; // No anxiety during breaches!

            if (!Location.Town.Players.ActivePlayer.SurvivorsInTown)
                return; // No survivors in town, so no point running anxiety checks

            var anxiety = GetAnxiety();

            var removedAnxiety = new List<AgentWorldData>();
            // The threshold test does not depend on the agent, so either every anxious agent here
            // loses the modifier or none does. Dead agents are included, unlike the gain loop.
            foreach (var agent in Location.Agents.AgentsHere.Where(a => a.Status.Modifiers.HasMod(Modifier.Flags.ANXIETY)).Where(agent => anxiety < AnxiousRemoveThreshold))
            {
                agent.Status.Modifiers.UnassignModifier(Modifier.Flags.ANXIETY);
                removedAnxiety.Add(agent);
            }

            if (removedAnxiety.Any())
            {
                var diaryEntry = new StringBuilder();
                diaryEntry.AppendLine(removedAnxiety.FirstNames(true) + " " + removedAnxiety.IsAre() + " no longer feeling anxious in the " + Location.Name.ToLower() + ". ");

                var log = new AnxietyEntry(removedAnxiety, Location, diaryEntry.ToString());
                DomainGameEntity.CurrentModel.Diary.RegisterEntry(log);
                // A calm-down entry ends the check for this update, so no survivor can lose and
                // regain anxiety in the same phase.
                return;
            }

            // Anxiety between 0.65 and 0.75 is a dead band: nobody loses or gains the modifier
            // there, which keeps survivors from flipping on and off near one threshold. Below 0.75
            // the check at most posts a concern note.
            if (anxiety < AnxiousApplyThreshold)
            {
                // A concern note needs both an hour divisible by three and a roll of 1 or 2 on a
                // d6, so it is a one-in-three chance, and only at those hours.
                var rawTimeCondition = TimeManager.GameWorldTime.Hour % 3 == 0;
                var luckCondition = Dice.RollD6() <= 2;

                if (!rawTimeCondition || !luckCondition)
                    return; // All conditions aren't met.

                // Time to check for any 'special' concerns that should be raised.
                foreach (var concern in Enum.GetValues(typeof(Types)).Cast<Types>().Shuffle().ToList()) // Try each concern in a random order
                {
                    // Each concern is judged on its own level after the difficulty, priest and
                    // church multipliers, so a single bad concern can be mentioned even when the
                    // average stays low.
                    if (GetAnxiety(concern) <= SpecialConcernCommentThreshold) continue; // Not worth mentioning.

                    // Get the person with the lowest grit.
                    var lowestGritAgent = Location.Agents.AgentsHere.Living().OrderBy(a => a.Personal.Grit).FirstOrDefault();
                    if (lowestGritAgent == null)
                        return; // Something's gone wrong. It should not be possible to even get to this point without agents at the location.

                    var diaryEntry2 = new StringBuilder();
                    diaryEntry2.AppendLine(lowestGritAgent.Identity.FirstName + " is concerned about " + ConcernedAboutText(concern) + ". ");

                    var log2 = new AnxietyEntry(new List<AgentWorldData>() { lowestGritAgent }, Location, diaryEntry2.ToString());
                    DomainGameEntity.CurrentModel.Diary.RegisterEntry(log2);
                    return; // No need to continue.
                }

                return; // If there's no special concerns, then we don't want to panic people over nothing, so leave it at that.
            }

            // A survivor may gain anxiety - check each applicable agent.
            var agentsGainingAnxiety = new List<AgentWorldData>();
            foreach (var agent in Location.Agents.AgentsHere.Living().Where(agent => !agent.Status.Modifiers.HasMod(Modifier.Flags.ANXIETY)))
            {
                // Grit is a safety check VS anxiety, so determines whether the agent is affected by anxiety or not.
                var grit = agent.Personal.FGrit;

                // This checks FGrit, while the concern note picks its agent by Grit.
                if (grit > GritSafety)
                    continue; // Too much grit for anxiety to have an impact.

                // Grit of 0.75 or below is a per-agent chance to resist: an agent with grit 0.6
                // gains anxiety only when the roll is 0.6 or more, about 40% of the time if
                // Rng.Value is uniform on 0 to 1.
                if (Rng.Value < agent.Personal.FGrit)
                    continue; // Win the grit battle - no anxiety.

                // Anxiety sinks in!
                agent.Status.Modifiers.AssignModifier(Modifier.Flags.ANXIETY);
                agentsGainingAnxiety.Add(agent);
            }

            // Trigger a diary post if any agents are anxious now.
            if (agentsGainingAnxiety.Any())
            {
                var diaryEntry = new StringBuilder();
                diaryEntry.AppendLine(agentsGainingAnxiety.FirstNames(true) + " " + agentsGainingAnxiety.IsAre() + " now feeling anxious. ");

                var log = new AnxietyEntry(agentsGainingAnxiety, Location, diaryEntry.ToString());
                DomainGameEntity.CurrentModel.Diary.RegisterEntry(log);
            }
        }

        private string ConcernedAboutText(Types type)
        {
            switch (type)
            {
                case Types.FOOD: return "the amount of food";
                case Types.MEDICINE: return "the amount of medical supplies";
                case Types.SAFETY: return "the number of zombies outside";
            }
            // Reached only for values outside the Types enum, such as a cast integer.
            throw new ArgumentOutOfRangeException("type", type, null);
        }

        public float GetAnxiety(Types concernType)
        {
            // This guard also keeps the food and zombie ratios from dividing by an agent count of
            // zero.
            if (AgentCount <= 0) return 0.0f;

            var modifier = AnxietyModifier;
            if (modifier <= 0)
                return 0.0f; // If the difficulty is 0, then don't bother with the rest of this; just return.

            switch (concernType)
            {
                case Types.FOOD: return FoodAnxiety * modifier;
                case Types.MEDICINE: return MedicalAnxiety * modifier;
                case Types.SAFETY: return ZombieAnxiety * modifier;
            }

            throw new ArgumentOutOfRangeException("concernType", concernType, null);
        }

        public float GetAnxiety()
        {
            // The overall level is the plain mean of the three concerns: food 1.0, medicine 0 and
            // safety 0.5 average to 0.5.
            if (AgentCount <= 0 || Location.Category != Location.Categories.BUILDING) return 0.0f;

            // I'm sorry for the poor performance of this code.
            var concerns = (Types[])Enum.GetValues(typeof (Types));
            var anxietySum = concerns.Sum(concern => GetAnxiety(concern));
            if (anxietySum <= 0) return 0.0f; // No point being a fraction over 0 - that serves no point to the core game mechanics or UI.

            var anxietyAverage = anxietySum / concerns.Count();
            return anxietyAverage; // Return our anxiety
        }



        public void Dispose()
        {
            // This deregisters through BroadcastRegister, not through the phase manager used in
            // the constructor.
            BroadcastRegister.DeregisterListener(this);
        }
    }
}
