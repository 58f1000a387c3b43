/*
 * Base for events that offer numbered options. Subclasses fill Options in ConfigureOptions, each
 * option holding its supporting agents and outcome delegates, and Execute runs the chosen one at
 * most once. Execute appends every outcome's text to the diary entry. Then, unless an outcome set
 * NoMotivation, it either demotivates the agents who did not back the choice or motivates those
 * who did. It finishes by attaching the cinematic, registering the entry, logging the run and
 * resuming the phase manager toward PREPARE_ORDER. Outcomes talk to Execute only through the
 * shared flags DoMotivate, DoDemotivate and NoMotivation.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.Managers;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Modifiers;
using Assets.Scripts.WorldData.Phases;
using Assets.Scripts.WorldData.Templates.Places;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using Dalrolin.Core;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive
{
    public abstract class ChoiceEvent : InteractiveEvent
    {
        /// <summary>
        /// Agent left out of both motivation passes; null leaves out nobody.
        /// </summary>
        public abstract AgentWorldData PivotSurvivor { get; }

        public abstract void ConfigureOptions();

        public bool DoDemotivate = true;
        public bool DoMotivate = true;
        public bool HasExecuted = false;
        /// <summary>
        /// Set by outcomes to skip the whole motivation step, whatever DoMotivate and DoDemotivate
        /// hold.
        /// </summary>
        public bool NoMotivation = false;
        
        protected ChoiceEvent(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents) : base(template, location, focalAgents)
        {
            // These run before the subclass constructor body, so they always happen before any
            // subclass Initialise.
            PrepareCinematic();
            InitialiseEntry();
        }

        public override void Execute(int choice = 1)
        {
            // Once set, any later call does nothing, whatever choice it passes. The choice must be
            // a key of Options.
            if (HasExecuted) return;
            HasExecuted = true;

            InitialiseEntry();

            // Complex outcomes run before simple ones, each list in order, and any of them may
            // change the flags read below.
            foreach (BaseEventTemplate.ComplexOutcome complexOutcome in Options[choice].ComplexOutcomes)
            {
                DiaryEntry.AppendText(complexOutcome());
            }

            foreach (BaseEventTemplate.SimpleOutcome simpleOutcome in Options[choice].SimpleOutcomes)
            {
                string text = simpleOutcome(Location, FocalAgents);
                DiaryEntry.AppendText(text);
            }

            if (!NoMotivation)
            {
                // With both flags on, a coin toss picks exactly one branch: true demotivates the
                // non-supporters, false motivates the supporters.
                if (DoDemotivate && DoMotivate)
                {
                    if (Coin.Toss()) TryDemotivate(FocalAgents.Where(fa => !Options[choice].Supporters.Contains(fa)));
                    else TryMotivate(FocalAgents.Where(fa => Options[choice].Supporters.Contains(fa)));
                }
                else if (DoDemotivate)
                {
                    TryDemotivate(FocalAgents.Where(fa => !Options[choice].Supporters.Contains(fa)));
                }
                else if (DoMotivate)
                {
                    TryMotivate(FocalAgents.Where(fa => Options[choice].Supporters.Contains(fa)));
                }
            }

            // The cinematic is attached only after every outcome has had the chance to add custom
            // effects to it.
            if (Cinematic != null) DiaryEntry.AttachCinematicData(Cinematic);

            Diary.RegisterEntry(DiaryEntry);

            Events.LogEventRun(this, TimeManager.GameWorldTime);

            // Unpausing and advancing to PREPARE_ORDER come last, after the diary entry is
            // registered and the run is logged.
            Singleton<DataManager>.Instance.PhaseManager.IsPaused = false;
            Singleton<DataManager>.Instance.PhaseManager.ProcessToPhase(Phase.Phases.PREPARE_ORDER);
        }

        private void TryDemotivate(IEnumerable<AgentWorldData> agents)
        {
            List<AgentWorldData> livingAgents = agents.Living().ToList();
            // With no living agents the method returns without writing anything. Removing the
            // pivot below can still leave an empty list, which the loop then skips.
            if (livingAgents.Any() == false) return;
            if (PivotSurvivor != null && livingAgents.Contains(PivotSurvivor)) livingAgents.Remove(PivotSurvivor);

            List<AgentWorldData> demotivated = new List<AgentWorldData>();
            Modifier demotivate = Location.Town.Scenario.Data.MiscTemplates.GetModifier(Modifier.Flags.DEMOTIVATED);
            foreach (AgentWorldData agent in livingAgents)
            {
                float grit = agent.Personal.FGrit;
                // An agent resists only when the roll is below their grit: grit 0.8 resists a roll
                // of 0.3 but is demotivated by a roll of 0.85.
                if (Rng.Value >= grit)
                {
                    agent.Status.Modifiers.AssignModifier(demotivate);
                    demotivated.Add(agent);
                }
            }

            // If nobody was demotivated, no text is added to the diary.
            if (!demotivated.Any()) return;
            DiaryEntry.AppendText(demotivated.FirstNames(true) + " " + demotivated.IsAre(false) + " feeling demotivated. ");
        }

        private void TryMotivate(IEnumerable<AgentWorldData> agents)
        {
            List<AgentWorldData> livingAgents = agents.Living().ToList();
            if (livingAgents.Any() == false) return;
            if (PivotSurvivor != null && livingAgents.Contains(PivotSurvivor)) livingAgents.Remove(PivotSurvivor);

            Modifier demotivate = Location.Town.Scenario.Data.MiscTemplates.GetModifier(Modifier.Flags.DEMOTIVATED);
            List<AgentWorldData> motivated = new List<AgentWorldData>();
            foreach (AgentWorldData agent in livingAgents)
            {
                // Only agents for whom UnassignModifier reports the DEMOTIVATED modifier as
                // removed count as motivated.
                if (agent.Status.Modifiers.UnassignModifier(demotivate)) motivated.Add(agent);
            }

            // If nobody had the modifier, a group of two or more gains +1 on relationships among
            // themselves. A single agent with nothing removed gets no change and no text.
            if (!motivated.Any() && livingAgents.Count > 1)
            {
                Location.Town.Players.ActivePlayer.Social.AdjustRelationshipAmongGroup(livingAgents, 1);

                DiaryEntry.AppendText(livingAgents.FirstNames(true) + " " + livingAgents.IsAre(false) + " getting along better with each other. ");
            }
            else if (motivated.Any())
            {
                DiaryEntry.AppendText(motivated.FirstNames(true) + " " + motivated.IsAre(false) + " feeling motivated. ");
            }
        }

        /// <summary>
        /// Returns a plain-text summary of the label, location, focal agents and option count. It
        /// is virtual so subclasses can extend it.
        /// </summary>
        public virtual string GetInspection()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Event: " + Template.Label);
            sb.AppendLine("At: " + Location.NameAndCoord);
            sb.AppendLine("Focal agents: " + FocalAgents.FirstNames(true));
            sb.AppendLine("Options: " + Options.Count);
            return sb.ToString();
        }
    }
}
