/*
 * Runs a town event in which a mob demands that one survivor, the target, be handed over.
 * Initialise fixes the target, reusing it from a global flag when one exists, and counts visits.
 * It scales the mob on each compass side by that count, builds the camps and options, and writes
 * the intro and diary text. The chosen option runs Release, RunAway or Defend. Defend passes the
 * mob through sniping, one field trap, a breach check and five rounds of indoor fighting, with the
 * Antagonists map carrying the counts from stage to stage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.Utilities;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Agents.Injuries;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.GlobalFlags;
using static Assets.Scripts.WorldData.GlobalFlags.GlobalData;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Orders.Combat;
using Assets.Scripts.WorldData.Orders.Combat.Antagonists;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using static Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates.BaseEventTemplate;
using Dalrolin.Core;
using static Dalrolin.Data.BoxSpatial;
using Dalrolin.Unity;
using Debug = Dalrolin.Unity.Debugging;


namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive
{
    public class TheMob : ChoiceEvent
    {
        /// <summary>
        /// Set to true when sniping or the indoor fight kills the whole mob, or when the breach
        /// leaves too few entrances to press on. The early exit with two or fewer attackers left
        /// does not set it.
        /// </summary>
        private bool _success;

        /// <summary>
        /// Reads through Camps, so Initialise must run before this is used. Until then Camps is
        /// null and the access throws.
        /// </summary>
        public override AgentWorldData PivotSurvivor
        {
            get { return Camps.FocalAgent; }
        }

        public SupporterCamps Camps { get; set; }

        /// <summary>
        /// Attacker counts per compass side, as floats matching the border counts copied back from
        /// the defence result. The starting 1s are replaced in Initialise and lowered stage by
        /// stage in OpenFire.
        /// </summary>
        public Dictionary<Directions, float> Antagonists = new Dictionary<Directions, float>()
        {
            {Directions.NORTH, 1},
            {Directions.SOUTH, 1},
            {Directions.EAST, 1},
            {Directions.WEST, 1},
        };

        public TheMob(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents) : base(template, location, focalAgents)
        {
        }
        

        public override void Initialise()
        {
            var mobTarget = default(AgentWorldData);
            // While MOB_TARGET exists, later visits read the stored survivor back instead of
            // picking a new one.
            if (Town.Globals.FlagExists(CoreFlags.MOB_TARGET))
            {
                mobTarget = Town.Globals.GetFlag<AgentWorldData>(CoreFlags.MOB_TARGET).Association;
            }
            else
            {
                mobTarget = FocalAgents.Random();
                new GlobalFlag<AgentWorldData>(CoreFlags.MOB_TARGET, true, new[] {mobTarget});
            }

            Camps = new SupporterCamps(FocalAgents, mobTarget);

            var mobFlags = default(GlobalFlag);

            // MOB_ATTEMPTS counts visits: it is 1 on the first and gains one on each later
            // Initialise. The count drives both the mob size and which text variant is used.
            if (!Town.Globals.FlagExists(CoreFlags.MOB_ATTEMPTS))
            {
                mobFlags = new GlobalFlag(CoreFlags.MOB_ATTEMPTS, true) {Count = 1};
            }
            else
            {
                mobFlags = Town.Globals.GetFlag(CoreFlags.MOB_ATTEMPTS);
                mobFlags.Count += 1;
            }

            // ToList copies the keys first, so the loop does not enumerate the dictionary it is
            // writing to.
            foreach (var ant in Antagonists.Keys.ToList())
            {
                // Each side gets 1 plus a truncated random draw between 0 and Count + 1. With
                // Count 1 the draw spans 0 to 2 before truncation, so a side usually holds 1 or 2,
                // and each return widens the range by one.
                Antagonists[ant] = 1 + (int)Rng.Range(0f, mobFlags.Count.Value + 1);
            }

            // Options are built after Camps is assigned, because their supporters and relation
            // changes come from it.
            ConfigureOptions();

            UpdateIntroText("[TheMob - UPDATED TEXT - " + TimeManager.GameWorldTime + "] " + Camps);
            var primarySummary = new StringBuilder();
            // First throws on an empty sequence, so both camps must hold at least one survivor by
            // this point.
            var primaryFriend = Camps.Friends.First();
            var primaryEnemy = Camps.Enemies.First();
            // Count 1 means a first visit. Higher counts switch to the returning-mob wording, here
            // and in the diary below.
            if (mobFlags.Count <= 1)
            {
                primarySummary.AppendLine("There's a mob of people outside the " + Location.Name.ToLower() + ". " +
                                   "They say they have unfinished business with " + PivotSurvivor.Identity.FirstName +
                                   " and want to take " + PivotSurvivor.HimHerIt() + " away. ");
                primarySummary.AppendLine("They will attack unless they get what they want. ");
            }
            else
            {
                primarySummary.AppendLine("The mob is back. There are more of them than before. They want to take " +
                                   PivotSurvivor.Identity.FirstName + " away. ");
            }

            primarySummary.AppendLine(primaryEnemy.Identity.FirstName + " wants to hand over " + PivotSurvivor.Identity.FirstName + ". " +
                               primaryEnemy.HeSheIt(true) + " says they'll just come back again and again. " +
                               primaryFriend.Identity.FirstName + " wants to keep the group together. ");

            UpdateIntroText(primarySummary.ToString());


            var diarySummary = new StringBuilder();

            if (mobFlags.Count <= 1)
            {
                diarySummary.Append("A mob of people approached the " + Location.Name.ToLower() + ". " +
                                    "They said they had unfinished business with " + PivotSurvivor.Identity.FirstName + ". ");
                diarySummary.Append("They said they would leave us alone if we handed " +
                                    PivotSurvivor.HimHerIt(false) + " over. ");
            }
            else
            {
                diarySummary.AppendLine("The mob came back. There are more of them than before. They still want to take " +
                                   PivotSurvivor.Identity.FirstName + " away. ");
            }

            diarySummary.Append(primaryEnemy.Identity.FirstName + " wanted give " + PivotSurvivor.HimHerIt(false) + " up to the mob. " +
                                "If not, the mob would just keep coming back. ");
            diarySummary.AppendLine(primaryFriend.Identity.FirstName + " wanted to keep the group together. ");
            
            DiaryEntry.AppendText(diarySummary.ToString());
        }

        public override void ConfigureOptions()
        {
            // Options are created only when their key is absent. A repeat call keeps the existing
            // option objects and their supporters, while titles and descriptions are set again.
            PrepareCinematic();

            if (!Options.ContainsKey(1))
            {
                // Handing over is backed by the Enemies camp. Fleeing and defending are backed by
                // the Friends camp.
                Options.Add(1, new EventOption() {Supporters = Camps.Enemies});
            }
            if (!Options.ContainsKey(2))
            {
                Options.Add(2, new EventOption() {Supporters = Camps.Friends});
            }

            if (!Options.ContainsKey(3))
            {
                Options.Add(3, new EventOption() {Supporters = Camps.Friends});
            }

            Options[1].Title = "DO IT";
            Options[1].Description = "Release " + PivotSurvivor.Identity.FirstName + " to the mob";
            Options[1].ComplexOutcomes.Add(new ComplexOutcome(Release));
            // Each coin toss independently sets NoMotivation and attaches a camp's default
            // relation change to one option: the friends' change to handing over, the enemies'
            // change to defending.
            if (Coin.Toss())
            {
                NoMotivation = true;
                Options[1].ComplexOutcomes.Add(new ComplexOutcome(Camps.DefaultFriendRelationChange));
            }

            Options[2].Title = "FLEE";
            Options[2].Description = "Abandon the " + Location.Name.ToLower() + " and flee";
            Options[2].ComplexOutcomes.Add(new ComplexOutcome(RunAway));

            Options[3].Title = "DEFEND";
            Options[3].Description = "Open fire and defend the " + Location.Name.ToLower();
            Options[3].ComplexOutcomes.Add(new ComplexOutcome(Defend));

            if (Coin.Toss())
            {
                NoMotivation = true;
                Options[3].ComplexOutcomes.Add(new ComplexOutcome(Camps.DefaultEnemyRelationChange));
            }
        }

        string Release()
        {
            // Release has no failure path. The target is marked as disappeared, and the
            // MOB_FINISHED flag is raised, matching the text that the mob won't return.
            Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.FIGHT_SCUFFLE);
            var cos = new Obituary(Obituary.Flags.DISAPPEARED, Camps.FocalAgent);
            Camps.FocalAgent.Status.Kill(cos);
            var mobFlag = new GlobalFlag(CoreFlags.MOB_FINISHED, true) {Boolean = true};
            return Camps.FocalAgent.Identity.FirstName + " was released to the mob. " +
                   PivotSurvivor.HeSheIt(true) + " is gone, but at least the mob won't return. ";
        }

        string RunAway()
        {
            // SimpleFlee is called with no survivor list here, unlike the unresolved-battle branch
            // in OpenFire, which passes the living survivors.
            var res = Location.MissionController.SimpleFlee();

            return "They refused to let " + PivotSurvivor.Identity.FirstName + " be taken. " + res.GetFleeDescription();
        }

        string Defend()
        {
            return OpenFire();
        }

        private string OpenFire()
        {
            // Stage one, sniping. The defence result is seeded with the per-side counts, and
            // snipers thin them at the border before anyone closes in.
            var outsideDefense = new CustomDefenseResult(Location, Antagonist.Flags.LYNCH_MOB);
            outsideDefense.Configure(Antagonists);
            var preDefense = new SnipeAndHold(null, Location, Antagonist.Flags.LYNCH_MOB);
            var snipers = SnipeDefense.SnipersAvailable(FocalAgents);
            // Taking the ceiling of each sum makes the before and after counts whole numbers. For
            // example, sides of 2, 2, 1, 1 give 6; if sniping leaves 1, 1, 0, 1 the remaining
            // count is 3 and diff is 3, reported as three.
            var cAntags = (int)Math.Ceiling(outsideDefense.AntagsAtBorder.Values.Sum());
            Debug.Log("STARTING ANTAGS TOTAL: " + cAntags);
            Debug.Log("FROM: " + outsideDefense.AntagsAtBorder.PrettyPrint(true));
            preDefense.DoSnipeIfYouCan(outsideDefense);

            // The sniped border counts are copied back into Antagonists, which the later stages
            // read. This happens whether or not any sniper fired.
            foreach (var ant in outsideDefense.AntagsAtBorder)
            {
                Antagonists[ant.Key] = ant.Value;
            }

            var remAntags = (int)Math.Ceiling(Antagonists.Values.Sum());
            var diff = cAntags - remAntags;


            var artifactUse = new Dictionary<ArtifactWorldData, int>();
            Debug.Log("Weps used in snipe: " + outsideDefense.WeaponsUsedByAgents.Count);
            TheHunter.PopulateArtifactUse(artifactUse, outsideDefense.WeaponsUsedByAgents);
            Debug.Log("Weps registered: " + artifactUse.Count);

            var localSummary = new StringBuilder();

            localSummary.AppendLine("They chose to stay and fight. ");

            if (snipers.Any())
            {
                localSummary.Append(snipers.FirstNames() + " didn't wait around. " +
                                    snipers.HeSheItThey() + " opened fire on the mob, ");

                // A diff of 0 means no hits. Otherwise a positive sum means attackers remain, and
                // a sum of zero means the snipers killed everyone, which ends the event as a win.
                if (diff == 0)
                {
                    //they're all still alive
                    localSummary.Append("but it was futile. All " +
                                        snipers.HeSheItThey(false) + " did was create a lot of noise. ");
                }
                else if (Antagonists.Values.Sum() > 0)
                {
                    localSummary.Append("killing " + diff.DigitToWord() + " of them as they approached. ");
                }
                else
                {
                    localSummary.Append(
                        "killing all of them. Nobody escaped. The mob won't be back again. ");
                    // A full snipe kill finishes the mob the same way as a full indoor kill
                    // further down: flag, milestone and success.
                    var mobFlag = new GlobalFlag(CoreFlags.MOB_FINISHED, true) { Boolean = true };
                    DiaryEntry.Milestones.Add(new Milestone(Milestone.MilestoneTypes.DID_BEAT_MOB, true));
                    
                    Debug.Log("SNIPE RESULT: " + localSummary);
                    _success = true;

                    TheHunter.PrepareCinematics(Cinematic, artifactUse);
                    return localSummary.ToString();
                }
                
                Debug.Log("SNIPE RESULT: " + localSummary);
            }

            // Stage two, traps. One trapped border location is picked at random, and its trap is
            // destroyed afterwards whether or not it went off.
            if (Location.Borders.BorderLocations.Values.Any(bLoc => bLoc.Traps.HasTrapHere))
            {
                var trapLocation =
                    Location.Borders.BorderLocations.Values.Where(bLoc => bLoc.Traps.HasTrapHere)
                        .Random();

                var origAntags = (int)Math.Ceiling(Antagonists.Values.Sum());
                var trappedAntags = 0;

                var gotTrapped = trapLocation.Traps.FieldTrap.TryTrigger();

                if (gotTrapped)
                {
                    // trappedNumber is half the remaining mob, rounded up and capped at 4, and the
                    // loop removes that many. For example, 7 attackers gives 4 removed, and 20
                    // gives 4 too. The text reports that removed count.
                    var trappedNumber = Math.Min(4, (int) Math.Ceiling(origAntags/2f));
                    trappedAntags = trappedNumber;
                    for (var x = 0; x < trappedAntags; x++)
                    {
                        // Each removal picks a random side that still has attackers, so losses
                        // spread across sides. Once every side is at zero, the loop stops early.
                        var entries = Antagonists.Where(x1 => x1.Value > 0).ToList();
                        if (!entries.Any())
                        {
                            break;
                        }
                        else
                        {
                            var antKey = entries.Random().Key;
                            Antagonists[antKey] -=1;
                            // The clamp keeps a side from going negative when it held a fraction
                            // below 1.
                            if (Antagonists[antKey] < 0)
                            {
                                Antagonists[antKey] = 0;
                            }
                        }
                    }
                }

                localSummary.AppendLine("As they came closer, they triggered the " +
                                        trapLocation.Traps.FieldTrap.Name.ToLower() + ". ");
                localSummary.AppendLine(gotTrapped
                    ? "The trap killed " + trappedAntags + " of them before they could get inside. "
                    : "But they were unharmed. ");

                localSummary.AppendLine("The trap was destroyed. ");

                trapLocation.Traps.FieldTrap = null;

            }

            // Stage three. With two or fewer attackers left, the mob breaks off before any breach.
            // This exit sets neither MOB_FINISHED nor _success.
            if (Antagonists.Values.Sum() <= 2)
            {
                localSummary.AppendLine(
                    "Only a couple of the mob were still standing. They fled the location. They'll likely come back in greater numbers. ");

                TheHunter.PrepareCinematics(Cinematic, artifactUse);
                return localSummary.ToString();
            }

            var battleOutside = new MobDefenseResult(Location);
            battleOutside.Configure(Antagonists);
            // Every indoor child partition starts with zero attackers inside. Cast throws if any
            // child is not a Partition.
            battleOutside.InsideAntags =  Location.Hierarchy.Children.Cast<Partition>().Where(r => r.IsIndoor).ToDictionary(x => x, x => (float) 0);
            var defensePlan = new CustomDefensePlan(Town.Scenario.Data.OrderTemplateManager.GetOrderTemplate(OrderTemplate.Flags.DEFEND), Location, Antagonist.Flags.LYNCH_MOB);

            // TryBreaching fills Breaches. numEntrances adds up the breached entrances over every
            // breach; for example, two breaches of 1 and 2 entrances give 3, which is enough to go
            // on.
            defensePlan.TryBreaching(battleOutside);

            var numEntrances = battleOutside.Breaches.Sum(x => x.BreachedEntrances.Sum(y => y.Value));

            // No breach, or at most two breached entrances, counts as driving the mob off.
            // _success is set here but MOB_FINISHED is not.
            if (!battleOutside.Breaches.Any() || numEntrances <= 2)
            {
                localSummary.AppendLine(
                    "Only a couple of the mob were still standing. They fled the location. They'll likely come back in greater numbers. ");

                _success = true;

                TheHunter.PrepareCinematics(Cinematic, artifactUse, battleOutside.TotalInjuries, battleOutside.TotalDeaths.Keys.ToList());
                return localSummary.ToString();
            }

            foreach (var bo in battleOutside.Breaches)
            {
                Debug.Log(bo.ToString());
            }

            Debug.Log("BEFORE INVASION: " + battleOutside.InsideAntags.Select(x => x.Key.NameWithCoord + " " + x.Value).JoinAsString(","));
            // Stage four runs a fixed five rounds of attackers moving between rooms and fighting,
            // so a battle can end with attackers still inside.
            for (var i = 0; i < 5; i++)
            {
                defensePlan.MoveAntags(battleOutside);
                defensePlan.TryRoomFights(battleOutside, true);
            }

            // Weapons from the indoor fights are merged into the same map as the sniping weapons,
            // and the final cinematic receives that map.
            TheHunter.PopulateArtifactUse(artifactUse, battleOutside.WeaponsUsedByAgents);

            Debug.Log("AFTER INVASION: " + battleOutside.InsideAntags.Select(x => x.Key.NameWithCoord + " " + x.Value).JoinAsString(","));


            localSummary.AppendLine(battleOutside.GenerateBreachReport());
            var skirmishes = battleOutside.GenerateRoomFightReport();
            if (!string.IsNullOrEmpty(skirmishes))
            {
                localSummary.AppendLine(skirmishes);
            }

            // This line can appear alongside the outcome below. If nobody lives and attackers
            // remain, the roaming branch follows it.
            if (!Location.Agents.AgentsHere.Living().Any())
            {
                localSummary.AppendLine("The mob killed everyone inside the " + Location.Name.ToLower() + ". ");
            }



            var finalAntags = battleOutside.InsideAntags.Values.Sum();

            var livingAgents = Location.Agents.AgentsHere.Living().ToList();
            // The outcome depends on the attackers left inside. None left means a win; otherwise
            // living survivors flee, and if none live the mob stays at large.
            if(finalAntags <= 0)
            {
                localSummary.AppendLine("The mob was wiped out completely. They won't be back again. ");
                var mobFlag = new GlobalFlag(CoreFlags.MOB_FINISHED, true) { Boolean = true};
                DiaryEntry.Milestones.Add(new Milestone(Milestone.MilestoneTypes.DID_BEAT_MOB, true));
                _success = true;
                if (battleOutside.TotalDeaths.Any())
                {
                    var killedAgents = battleOutside.TotalDeaths.Keys;
                    localSummary.AppendLine("Unfortunately, " + killedAgents.FirstNames() +
                                            " " + killedAgents.WasWere() + " heavily beaten during the attack. " +
                                            killedAgents.HeSheItThey() + " didn't survive. ");
                }
            }
            else if (livingAgents.Any())
            {
                localSummary.AppendLine("The battle was not resolved. ");
                var res = Location.MissionController.SimpleFlee(livingAgents);
                // A null flee result while survivors are still alive is logged as an error, and
                // the text goes on without a flee description.
                if (res != null)
                {
                    localSummary.AppendLine(res.GetFleeDescription());
                }
                else
                {
                    Debug.Log("Couldn't flee from lynch mob, even though living survivors are still here?", Debug.MessageTypes.Error);
                }
                localSummary.AppendLine("The mob will be back, and in greater numbers next time. ");
            }
            else
            {
                localSummary.AppendLine("The battle was not resolved. They will continue roaming the town. ");
            }

            // The breach and battle exits pass injuries and deaths to the cinematic. The sniping
            // and early-flight exits pass only weapon use.
            TheHunter.PrepareCinematics(Cinematic, artifactUse, battleOutside.TotalInjuries, battleOutside.TotalDeaths.Keys.ToList());

            return localSummary.ToString();
        }
    }
}
