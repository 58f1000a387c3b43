/*
 * A town event in which two groups of survivors argue over whether to run a machine that makes
 * tools. Initialise splits the focal agents into two camps and writes the intro and diary text. It
 * then builds two options, each with two outcomes: a main result, then a chance that the rest turn
 * angry at the camp that got its way. Option 1 rolls the first camp leader's MODIFY skill to make
 * tools, wreck the machine or do nothing. DoSuccess sets _success, which AngryAtAttempt reads, so
 * DoIt's outcome is added ahead of it.
 */
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates;
using Assets.Scripts.WorldData.Templates.Agents.Injuries;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using Dalrolin.Core;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive
{
    public class IncredibleMachine : ChoiceEvent
    {
        public override AgentWorldData PivotSurvivor { get { return null; } }

        #region Content
        /// <summary>
        /// Rebuilt on every read: all TOOL-category templates except those with the VIRTUAL
        /// property.
        /// </summary>
        public List<ArtifactTemplate> HighQualToolTemplates
        {
            get
            {
                return ArtifactTemplates.GetTemplatesOfCategory(ArtifactCategory.Flags.TOOL).Where(a => !a.HasProperty(ComponentTemplate.Flags.VIRTUAL)).ToList();
            }
        }

        public AgentTemplateManager InjuryTemplates
        {
            get { return this.Location.Town.Scenario.Data.AgentTemplateManager; }
        }

        public ArtifactTemplateManager ArtifactTemplates
        {
            get { return this.Location.Town.Scenario.Data.ArtifactTemplates; }
        }
        #endregion
    

        public MultiCamp Camps { get; set; }

        public IncredibleMachine(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents) 
            : base(template, location, focalAgents)
        {
        }

        /// <summary>
        /// Set only by DoSuccess. When set, AngryAtAttempt adds no anger.
        /// </summary>
        private bool _success { get; set; }


        #region Construction
        public override void Initialise()
        {
            // Focal agents are passed sorted from highest to lowest MODIFY skill. Leaders[1] and
            // Leaders[2] below, and Camps[1] and Camps[2] in ConfigureOptions, are read from this
            // object.
            Camps = new MultiCamp(FocalAgents.OrderByDescending(x => x.Personal.GetActualSkillScore(OrderTemplate.Flags.MODIFY)), true, false, 1, 2);

            UpdateIntroText("[IncredibleMachine - UPDATED TEXT - " + TimeManager.GameWorldTime + "] " + Camps.ToString());

            ConfigureOptions();

            AgentWorldData leader = Camps.Leaders[1];
            AgentWorldData minor = Camps.Leaders[2];

            StringBuilder builder = new StringBuilder();

            builder.Append(leader.Identity.FirstName + " found a machine that could produce useful tools. " + leader.HeSheIt(true) + " wants to use it. ");
            builder.Append(minor.Identity.FirstName + " thinks it's a waste of time, and might even be dangerous. ");

            UpdateIntroText(builder.ToString());

            StringBuilder diary = new StringBuilder();
            diary.Append(leader.Identity.FirstName + " found a machine that could produce useful tools. " + leader.HeSheIt(true) + " wanted to use it. ");
            diary.Append(minor.Identity.FirstName + " thought it was a waste of time, and might even be dangerous. ");

            DiaryEntry.AppendText(diary.ToString());
        }

        public override void ConfigureOptions()
        {
            // The ContainsKey checks keep any option that already exists and only add a missing
            // one, with its supporters taken from the matching camp.
            if (!Options.ContainsKey(1))
            {
                Options.Add(1, new EventOption { Supporters = Camps.Camps[1] });
            }

            if (!Options.ContainsKey(2))
            {
                Options.Add(2, new EventOption { Supporters = Camps.Camps[2] });
            }

            PrepareCinematic();

            Options[1].Title = "DO IT";
            Options[1].Description = "Try and make something";
            // The main outcome is added before the anger outcome, so _success is already set by
            // the time AngryAtAttempt runs, if outcomes run in list order.
            Options[1].ComplexOutcomes.Add(new BaseEventTemplate.ComplexOutcome(DoIt));
            Options[1].ComplexOutcomes.Add(new BaseEventTemplate.ComplexOutcome(AngryAtAttempt));

            Options[2].Title = "LEAVE IT";
            Options[2].Description = "Don't risk it";
            Options[2].ComplexOutcomes.Add(new BaseEventTemplate.ComplexOutcome(LeaveIt));
            Options[2].ComplexOutcomes.Add(new BaseEventTemplate.ComplexOutcome(AngryAtRefuse));
        }
        #endregion
        #region Outcomes
        private string DoIt()
        {
            DiaryEntry.AppendText(Camps.Leaders[1].Identity.FirstName + " thought it looked safe and started up the machine. ");

            AgentWorldData tinkerer = Camps.Leaders[1];
            float toolScore = tinkerer.Personal.GetActualSkillScore(OrderTemplate.Flags.MODIFY);

            // Below 0.5 the roll can only wreck the machine or do nothing. From 0.5 up it can only
            // succeed or do nothing. For example, with a score of 0.3 a roll of 0.2 wrecks it and
            // 0.4 does nothing; with a score of 0.8 a roll of 0.7 succeeds.
            if (toolScore < 0.5f)
            {
                return (Rng.Value <= toolScore) ? DoExplode(tinkerer) : NothingHappened(tinkerer);
            }

            return (Rng.Value <= toolScore) ? DoSuccess(tinkerer) : NothingHappened(tinkerer);
        }

        private string DoSuccess(AgentWorldData tinkerer)
        {
            Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.MACHINERY_WHIR);

            // This is set before the null-template check, so it stays true even when no items are
            // made.
            _success = true;

            ArtifactTemplate tool = NumericUtilities.Random(HighQualToolTemplates);

            if (tool == null)
            {
                return "[HIGH QUAL TOOLS NYI]";
            }

            List<ArtifactWorldData> created = new List<ArtifactWorldData>();

            for (int i = 0; i < 5; i++)
            {
                // The first two passes always make an item, and each of the other three needs a
                // fresh roll under the skill score. That gives two to five copies of one template.
                // For example, with a score of 0.6 and rolls of 0.1, 0.9 and 0.5, four items are
                // made.
                if ((i < 2) || (Rng.Value < tinkerer.Personal.GetActualSkillScore(OrderTemplate.Flags.MODIFY)))
                {
                    ArtifactWorldData newItem = new ArtifactWorldData(tool, true);
                    newItem.ChangeConcealment(ConcealmentState.Flags.VISIBLE);

                    ArtifactData.AddNewArtifact(newItem, Location, true);

                    created.Add(newItem);
                }
            }

            return tinkerer.HeSheIt(true) + " created " + created.GroupsAndCountsAsString(true, false, true, false) + ". ";
        }

        private string DoExplode(AgentWorldData tinkerer)
        {
            // Candidates are the other focal agents at full health, sorted by ascending FAcuity,
            // and the first of them is picked. If none qualify, the machine makes a massive noise
            // instead of hurting anyone.
            IOrderedEnumerable<AgentWorldData> strongest = FocalAgents.Where(x => (x != tinkerer) && (x.Status.GetHealthAsPercent() >= 1f)).OrderBy(x => x.Personal.FAcuity);

            if (strongest.Any())
            {

                AgentWorldData nearest = strongest.First();

                // On a coin toss the picked agent gets a concussion; otherwise the scrap only
                // narrowly misses them.
                if (Coin.Toss())
                {
                    InjuryTemplate injury = InjuryTemplates.GetInjury(InjuryTemplate.Flags.CONCUSSION);
                    nearest.Status.CauseInjury(injury, false);

                    return tinkerer.HeSheIt(true) + " had no idea what " + tinkerer.HeSheIt(false) + " was doing. The machine started rattling and moments later fell apart. " + nearest.Identity.FirstName + " was injured. ";
                }
                else
                {
                    return tinkerer.HeSheIt(true) + " had no idea what " + tinkerer.HeSheIt(false) + " was doing. The machine started rattling and moments later fell apart. Pieces of scrap metal flew around the room, narrowly missing " + nearest.Identity.FirstName + ". ";  
                }
            }

            return tinkerer.Identity.FirstName + " had no idea what " + tinkerer.HeSheIt(false) + " was doing. The machine started rattling and moments later it fell apart. " + SimpleEventOutcomeCreator.MakeMassiveNoise(Location, FocalAgents);
        }

        private string NothingHappened(AgentWorldData tinkerer)
        {
            Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.VAULT_SLAM_SHUT);
            // Marks the event as giving no motivation, the same flag the anger outcomes set.
            NoMotivation = true;
            return tinkerer.HeSheIt(true) + " gave it " + tinkerer.HisHerIts(false) +" best shot, but nothing happened. ";
        }

        private string LeaveIt()
        {
            Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.VAULT_SLAM_SHUT);
            return Camps.Leaders[2].Identity.FirstName + " shut the machine down. ";
        }

        private string AngryAtAttempt()
        {
            // No anger follows a successful attempt. Otherwise a coin toss decides, and on the
            // angry side NoMotivation is set and the text blames camp 1.
            if (_success || Coin.Toss())
            {
                return string.Empty;
            }

            NoMotivation = true;
            return Camps.AllAngryAtCamp(Camps.Camps[1]);
        }

        private string AngryAtRefuse()
        {
            // Same coin toss as AngryAtAttempt, but there is no success check, and the anger text
            // blames camp 2.
            if (Coin.Toss())
            {
                return string.Empty;
            }

            NoMotivation = true;
            return Camps.AllAngryAtCamp(Camps.Camps[2]);
        }
        #endregion
    }
}
