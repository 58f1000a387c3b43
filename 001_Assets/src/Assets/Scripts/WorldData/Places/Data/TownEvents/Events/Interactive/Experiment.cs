/*
 * Runs a hospital event in which a voice offers to heal the group, split into a camp for trying it
 * (1) and a camp against (2). Initialise picks a treatment room, forms the two camps, builds the
 * options through ConfigureOptions, and writes intro and diary text. Choosing option 1 runs TryIt:
 * it heals each agent, gives it one random modifier from a fixed set and moves it to another
 * building. Execute then writes one diary entry per building the agents woke up in. Option 2
 * yields the refusal text and may make everyone angry at the refusing camp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using Assets.Scripts.WorldData.Modifiers;
using Dalrolin.Core;
using Dalrolin.Unity;
using Dalrolin;
using Milestone = Assets.Scripts.WorldData.Player.Diary.Categories.Milestone;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive
{
    public class Experiment : ChoiceEvent
    {
        public override AgentWorldData PivotSurvivor => null;
        public MultiCamp Camps { get; set; }

        public Templates.MiscTemplateManager Templates => Location.Town.Scenario.Data.MiscTemplates;

        public Partition TreatmentRoom { get; private set; }

        public Experiment(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents)
            : base(template, location, focalAgents)
        {
        }

        public override void Initialise()
        {
            // Children that are not Partition make Cast throw. Shuffling first and then using a
            // stable sort keeps a random order within each group, so the result is a random room
            // whose template name contains "ward" if one exists, otherwise a random room. With no
            // rooms at all, First throws.
            TreatmentRoom = Location.Hierarchy.Children.Cast<Partition>().ToList().Shuffle().Where(r => r.IsRoom).OrderByDescending(r => r.Template.Name.ToLower().Contains("ward")).First();

            // Lowest health percentage wins; on a tie the agent earliest in FocalAgents is taken.
            var mostInjured = FocalAgents.OrderBy(x => x.Status.GetHealthAsPercent()).First();
            // Sorting on a bool in descending order puts true first, so the most injured agent is
            // handed to MultiCamp first and the rest keep their order.
            Camps = new MultiCamp(FocalAgents.OrderByDescending(x => x == mostInjured), true, false, 1, 2);
            UpdateIntroText("[Experiment - UPDATED TEXT - " + TimeManager.GameWorldTime + "] " + Camps);
            ConfigureOptions();

            // The intro text below treats the leader of camp 1 as the one who wants the treatment
            // and the leader of camp 2 as the one who objects.
            var sup = Camps.Leaders[1];
            var anti = Camps.Leaders[2];

            var sb = new StringBuilder();
            // The one FakeAgent is used only for its pronouns, so the intro and the diary refer to
            // the voice the same way.
            var mystery = new FakeAgent();

            sb.Append("A mysterious voice spoke over the hospital's PA system. ");
            sb.Append(mystery.HeSheIt(true) + " says " + mystery.HeSheIt() + " is a scientist. " + mystery.HeSheIt(true) + " can restore everyone to perfect health, but there may be side effects. Nothing too serious, " + mystery.HeSheIt() + " adds. ");
            sb.AppendLine(sup.Identity.FirstName + " wants to try it, but " + anti.Identity.FirstName + " thinks the idea is completely ridiculous. ");

            UpdateIntroText(sb.ToString());

            var db = new StringBuilder();

            // Same account as the intro but in past tense, because it goes into the diary.
            db.Append("A mysterious voice spoke over the hospital's PA system. ");
            db.Append(mystery.HeSheIt(true) + " said " + mystery.HeSheIt() + " was a scientist. " + mystery.HeSheIt(true) + " could restore everyone to perfect health, but there may be side effects. Nothing too serious, " + mystery.HeSheIt() + " added. ");
            db.AppendLine(sup.Identity.FirstName + " wanted to try it, but " + anti.Identity.FirstName + " thought the idea was ridiculous. ");

            DiaryEntry.AppendText(db.ToString());
        }

        /// <summary>
        /// TryIt gives each agent one of these five flags. Execute has a narration branch for
        /// exactly these five and throws if none of them is present, so a flag added here needs a
        /// matching branch there.
        /// </summary>
        private static readonly HashSet<Modifier.Flags> mods = new HashSet<Modifier.Flags>()
        {
            Modifier.Flags.COMBAT_READY,
            Modifier.Flags.HIGH_METABOLISM,
            Modifier.Flags.AMNESIA,
            Modifier.Flags.MONOPHOBIA,
            Modifier.Flags.LONER
        };

        /// <summary>
        /// Options are created only when missing, so supporters set on a first call stay in place.
        /// Titles, descriptions and outcome delegates are assigned on every call.
        /// </summary>
        public override void ConfigureOptions()
        {
            PrepareCinematic();

            if (!Options.ContainsKey(1))
                Options.Add(1, new EventOption { Supporters = Camps.Camps[1] });

            if (!Options.ContainsKey(2))
                Options.Add(2, new EventOption { Supporters = Camps.Camps[2] });

            Options[1].Title = "DO IT";
            Options[1].Description = "Try the experiment";
            Options[1].ComplexOutcomes.Add(new BaseEventTemplate.ComplexOutcome(TryIt));

            Options[2].Title = "REFUSE";
            Options[2].Description = "Ignore the voice";
            Options[2].ComplexOutcomes.Add(new BaseEventTemplate.ComplexOutcome(Ignore));
            // Option 2 runs two outcomes: the refusal text, then a possible outburst of anger.
            Options[2].ComplexOutcomes.Add(new BaseEventTemplate.ComplexOutcome(AngryAtRefuse));
        }

        private string TryIt()
        {
            DiaryEntry.Milestones.Add(new Milestone(Milestone.MilestoneTypes.DID_EXPERIMENT, true, 1));
            NoMotivation = true;
            // Houses sort ahead of other buildings, and the event's own location is left out. One
            // destination is taken per focal agent, so each agent has its own slot by index.
            var destinations = Town.TownMap.Buildings.Where(building => building != Location).OrderByDescending(building => building.Name.ToLower() == "house").Take(FocalAgents.Count).ToList();
            if (destinations.Count() < FocalAgents.Count)
                throw new Exception("Couldn't find enough target locations for experiment, which should be impossible. Check conditions, town generation, and destroyed locations");

            var teleportList = new Dictionary<AgentWorldData, Location>();
            var modMap = new Dictionary<AgentWorldData, Modifier>();
            foreach (var agent in FocalAgents)
            {
                // The agent is taken off any order here before it is moved to another building.
                Location.Orders.TryRemoveAgentFromOrderHere(agent);

                agent.Status.ClearInjuries();
                agent.Status.Rest = 1;
                agent.Status.Satiation = 1;
                agent.Status.Hygiene = 1;
                // The draw is separate for each agent, so several agents can end up with the same
                // flag.
                var mod = Templates.GetModifier(mods.Random());
                modMap.Add(agent, mod);
                agent.Status.Modifiers.AssignModifier(mod);

                // Agents that got the same modifier as an earlier agent join that agent's
                // building. For example, with agents A, B and C: A gets AMNESIA and goes to
                // destinations[0], B gets LONER and goes to destinations[1], and C gets AMNESIA
                // and joins A, so destinations[2] is never used.
                var matchingTupleKvp = modMap.Where(kvp => kvp.Value == mod && kvp.Key != agent);

                if (matchingTupleKvp.Any())
                {
                    var otherAgent = matchingTupleKvp.First().Key;
                    // The earlier agent is already in teleportList because the loop adds every
                    // agent before moving on.
                    teleportList.Add(agent, teleportList[otherAgent]);
                }
                else
                {
                    teleportList.Add(agent, destinations.ElementAt(FocalAgents.IndexOf(agent)));
                }

                // The destination is cleared of sleeping zombies and marked BREACHED before the
                // agent arrives there.
                Location.Town.Zombies.NukeSleepers(teleportList[agent]);
                teleportList[agent].VisitState = Location.VisitStates.BREACHED;
                agent.Place.MoveTo(teleportList[agent]);
            }

            var sb = new StringBuilder();
            sb.AppendLine("The group agreed to take the treatment. At the very least, all their wounds would be treated. ");
            sb.AppendLine("The moment they entered " + TreatmentRoom.NameWithArticleAndOrdinal.ToLower() + ", they blacked out. ");
            return sb.ToString();
        }

        /// <summary>
        /// base.Execute runs the chosen option's outcomes first. For option 1 that is TryIt, which
        /// has already moved the agents by the time the grouping below runs.
        /// </summary>
        public override void Execute(int choice = 1)
        {
            base.Execute(choice);

            if (choice == 2)
                return;

            // After TryIt, agents share a building only when they share a modifier, so each group
            // here has one flag and gets one diary entry.
            foreach (var place in FocalAgents.GroupBy(agent => agent.Place.CurrentLocation).Select(grp => grp).ToList())
            {
                var loc = place.Key;
                var agents = place.ToList();
                // This is simply the group's first agent in FocalAgents order. Its flag stands for
                // the whole group because all group members share it.
                var worstAgent = agents.First();
                var sb = new StringBuilder();

                if (worstAgent.Status.Modifiers.GetMods().Any(x => x.Flag == Modifier.Flags.COMBAT_READY))
                {
                    sb.Append(agents.FirstNames() + " woke up in the " + loc.Name.ToLower() + ", ready for action. ");
                }
                else if (worstAgent.Status.Modifiers.GetMods().Any(x => x.Flag == Modifier.Flags.HIGH_METABOLISM))
                {
                    sb.Append(agents.FirstNames() + " woke up confused and disoriented. " + agents.HeSheItThey(true) +
                              " " + (agents.Count == 1 ? "feels" : "feel") +
                              " like " + agents.HeSheItThey() + " " + agents.HasHave() +
                              " eaten a large meal. ");
                }
                else if (worstAgent.Status.Modifiers.GetMods().Any(x => x.Flag == Modifier.Flags.AMNESIA))
                {
                    sb.Append(agents.FirstNames() + " " +
                              agents.HasHave() + " no recollection of what just happened or " +
                              "how " + agents.HeSheItThey() +
                              " got here. In fact, " + agents.HeSheItThey() + " can't remember much of anything else. ");
                }
                else if (worstAgent.Status.Modifiers.GetMods().Any(x => x.Flag == Modifier.Flags.MONOPHOBIA))
                {
                    // The wording depends on whether the agent woke up alone or with others.
                    if (agents.Count == 1)
                    {
                        sb.Append(agents.FirstNames() + " is afraid of being alone. ");
                    }
                    else
                    {
                        sb.Append(agents.FirstNames() + " don't know what's going on, but at least they aren't alone. ");
                    }
                }
                else if (worstAgent.Status.Modifiers.GetMods().Any(x => x.Flag == Modifier.Flags.LONER))
                {
                    sb.Append(agents.FirstNames() + " " + (agents.Count == 1 ? "doesn't" : "don't") + " know how " +
                              agents.HeSheItThey() + " got here, but " + agents.HeSheItThey() +
                              " would prefer to be alone right now. ");
                }
                else
                    throw new Exception("Couldn't find an experiment modifier, which should be impossible");

                var entry = new SimpleEntry(loc, sb.ToString());

                Diary.RegisterEntry(entry);
            }
        }

        private string Ignore()
        {
            // The first member of the refusing camp is named as the one who won the argument.
            return Camps.Camps[2].First().Identity.FirstName + " won the argument. Why would they trust a mysterious voice in an abandoned hospital? ";
        }

        private string AngryAtRefuse()
        {
            // When the toss returns true, no anger text is added and motivation is left unchanged.
            if (Coin.Toss())
                return string.Empty;
            NoMotivation = true;
            // Otherwise all agents become angry at the camp that refused, and the resulting text
            // is returned.
            return Camps.AllAngryAtCamp(Camps.Camps[2]);
        }

        public override string GetInspection()
        {
            // The debug inspection text ends with the current camp breakdown.
            var sb = new StringBuilder(base.GetInspection());
            sb.AppendLine(Camps.ToString());
            return sb.ToString();
        }
    }
}
