/*
 * Runs a choice in which a fog surrounds the location and one survivor wants to walk into it.
 * Agents ranked by popularity form SupporterCamps, whose focal agent becomes PivotSurvivor;
 * friends back letting that survivor go, and enemies back keeping the survivor inside. Letting the
 * survivor go gives them a night-terror modifier and calls NukeWalkers on the location. Refusing
 * only produces text. During configuration, each option may, on a coin toss, set NoMotivation and
 * carry the camps' default friend or enemy relation change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.GlobalFlags;
using Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Player.Diary;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using Dalrolin.Core;
using Dalrolin.Unity;
using ArtifactTemplateManager = Assets.Scripts.WorldData.Templates.ArtifactTemplateManager;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Assets.Scripts.WorldData.Modifiers;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive
{
    public class TheFog : ChoiceEvent
    {
        /// <summary>
        /// Reads Camps, so it throws if used before Initialise has set Camps; all the text and
        /// outcomes here go through it.
        /// </summary>
        public override AgentWorldData PivotSurvivor => Camps.FocalAgent;


        public SupporterCamps Camps { get; set; }

        /// <summary>
        /// Shortcut to the scenario's misc templates, where the NIGHT_TERROR modifier is looked up.
        /// </summary>
        public MiscTemplateManager Templates => Location.Town.Scenario.Data.MiscTemplates;

        public TheFog(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents) : base(template, location, focalAgents)
        {
        }

        public override void Initialise()
        {
            // Camps is built before ConfigureOptions and before any text, because PivotSurvivor
            // and the option supporters all come from it.
            Camps = new SupporterCamps(SocialData.GetAgentsOrderedByPopularity(FocalAgents));
            UpdateIntroText("[TheFog - UPDATED TEXT - " + TimeManager.GameWorldTime + "] " + Camps.ToString());
            ConfigureOptions();

            // First throws if either camp is empty, so the event needs at least one friend and one
            // enemy.
            var primaryFriend = Camps.Friends.First();
            var primaryEnemy = Camps.Enemies.First();

            var introBuilder = new StringBuilder();
            introBuilder.Append("An eerie fog has rolled in. It has surrounded the " + Location.Name.ToLower() + ". The area is completely silent - the zombies have disappeared. ");
            introBuilder.Append(PivotSurvivor.Identity.FirstName + " feels drawn to it. " + PivotSurvivor.HeSheIt() + " says there's something inside it and wants to investigate. ");
            introBuilder.AppendLine(primaryEnemy.Identity.FirstName + " thinks they should leave it alone. ");
            UpdateIntroText(introBuilder.ToString());

            var historyBuilder = new StringBuilder();
            historyBuilder.Append("An eerie fog rolled in. It surrounded the " + Location.Name.ToLower() + ". The area was completely silent - the zombies disappeared. ");
            historyBuilder.Append(PivotSurvivor.Identity.FirstName + " felt drawn to it. " + PivotSurvivor.HeSheIt() + " believed there was something inside it and wanted to investigate. ");
            historyBuilder.Append(primaryEnemy.Identity.FirstName + " thought " + PivotSurvivor.HeSheIt(false) + " should stay inside. ");
            historyBuilder.Append(primaryFriend.Identity.FirstName + " didn't see the harm in letting " + PivotSurvivor.Identity.FirstName + " take a look. ");

            DiaryEntry.AppendText(historyBuilder.ToString());
        }

        public override void ConfigureOptions()
        {
            // Existing option keys, with their supporters, survive a repeated call; titles and
            // outcomes below are still written each time.
            if (!Options.ContainsKey(1))
                Options.Add(1, new EventOption { Supporters = Camps.Friends });

            if (!Options.ContainsKey(2))
                Options.Add(2, new EventOption { Supporters = Camps.Enemies });

            var stoleFoodOption = Options[1];
            stoleFoodOption.Title = "DO IT";
            stoleFoodOption.Description = "Let " + PivotSurvivor.Identity.FirstName + " investigate";
            stoleFoodOption.ComplexOutcomes.Add(TryIt);
            // The coin is tossed while the options are configured, not when one is chosen, so
            // NoMotivation can already be set before the player picks. Either toss, or both, can
            // set it.
            if (Coin.Toss())
            {
                NoMotivation = true;
                stoleFoodOption.ComplexOutcomes.Add(Camps.DefaultEnemyRelationChange);
            }

            var angerSatisfyOption = Options[2];
            angerSatisfyOption.Title = "REFUSE";
            angerSatisfyOption.Description = "Wait for the fog to clear";
            angerSatisfyOption.ComplexOutcomes.Add(Refuse);
            if (Coin.Toss())
            {
                NoMotivation = true;
                angerSatisfyOption.ComplexOutcomes.Add(Camps.DefaultFriendRelationChange);
            }
        }

        string TryIt()
        {
            DiaryEntry.Milestones.Add(new Milestone(Milestone.MilestoneTypes.DID_WALK_IN_FOG, true, 1));

            Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.DARK_LIGHTNING);
            // The night-terror modifier is assigned with a null second argument, and NukeWalkers
            // is called for this location to match the story of the zombies vanishing.
            PivotSurvivor.Status.Modifiers.AssignModifier(this.Templates.GetModifier(Modifier.Flags.NIGHT_TERROR), null);
            this.Location.Town.Zombies.NukeWalkers(this.Location, true);

            var stayedOutLonger = PivotSurvivor.Identity.FirstName + " walked out into the fog. ";
            stayedOutLonger += "Soon after, the fog cleared and any zombies milling around had disappeared. ";
            stayedOutLonger += PivotSurvivor.Identity.FirstName + " was found sleeping on the ground. ";
            stayedOutLonger += PivotSurvivor.HeSheIt() + " said " + PivotSurvivor.HeSheIt(false) + " had a bad dream and doesn't want to talk about it. ";
            stayedOutLonger += PivotSurvivor.HeSheIt() + " looks shaken up and timid. ";

            return stayedOutLonger;
        }

        string Refuse()
        {
            // The first enemy speaks for the refusal; this is the same agent named in the intro as
            // wanting to leave the fog alone.
            var enemy = Camps.Enemies.First();
            return enemy.Identity.FirstName + " blocked the entrance and refused to let " + PivotSurvivor.Identity.FirstName + " leave. ";
        }
    }
}
