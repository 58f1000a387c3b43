using System.Collections.Generic;
using Assets.Scripts.Managers;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Phases;
using Assets.Scripts.WorldData.Player.Diary;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive {
    /// <summary>
    /// Choice-free event whose outcomes are written straight into the diary when it runs, with no
    /// player decision.
    /// </summary>
    public class NotifyEvent : InteractiveEvent {
        public NotifyEvent(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents) :
            base(template, location, focalAgents) {
        }

        public override void Initialise() {
        }

        /// <summary>
        /// Order matters. The entry is initialised before outcome text is appended, and registered
        /// with the diary before the run is logged. Once shown, the notice lets the phases the
        /// trigger paused go on to PREPARE_ORDER, as a choice does.
        /// </summary>
        public override void Execute(int option = 1) {
            InitialiseEntry();
            // Each simple outcome gets the location and focal agents, and returns the text it
            // contributes to the entry.
            foreach (var outcome in Options[1].SimpleOutcomes) {
                var result = outcome(Location, FocalAgents);
                DiaryEntry.AppendText(result);
            }
            Diary.RegisterEntry(DiaryEntry);
            Events.LogEventRun(this, TimeManager.GameWorldTime);
            Singleton<DataManager>.Instance.PhaseManager.IsPaused = false;
            Singleton<DataManager>.Instance.PhaseManager.ProcessToPhase(Phase.Phases.PREPARE_ORDER);
        }
    }
}
