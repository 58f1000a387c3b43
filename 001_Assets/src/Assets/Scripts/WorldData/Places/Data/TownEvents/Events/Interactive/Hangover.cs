/*
 * Runs a two-choice event in which one focal survivor finds alcohol and the group argues over
 * drinking it. Initialise picks the party person and builds a MultiCamp over the focal agents,
 * using the two enum values as camp keys. It then registers the options and writes the intro and
 * diary text, phrased by the size of each camp. The drink option runs DoIt, which gives every
 * focal agent the hangover modifier and changes their relationships. The refuse option registers
 * Refuse and AngryAtRefuse, which both read the refusing camp.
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
    public class Hangover : ChoiceEvent
    {
        /// <summary>
        /// The values serve both as option keys and as indices into Camps.Camps and Camps.Leaders,
        /// so they must match the keys passed to MultiCamp.
        /// </summary>
        private enum InitialOutcomeTree
        {
            LetThemPartyAngerCamp = 1,
            DontTheyDeserve = 2
        }

        public override Agents.AgentWorldData PivotSurvivor { get { return null; } }
        public Player.MultiCamp Camps { get; set; }
        public Agents.AgentWorldData PartyPerson { get; private set; }
        /// <summary>
        /// Resolved through Location.Town.Scenario on every access, so Location must belong to a
        /// town when DoIt runs.
        /// </summary>
        public Templates.MiscTemplateManager Templates { get { return Location.Town.Scenario.Data.MiscTemplates; } }
        public Hangover(BaseEventTemplate template, Location location, IEnumerable<Agents.AgentWorldData> focalAgents) : base(template, location, focalAgents)
        {
        }
        public override void Initialise()
        {
            // Ascending sort by base GRIT, so this is the focal agent with the lowest grit. Ties
            // keep their input order because OrderBy is stable. First throws if FocalAgents is
            // empty.
            PartyPerson = FocalAgents.OrderBy(x => x.Personal.GetBaseVawg(Vawg.Flags.GRIT)).First();
            // OrderByDescending on a bool puts true first, so PartyPerson leads the sequence. For
            // example, [A, B, C] with B as the party person becomes [B, A, C].
            Camps = new MultiCamp(FocalAgents.OrderByDescending(x => x == PartyPerson), true, false, (int)InitialOutcomeTree.LetThemPartyAngerCamp, (int)InitialOutcomeTree.DontTheyDeserve);
            UpdateIntroText("[Hangover - UPDATED TEXT - " + TimeManager.GameWorldTime + "] " + Camps);
            // Runs before the camps are read for text, and it needs Camps to be set already.
            ConfigureOptions();
            var leader = Camps.Leaders[(int)InitialOutcomeTree.DontTheyDeserve];
            var noCampers = Camps.Camps[(int)InitialOutcomeTree.DontTheyDeserve];
            var introBuilder = new StringBuilder();
            introBuilder.Append(PartyPerson.Identity.FirstName + " found a stash of booze. ");
            var supportingCamp = Camps.Camps[(int)InitialOutcomeTree.LetThemPartyAngerCamp];
            // A one-member camp is named by PartyPerson's pronoun with a singular verb. A larger
            // camp lists its first names with a plural verb.
            if (supportingCamp.Count == 1)
                introBuilder.Append(PartyPerson.HeSheIt() + " wants to have some fun. ");
            else
                introBuilder.Append(supportingCamp.FirstNames(true) + " want to have some fun. ");
            if (noCampers.Count == 1)
                introBuilder.Append(leader.Identity.FirstName + " thinks it would be a bad idea. ");
            else
                introBuilder.Append(noCampers.FirstNames(true) + " think it would be a bad idea. ");

            UpdateIntroText(introBuilder.ToString());

            var entryBuilder = new StringBuilder();
            // The diary version is in the past tense and adds the location name in lower case.
            entryBuilder.AppendLine(PartyPerson.Identity.FirstName + " found a stash of booze at the " + Location.Name.ToLower() + ". ");

            if (supportingCamp.Count == 1)
                entryBuilder.Append(PartyPerson.HeSheIt() + " wanted to have some fun. ");
            else
                entryBuilder.Append(supportingCamp.FirstNames(true) + " wanted to have some fun. ");
            if (noCampers.Count == 1)
                entryBuilder.Append(leader.Identity.FirstName + " thought it would be a bad idea. ");
            else
                entryBuilder.Append(noCampers.FirstNames(true) + " thought it would be a bad idea. ");
            DiaryEntry.AppendText(entryBuilder.ToString());
        }

        public override void ConfigureOptions()
        {
            // Refuse later adds an effect to Cinematic, which this class prepares only here.
            PrepareCinematic();
            // The key guards stop a repeated call from adding the same option twice. Supporters
            // are taken from the camp lists at the time of the first call.
            if (!Options.ContainsKey((int)InitialOutcomeTree.LetThemPartyAngerCamp))
                Options.Add((int)InitialOutcomeTree.LetThemPartyAngerCamp, new EventOption { Supporters = Camps.Camps[(int)InitialOutcomeTree.LetThemPartyAngerCamp] });
            if (!Options.ContainsKey((int)InitialOutcomeTree.DontTheyDeserve))
                Options.Add((int)InitialOutcomeTree.DontTheyDeserve, new EventOption { Supporters = Camps.Camps[(int)InitialOutcomeTree.DontTheyDeserve] });
            Options[(int)InitialOutcomeTree.LetThemPartyAngerCamp].Title = "DO IT";
            Options[(int)InitialOutcomeTree.LetThemPartyAngerCamp].Description = "Drink the booze";
            Options[(int)InitialOutcomeTree.LetThemPartyAngerCamp].ComplexOutcomes.Add(new BaseEventTemplate.ComplexOutcome(DoIt));
            Options[(int)InitialOutcomeTree.DontTheyDeserve].Title = "LEAVE IT";
            Options[(int)InitialOutcomeTree.DontTheyDeserve].Description = "Throw it away";
            Options[(int)InitialOutcomeTree.DontTheyDeserve].ComplexOutcomes.Add(new BaseEventTemplate.ComplexOutcome(Refuse));
            // LEAVE IT carries two outcomes: the refusal text and the anger text aimed at the
            // refusing camp.
            Options[(int)InitialOutcomeTree.DontTheyDeserve].ComplexOutcomes.Add(new BaseEventTemplate.ComplexOutcome(AngryAtRefuse));
        }


        public string DoIt()
        {
            // The modifier is fetched once, and that one instance is assigned to every focal agent
            // in the loop below.
            var hangoverMod = Templates.GetModifier(Modifier.Flags.HANGOVER);
            DiaryEntry.Milestones.Add(new Milestone(Milestone.MilestoneTypes.DID_PARTY_TIME, true, 1));
            foreach (AgentWorldData agent in FocalAgents)
            {
                // Apply debuffs
                agent.Status.Modifiers.AssignModifier(hangoverMod);
            }
            // The first focal agent's controller supplies the social data used for the whole
            // group.
            var socialData = FocalAgents.First().Controller.Social;
            // The && short-circuits, so the coin is tossed only when the average is above 0.5. For
            // example, an average of 0.6 plus a winning toss randomises relationships, while 0.4
            // goes straight to the +10 branch.
            if (socialData.GetAverageRelationships(FocalAgents) > 0.5f && Coin.Toss())
            {
                socialData.RandomiseRelationships(FocalAgents);
                return
                    "They drank the secret stash of booze. Nobody remembers anything and their relationships have changed. One thing's for certain: the hangover will last a long time. ";
            }
            else
            {
                // Raises every relationship inside the group by 10. This is also the path taken
                // when the coin toss loses.
                socialData.AdjustRelationshipAmongGroup(FocalAgents, 10);
                return
                    "They drank the secret stash of booze. They are getting along better than ever, but they'll be hungover for a long time. ";
            }
        }

        public string Refuse()
        {
            Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.GLASS_BREAKING);
            // Names the first member of the refusing camp, which must be non-empty or First
            // throws.
            return Camps.Camps[(int)InitialOutcomeTree.DontTheyDeserve].First().Identity.FirstName + " threw the booze away. ";
        }


        private string AngryAtRefuse()
        {
            return Camps.AllAngryAtCamp(Camps.Camps[(int)InitialOutcomeTree.DontTheyDeserve]);
        }

    }
}
