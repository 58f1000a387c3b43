/*
 * Runs a two-choice event around a sealed archive. The group either breaks in, fights zombies in a
 * randomly chosen room and may gain a permanent skill modifier, or seals the archive. Initialise
 * picks a librarian or the best searcher, rolls the enemy count and the room, builds the MultiCamp
 * and options, and writes the intro and diary text. Investigating registers Investigate,
 * LearnKnowledge and AngryAtInvestigation. The last reads _success, which only LearnKnowledge
 * sets, so any anger depends on how the fight went. Blocking registers LockItUp and AngryAtBlock.
 */
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Agents.Injuries;
using Assets.Scripts.WorldData.Modifiers;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Orders.Combat;
using Assets.Scripts.WorldData.Orders.Missions;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Places.Data.TownEvents.Events;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates;
using Assets.Scripts.WorldData.Templates.Agents;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Dalrolin.Core;
using Random = UnityEngine.Random;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive
{
    public class HiddenKnowledge : ChoiceEvent
    {
        /// <summary>
        /// The values serve both as option keys and as indices into Camps.Camps and Camps.Leaders.
        /// </summary>
        private enum InitialOutcomeTree
        {
            TheyWantToGoIn = 1,
            TooDangerousToBreach = 2
        }

        /// <summary>
        /// The pool LearnKnowledge draws from. Each flag needs a matching modifier in the scenario
        /// templates, and that modifier must affect at least one order, or LearnKnowledge throws.
        /// </summary>
        private static readonly HashSet<Modifier.Flags> HiddenKnowledgeMods = new HashSet<Modifier.Flags>()
        {
            Modifier.Flags.SEARCH_KNOWLEDGE,
            Modifier.Flags.BARRICADE_KNOWLEDGE,
            Modifier.Flags.MODIFY_KNOWLEDGE,
            Modifier.Flags.SPOTTING_KNOWLEDGE,
            Modifier.Flags.SNIPING_KNOWLEDGE,
            Modifier.Flags.CLEANING_KNOWLEDGE,
            Modifier.Flags.COOKING_KNOWLEDGE,
            Modifier.Flags.PATROLLING_KNOWLEDGE,
            Modifier.Flags.TRAPPING_KNOWLEDGE,
            Modifier.Flags.TREAT_KNOWLEDGE
        };

        public override Agents.AgentWorldData PivotSurvivor { get { return null; } }
        public Player.MultiCamp Camps { get; set; }

        /// <summary>
        /// Starts false. Only LearnKnowledge sets it to true, and only when no focal agent is dead;
        /// a true value stops AngryAtInvestigation from reporting anger.
        /// </summary>
        private bool _success;
        /// <summary>
        /// Rolled between 20 and 25 in Initialise and passed as the first argument to
        /// ZombieRoomFight.Generate.
        /// </summary>
        public int Antags { get; set; }

        /// <summary>
        /// Picked in Initialise; every fighter is moved here before the fight.
        /// </summary>
        public Partition Room { get; set; }

        public Agents.AgentWorldData Librarian { get; private set; }
        public Agents.AgentWorldData Searcher { get; private set; }

        /// <summary>
        /// Reached through the parent Sector. If the parent is not a Sector, the as cast yields
        /// null and the member access throws NullReferenceException.
        /// </summary>
        private IEnumerable<Modifier> _modiferTemplates
        {
            get
            {
                return (Location.Hierarchy.Parent as Sector).Scenario.Data.MiscTemplates.GetModifiers();
            }
        }

        public HiddenKnowledge(BaseEventTemplate template, Location location, IEnumerable<Agents.AgentWorldData> focalAgents) : base(template, location, focalAgents)
        {
        }

        public override void Initialise()
        {
            // Null when no focal agent is a librarian, and that null selects the alternative text
            // and outcome branches throughout the class.
            Librarian = FocalAgents.OfOccupation(Occupation.Flags.LIBRARIAN).FirstOrDefault();
            // Falls back to the agent with the highest ideal SEARCH skill score, so Searcher
            // equals Librarian whenever one exists.
            Searcher = Librarian ?? FocalAgents.OrderByDescending(x => x.Personal.GetIdealSkillScore(OrderTemplate.Flags.SEARCH)).First();
            Antags = new MinMaxInt(20, 25).ComputeValueBetween();

            // Every child must cast to Partition, or the cast throws. After shuffling, the first
            // room found is taken, and First throws if no child is a room.
            Room = Location.Hierarchy.Children.Cast<Partition>().Shuffle().First(x => x.IsRoom);


            // Ordered so that Searcher leads the sequence given to MultiCamp.
            Camps = new MultiCamp(FocalAgents.OrderByDescending(f => f == Searcher), true, false, (int) InitialOutcomeTree.TheyWantToGoIn, (int) InitialOutcomeTree.TooDangerousToBreach);
            UpdateIntroText("[HIDDEN KNOWLEDGE - UPDATED TEXT - " + TimeManager.GameWorldTime + "] " + Camps);
            ConfigureOptions();
            var leader = Camps.Leaders[(int)InitialOutcomeTree.TooDangerousToBreach];
            var introBuilder = new StringBuilder();
            // A librarian knows about the archive and can sneak in; otherwise the searcher
            // stumbled on it.
            if (Librarian != null)
                introBuilder.AppendLine(Librarian.Identity.FirstName + " knows of a hidden archive at the " + Location.Name.ToLower() + ". " + Librarian.HeSheIt() + " can sneak in and retrieve some useful information. ");
            else
                introBuilder.AppendLine(Searcher.Identity.FirstName + " discovered a sealed archive. There might be something useful inside. ");
            introBuilder.AppendLine("The archive is sealed up tight, but there's something behind the doors. ");
            introBuilder.AppendLine(Searcher.Identity.FirstName + " wants to investigate. " + leader.Identity.FirstName + " thinks it's too dangerous. ");
            UpdateIntroText(introBuilder.ToString());
            var entryBuilder = new StringBuilder();
            if (Librarian != null)
                entryBuilder.AppendLine(Librarian.Identity.FirstName + " heard about a hidden archive at the " + Location.Name.ToLower() + ". " + Librarian.HeSheIt() + " said " + Librarian.HeSheIt(false) + " could sneak in and retrieve some useful information. ");
            else
                entryBuilder.AppendLine(Searcher.Identity.FirstName + " discovered a sealed archive. " +
                                        Searcher.HeSheIt() + " thought there could be something valuable in there. ");
            entryBuilder.AppendLine("The archive was tightly sealed, but there were sounds coming from inside. ");
            entryBuilder.AppendLine(Searcher.Identity.FirstName + " wanted to investigate. " + leader.Identity.FirstName + " thought it was too dangerous. ");
            DiaryEntry.AppendText(entryBuilder.ToString());
        }

        public override void ConfigureOptions()
        {
            // The key guards stop a repeated call from adding the same option twice.
            if (!Options.ContainsKey((int)InitialOutcomeTree.TheyWantToGoIn))
                Options.Add((int)InitialOutcomeTree.TheyWantToGoIn, new EventOption { Supporters = Camps.Camps[(int)InitialOutcomeTree.TheyWantToGoIn] });
            if (!Options.ContainsKey((int)InitialOutcomeTree.TooDangerousToBreach))
                Options.Add((int)InitialOutcomeTree.TooDangerousToBreach, new EventOption { Supporters = Camps.Camps[(int)InitialOutcomeTree.TooDangerousToBreach] });
            Options[(int)InitialOutcomeTree.TheyWantToGoIn].Title = "INVESTIGATE";
            Options[(int)InitialOutcomeTree.TheyWantToGoIn].Description = "Enter the room";
            Options[(int)InitialOutcomeTree.TheyWantToGoIn].ComplexOutcomes.Add(new BaseEventTemplate.ComplexOutcome(Investigate));
            // LearnKnowledge must run after the fight to see deaths, and AngryAtInvestigation
            // depends on the _success value it leaves.
            Options[(int)InitialOutcomeTree.TheyWantToGoIn].ComplexOutcomes.Add(new BaseEventTemplate.ComplexOutcome(LearnKnowledge));
            Options[(int)InitialOutcomeTree.TheyWantToGoIn].ComplexOutcomes.Add(new BaseEventTemplate.ComplexOutcome(AngryAtInvestigation));
            Options[(int)InitialOutcomeTree.TooDangerousToBreach].Title = "BLOCK IT PERMANENTLY";
            Options[(int)InitialOutcomeTree.TooDangerousToBreach].Description = "Seal the archives forever";
            Options[(int)InitialOutcomeTree.TooDangerousToBreach].ComplexOutcomes.Add(new BaseEventTemplate.ComplexOutcome(LockItUp));
            Options[(int)InitialOutcomeTree.TooDangerousToBreach].ComplexOutcomes.Add(new BaseEventTemplate.ComplexOutcome(AngryAtBlock));
        }

        private string Investigate()
        {
            return DoInvestigate(FocalAgents);
        }

        private string LockItUp()
        {
            // Prepared here before the slam effect is added to Cinematic.
            PrepareCinematic();
            Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.VAULT_SLAM_SHUT);
            return "The hidden archives have been permanently boarded up. ";
        }

        private string LearnKnowledge()
        {
            // When everyone is dead, nothing is learned: no milestone is added and _success stays
            // false.
            if (!FocalAgents.Living().Any())
                return string.Empty;

            DiaryEntry.Milestones.Add(new Milestone(Milestone.MilestoneTypes.DID_HIDDEN_KNOWLEDGE, true, 1));

            var modFlag = HiddenKnowledgeMods.Random();
            // First throws if the templates hold no modifier with the chosen flag.
            var selectedMod = _modiferTemplates.First(x => x.Flag == modFlag);
            // Only the first affected order is named in the text.
            var affectedOrder = selectedMod.GetAffectedOrders().FirstOrDefault();
            if (affectedOrder == null)
                throw new Exception("Can't configure hidden knowledge modifier - doesn't apply to any order? " + selectedMod.Flag);
            var affectedOrderName = affectedOrder.Gerund.ToLower();

            // Partial losses still grant the modifier to the survivors but leave _success false.
            // For example, if 1 of 4 dies, the 3 survivors gain the skill and AngryAtInvestigation
            // still tosses its coin.
            if (!FocalAgents.Dead().Any())
            {
                _success = true;
            }

            foreach (var agent in FocalAgents.Living())
            {
                agent.Status.Modifiers.AssignModifier(selectedMod);
            }

            // The text credits the first living agent by name and uses a possessive for the whole
            // living group.
            return FocalAgents.Living().First().Identity.FirstName + " discovered some materials that have permanently increased " + FocalAgents.Living().HisHerItsTheir(false) + " " + affectedOrderName + " skills. ";

        }

        private string DoInvestigate(IEnumerable<Agents.AgentWorldData> fighters)
        {
            // Added before any branch, so both the lucky sneak and the fight show the vault
            // opening.
            Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.VAULT_OPENING);

            StringBuilder introPostBuilder = new StringBuilder();
            if (Librarian != null)
            {
                // On a winning toss nobody is moved or fought, so the text ends here and no one
                // dies.
                if (Coin.Toss())
                {
                    return Librarian.Identity.FirstName + " snuck into the archive. " + Librarian.HeSheIt() + " knew the layout of the room and was able to avoid the dead librarians. ";
                }

                introPostBuilder.AppendLine(Librarian.Identity.FirstName + " tried to sneak into the archive, but " + Librarian.HeSheIt(false) + " disturbed the dead librarians. ");
                // Everyone except the Librarian. More than three helpers collapse to "Everyone":
                // with 5 focal agents there are 4 others, giving "Everyone rushed in".
                var others = fighters.Where(f => f != Librarian);
                if (others.Count() > 3)
                    introPostBuilder.AppendLine("Everyone rushed in to help. ");
                else
                    introPostBuilder.AppendLine(others.FirstNames(true) + " rushed in to help. ");
            }

            // All fighters, including the Librarian, are placed in Room before the fight is
            // generated.
            foreach (var f in fighters)
            {
                f.Place.MoveTo(Room);
            }

            var zombieFight = new ZombieRoomFight(Room);
            zombieFight.Generate(Antags, 1f, -1, true);
            Cinematic.ParseWeaponItemUseToSounds(zombieFight.AllWeaponsUsed);

            // Flattens each agent's list of injuries into one list for the injury cinematics.
            var injuries = zombieFight.Injuries.Values.SelectMany(x => x).ToList();
            Cinematic.Injuries = Breach.GetInjuryCinematics(injuries);

            // An agent counts as dead when it is a key in the fight's Deaths. Obituaries are
            // attached only when at least one agent died.
            var dead = zombieFight.Deaths.Keys.ToHashSet();
            if (dead.Any())
            {
                Cinematic.Deaths = dead.Select(a => a.Status.Obituary).ToHashSet();
            }

            var survivors = fighters.Where(f => !dead.Contains(f)).ToHashSet();
            // On a total loss this message is returned alone, and any lines already in
            // introPostBuilder are dropped.
            if (!survivors.Any())
            {
                if (Librarian == null)
                    return dead.FirstNames(true) + " " + dead.WasWere(false) + " torn apart by the librarians. " + dead.HeSheItThey(true) + " " + dead.WasWere(false) + " lost to the mysteries of the hidden archive. ";
                else
                    return dead.FirstNames(true) + " " + dead.WasWere(false) + " torn apart by the zombies inside. " + dead.HeSheItThey(true) + " " + dead.WasWere(false) + " lost to the mysteries of the hidden archive. ";

            }
            
            if (Librarian == null)
                introPostBuilder.AppendLine(fighters.FirstNames(true) + " fought the dead librarians within. ");
            else
                introPostBuilder.AppendLine(fighters.FirstNames(true) + " fought the zombies within. ");

            // A partial loss names the dead first and then the survivors who fought on.
            if (dead.Any())
            {
                introPostBuilder.AppendLine(dead.FirstNames(true) + " " + dead.WasWere(false) + " torn apart, but " + survivors.FirstNames(true) + " fought them back. ");
                return introPostBuilder.ToString();
            }
            else
            {
                introPostBuilder.AppendLine(survivors.HeSheItThey(true) + " beat them down. ");
                return introPostBuilder.ToString();
            }
        }

        private string AngryAtInvestigation()
        {

            // A full success never causes anger. Otherwise the coin decides, so anger follows a
            // costly investigation half the time.
            if (_success || Coin.Toss())
                return string.Empty;
            // Set only on the paths that report anger.
            NoMotivation = true;
            return Camps.AllAngryAtCamp(Camps.Camps[(int)InitialOutcomeTree.TheyWantToGoIn]);
        }

        private string AngryAtBlock()
        {
            // A 50% chance that the blocking camp draws anger.
            if (Coin.Toss())
                return string.Empty;
            NoMotivation = true;
            return Camps.AllAngryAtCamp(Camps.Camps[(int)InitialOutcomeTree.TooDangerousToBreach]);
        }
    }
}
