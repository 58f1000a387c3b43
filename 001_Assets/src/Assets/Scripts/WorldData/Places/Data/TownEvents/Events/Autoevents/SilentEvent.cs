/*
 * Runs an auto-event by collecting its outcome text into one diary entry for the active player.
 * Execute creates the entry, then appends the text of each complex outcome and then each simple
 * outcome, in list order. It then makes sure the cinematic is attached, registers the entry and
 * logs the run time. InitialiseEntry is virtual, so subclasses can change how the entry is built.
 */
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Player.Diary;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Autoevents
{
    /// <summary>
    /// An event which hands its outcome text off to the diary.
    /// </summary>
    public class SilentEvent : AutoEvent
    {
        public DiaryData Diary
        {
            // Resolved on every access, so it follows whichever player is active when Execute
            // registers the entry.
            get { return Town.Players.ActivePlayer.Diary; }
        }

        public PostEventEntry DiaryEntry { get; private set; }

        public SilentEvent(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents)
            : base(template, location, focalAgents)
        {
        }

        public virtual void InitialiseEntry()
        {
            DiaryEntry = new PostEventEntry(this, Location);
            // Cinematic may still be null here; Execute attaches it later if it has been set by
            // then.
            if (Cinematic != null)
            {
                DiaryEntry.AttachCinematicData(Cinematic);
            }
        }

        public override void Execute()
        {
            InitialiseEntry();

            foreach (var outcome in ComplexOutcomes)
            {
                var text = outcome.Invoke();
                DiaryEntry.AppendText(text);
            }

            foreach (var outcome in SimpleOutcomes)
            {
                var text = outcome.Invoke(Location, FocalAgents);
                DiaryEntry.AppendText(text);
            }

            // Catches a cinematic that was null during InitialiseEntry but set once the outcomes
            // have run, without attaching it twice.
            if (DiaryEntry.Cinematic == null && Cinematic != null)
            {
                DiaryEntry.AttachCinematicData(Cinematic);
            }

            Diary.RegisterEntry(DiaryEntry);

            // Logging comes last, after the entry is registered, and records this run at the
            // current game time.
            Events.LogEventRun(this, TimeManager.GameWorldTime);
        }
    }
}
