/*
 * Builds a choice in which a truck driver offers to lead zombies away if the group hands over the
 * pivot survivor as bait. Initialise orders the focal agents by popularity into SupporterCamps,
 * whose FocalAgent is the pivot, and configures the options. It then writes a present-tense intro
 * and a past-tense diary opening, naming the first enemy, who backs handing over, and the first
 * friend, who objects. REFUSE, backed by friends, adds a noise outcome and car sounds; ACCEPT,
 * backed by enemies, reduces zombies and kills the pivot.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Agents.Injuries;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using Dalrolin.Core;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive {

    public class Piper : ChoiceEvent {
        public override AgentWorldData PivotSurvivor => Camps.FocalAgent;
        public SupporterCamps Camps { get; set; }

        public Piper(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents) : base(
            template, location, focalAgents) {
        }

        public override void Initialise() {
            Camps = new SupporterCamps(SocialData.GetAgentsOrderedByPopularity(FocalAgents));
            UpdateIntroText($"[PIPER - UPDATED TEXT - {TimeManager.GameWorldTime}] {Camps}");
            ConfigureOptions();

            var builder = new StringBuilder();
            // Read once, so the intro and the diary text name the same two people; First throws if
            // either camp is empty.
            var friend = Camps.Friends.First();
            var enemy = Camps.Enemies.First();
            builder.AppendLine($"There's a truck idling outside the {Location.Name.ToLower()}. It has a cage in the back. ");
            builder.AppendLine($"The driver calls himself the Piper. ");
            builder.AppendLine($"He says he can lead zombies away, but he needs some bait. ");
            builder.AppendLine($"{ enemy.Identity.FirstName } wants to release {PivotSurvivor.Identity.FirstName} to the Piper. The zombies gathering outside are moments away from breaking in. ");
            builder.AppendLine($"{ friend.Identity.FirstName } is horrified at the thought of putting {PivotSurvivor.Identity.FirstName} into the cage. ");
            UpdateIntroText(builder.ToString());
            var outcome = new StringBuilder();
            outcome.AppendLine($"A truck arrived outside the {Location.Name.ToLower()}. It had a cage in the back. ");
            outcome.AppendLine($"The driver called himself the Piper. ");
            outcome.AppendLine($"He said he can lead zombies away, but he needs some bait. ");
            outcome.AppendLine($"{ enemy.Identity.FirstName } wanted to release {PivotSurvivor.Identity.FirstName} to the Piper. { enemy.HeSheIt(true) } said the zombies gathering outside were moments away from breaking in. ");
            outcome.AppendLine($"{ friend.Identity.FirstName } was horrified at the thought of putting {PivotSurvivor.Identity.FirstName} into the cage. ");
            DiaryEntry.AppendText(outcome.ToString());
        }

        public override void ConfigureOptions() {
            if (!Options.ContainsKey(1)) Options.Add(1, new EventOption() {Supporters = Camps.Friends});
            if (!Options.ContainsKey(2)) Options.Add(2, new EventOption() {Supporters = Camps.Enemies});
            // Called before attaching DriveAway and KillVictim, which write to
            // Cinematic.CustomEffects when they run.
            PrepareCinematic();
            Options[1].Title = "REFUSE";
            Options[1].Description = $"{Camps.FocalAgent.Identity.FirstName} will stay and the Piper will leave";
            Options[1].SimpleOutcomes.Add(SimpleEventOutcomeCreator.MakeMassiveNoise);
            Options[1].ComplexOutcomes.Add(DriveAway);
            // Each option gets its own toss, so none, one or both may carry a relation change.
            // REFUSE, the friends' option, may take the enemy camp's default change, and ACCEPT
            // may take the friend camp's. NoMotivation becomes true when either toss wins and is
            // not cleared here.
            if (Coin.Toss()) {
                NoMotivation = true;
                Options[1].ComplexOutcomes.Add(Camps.DefaultEnemyRelationChange);
            }
            Options[2].Title = "ACCEPT";
            Options[2].Description = $"{Camps.FocalAgent.Identity.FirstName} will leave with the Piper";
            Options[2].SimpleOutcomes.Add(SimpleEventOutcomeCreator.ReduceZombies);
            Options[2].ComplexOutcomes.Add(KillVictim);
            if (Coin.Toss()) {
                NoMotivation = true;
                Options[2].ComplexOutcomes.Add(Camps.DefaultFriendRelationChange);
            }
            
        }
        
        /// <summary>
        /// REFUSE's complex outcome queues two car sound effects on the cinematic and returns the
        /// text of the Piper leaving.
        /// </summary>
        private string DriveAway() {
            Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.CAR_HORN_LOUD);
            Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.CAR_ENGINE_SCREECH);
            return $"The Piper was sent away. Before he left, he blasted his horn, attracting more zombies. ";
        }

        /// <summary>
        /// The fading-horn effect and the DID_BAIT_AND_SWITCH milestone are recorded before the
        /// focal agent is killed with an obituary flagged DISAPPEARED.
        /// </summary>
        private string KillVictim() {
            Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.CAR_ENGINE_HORN_FADING);
            DiaryEntry.Milestones.Add(new Milestone(Milestone.MilestoneTypes.DID_BAIT_AND_SWITCH, true));
            var data = new Obituary(Obituary.Flags.DISAPPEARED, Camps.FocalAgent);
            Camps.FocalAgent.Status.Kill(data);
            return $"{Camps.FocalAgent.Identity.FirstName} was bundled into the Piper's cage. He slowly drove away, attracting zombies with his car horn. ";
        }
        
        /// <summary>
        /// Appends the camps' description to the base inspection text.
        /// </summary>
        public override string GetInspection() {
            var description = new StringBuilder(base.GetInspection());
            description.AppendLine(Camps.ToString());
            return description.ToString();
        }
    }
}
