/*
 * Runs a two-way choice in which an injured stranger asks for bandages: one camp backs handing
 * over medical supplies and the other backs sending him away. Priests are moved to the front of
 * the agent order before the camps are built. Initialise builds the camps, then the options, then
 * writes the intro and diary text naming each camp's leader. Choosing to help destroys a share of
 * a pool of visible medical items at the location and reports what was given. Choosing to refuse
 * adds a door-slam effect to the cinematic. Either way, an anger outcome aimed at the winning camp
 * is attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates.Agents;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using Dalrolin.Core;
using Dalrolin.Unity;
using Assets.Scripts.WorldData.GlobalFlags;
using Assets.Scripts.WorldData.Agents;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive
{
    public class Samaritan : ChoiceEvent
    {
        /// <summary>
        /// No single survivor drives this event; the conflict is carried by the camps instead.
        /// </summary>
        public override AgentWorldData PivotSurvivor => null;


        public MultiCamp Camps { get; set; }

        public Samaritan(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents) : base(template, location, focalAgents)
        {
        }

        public override void Initialise()
        {
            // Sorting descending on a boolean puts every priest before the other agents, and
            // OrderByDescending keeps the original order among equals. Camps has to exist before
            // ConfigureOptions runs, because that method reads Camps.Camps.
            Camps = new MultiCamp(
                FocalAgents.OrderByDescending(x => x.Personal.Occupation.Flag == Occupation.Flags.PRIEST),
                true, false, 1, 2);

            ConfigureOptions();

            // Camp leaders are read only after ConfigureOptions has run, and the same two agents
            // are named in both the intro and the diary text.
            var survivor1 = Camps.Leaders[1];
            var survivor2 = Camps.Leaders[2];

            // Intro text
            var introBuilder = new StringBuilder();
            introBuilder.AppendLine("An injured man approached the " + Location.Name.ToLower() + ". He doesn't want to stay - he just wants some bandages. ");
            introBuilder.AppendLine(survivor1.Identity.FirstName + " wants to give him some medical supplies. ");
            introBuilder.AppendLine(survivor2.Identity.FirstName + " would prefer to keep them. ");
            UpdateIntroText(introBuilder.ToString());

            var historyBuilder = new StringBuilder();
            historyBuilder.AppendLine("An injured man approached the " + Location.Name.ToLower() + ". He didn't want to stay - he just wanted some bandages. ");
            historyBuilder.AppendLine(survivor1.Identity.FirstName + " wanted to help him, but " + survivor2.Identity.FirstName + " wanted to send him away. ");
            DiaryEntry.AppendText(historyBuilder.ToString());
        }

        public override void ConfigureOptions()
        {
            // The ContainsKey guards keep option entries that already exist, along with their
            // supporter lists, if configuration runs again. Titles, descriptions and outcomes
            // below are still written on every call.
            if (!Options.ContainsKey(1))
                Options.Add(1, new EventOption { Supporters = Camps.Camps[1] });

            if (!Options.ContainsKey(2))
                Options.Add(2, new EventOption { Supporters = Camps.Camps[2] });

            var stoleFoodOption = Options[1];
            stoleFoodOption.Title = "DO IT";
            stoleFoodOption.Description = "Give medical supplies";
            stoleFoodOption.ComplexOutcomes.Add(TryIt);
            stoleFoodOption.ComplexOutcomes.Add(AngryAtAgree);

            var angerSatisfyOption = Options[2];
            angerSatisfyOption.Title = "REFUSE";
            angerSatisfyOption.Description = "Send him away";
            angerSatisfyOption.ComplexOutcomes.Add(Refuse);
            angerSatisfyOption.ComplexOutcomes.Add(AngryAtRefuse);
        }



        string TryIt()
        {
            DiaryEntry.Milestones.Add(new Milestone(Milestone.MilestoneTypes.DID_GOOD_SAMARITAN, true, 1));

            // The pool is shuffled and then fixed with ToList, so the Count check and the later
            // enumeration see the same order. Items that are not visible are dropped, and
            // bandaging items move to the front; the stable sort keeps the shuffled order within
            // each group. At most 14 items are kept.
            var medicalSupplies = Location.Artifacts.GetArtifactsOfPrimaryCategory(ArtifactCategory.Flags.MEDICAL, true)
                .Shuffle().ToList()
                .Where(a => a.Concealment.Flag == ConcealmentState.Flags.VISIBLE)
                .OrderByDescending(a => a.HasProperty(ComponentTemplate.Flags.BANDAGING)).Take(14);

            var medicalSupplies_Count = medicalSupplies.Count();

            // With fewer than three visible medical items this outcome throws, so the location
            // must hold at least three when this option is chosen.
            if (medicalSupplies_Count < 3)
            {
                throw new Exception("Tried to find meds for samaritan, but there's less than three supplies. ");
            }

            // The items chosen by TakePercent(0.5f) from the capped pool are both the ones
            // destroyed and the ones listed in the returned text.
            var suppliesToGive = medicalSupplies.TakePercent(0.5f);
            DestroyMeds(suppliesToGive);


            // The first member of camp 1 is credited with handing the supplies over.
            var primarySupporter = Camps.Camps[1].First();
            var globalFlag = new GlobalFlag(GlobalData.CoreFlags.HELPED_SAMARITAN, true);
            globalFlag.Boolean = true;
            return primarySupporter.Identity.FirstName + " handed over " + suppliesToGive.GroupsAndCountsAsString() + ". " +
                "The man took them gratefully and said he'll return the favour some day. ";
        }



        void DestroyMeds(IEnumerable<ArtifactWorldData> toDestroy)
        {
            foreach (var a in toDestroy) a.Destroy();
        }

        string Refuse()
        {
            // The cinematic is prepared before the door-slam effect is queued on it; TryIt adds no
            // effect and skips this step.
            this.PrepareCinematic();
            Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.DOOR_SLAM);
            var primaryRefuser = Camps.Camps[2].First();
            var globalFlag = new GlobalFlag(GlobalData.CoreFlags.HELPED_SAMARITAN, true);
            globalFlag.Boolean = false;

            return primaryRefuser.Identity.FirstName + " refused. The man begged for help and said he could help us in return, but " + primaryRefuser.Identity.FirstName + " slammed the door. ";
        }

        /// <summary>
        /// Each anger outcome returns the text from Camps.AllAngryAtCamp for the camp that backed
        /// the chosen option.
        /// </summary>
        string AngryAtAgree() => Camps.AllAngryAtCamp(Camps.Camps[1]);
        string AngryAtRefuse() => Camps.AllAngryAtCamp(Camps.Camps[2]);
    }
}
