/*
 * Keeps per-sector event state: it picks a random subset of the scenario's event templates, runs
 * them whenever the phase manager enters the EVENTS phase, and answers questions about when each
 * template last ran. ConfigureIncludedEvents must run before Trigger, because Trigger walks
 * _availableTemplates, which stays null until then. Trigger checks each template with CanEventRun
 * and either executes it at once or pauses the phase manager and broadcasts it as an
 * InteractiveEvent to subscribed listeners. The history, last-run and run-count collections are
 * filled only through LogEventRun, which this class never calls itself. The breach and
 * recent-event properties compare those records with TimeManager.GameWorldTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Extensions;
using Assets.Scripts.Managers;
using Assets.Scripts.Utilities;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Broadcast;
using Assets.Scripts.WorldData.Phases;
using Assets.Scripts.WorldData.Places.Data.TownEvents.Events;
using Assets.Scripts.WorldData.Player.DiffOptions;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using Assets.Scripts.WorldData.Templates.Scenarios;
using Assets.Scripts.WorldData.Timelogs;
using Dalrolin.Core;
using Dalrolin.Unity;
using static Dalrolin.Unity.Debugging;

namespace Assets.Scripts.WorldData.Places.Data
{
    /// <summary>
    /// Listens for phase changes and acts as the broadcaster of interactive events for its sector.
    /// </summary>
    public class EventData : IWorldListener, IDisposable, IWorldBroadcaster<InteractiveEvent>, IWorldBroadcaster
    {
        private readonly Sector _sector;

        /// <summary>
        /// Rebuilt from the scenario's template manager on every read, so each access produces a
        /// fresh list.
        /// </summary>
        private List<BaseEventTemplate> AllTemplates => _sector.Scenario.Data.EventTemplateManager.GetAllEventTemplates().ToList();
        /// <summary>
        /// Null until ConfigureIncludedEvents fills it. After that it holds the templates that
        /// passed the inclusion roll for this run.
        /// </summary>
        private List<BaseEventTemplate> _availableTemplates;
        public List<BaseEventTemplate> AvailableTemplates => _availableTemplates;

        public DateTime? LastBreachInWorld
        {
            get { return _lastBreachInWorld; }
            // Both log lines read the property back after the assignment, so they show the new
            // value and the blocking state it causes.
            set
            {
                _lastBreachInWorld = value;
                Log("Setting last breach: " + LastBreachInWorld);
                Log("Blocked by last breach? " + BlockedByRecentBreach);
            }
        }

        /// <summary>
        /// True for less than one game hour after the stored breach. With a breach at 10:00, the
        /// value is true at 10:59 and false at 11:00, because TotalHours is then exactly 1. Trigger
        /// uses it to skip interactive templates.
        /// </summary>
        public bool BlockedByRecentBreach => LastBreachInWorld.HasValue &&
                                             (TimeManager.GameWorldTime - LastBreachInWorld.Value).TotalHours < 1;

        public bool WasRecentInteractiveEvent
        {
            get
            {
                if (!_history.Any())
                    return false;

                // Walks from the newest entry backwards and stops at the first entry older than
                // one hour. This assumes _history was logged in time order. An entry exactly one
                // hour old is still examined, because the test is > 1.
                for (var i = _history.Count - 1; i >= 0; i--)
                {
                    var ev = _history[i];
                    if ((TimeManager.GameWorldTime - ev.Timestamp).TotalHours > 1)
                        return false;
                    if (ev.Association is InteractiveEventTemplate)
                        return true;
                }

                return false;
            }
        }

        public ExtTimeStamp<BaseEventTemplate> LastInteractiveEvent
        {
            get
            {
                if (!_history.Any())
                    return null;

                // Unlike WasRecentInteractiveEvent, there is no age limit here, so this returns
                // the newest interactive entry however old it is, or null if there is none.
                for (var i = _history.Count - 1; i >= 0; i--)
                {
                    var ev = _history[i];
                    if (ev.Association is InteractiveEventTemplate)
                        return ev;
                }

                return null;
            }
        }

        /// <summary>
        /// Returns the last entry appended, which is the newest only if runs were logged in time
        /// order.
        /// </summary>
        public ExtTimeStamp<BaseEventTemplate> LastEventRan => _history.LastOrDefault();

        private readonly List<ExtTimeStamp<BaseEventTemplate>> _history = new();
        /// <summary>
        /// Both dictionaries are keyed by the template instance, so two different template objects
        /// count separately.
        /// </summary>
        private readonly Dictionary<BaseEventTemplate, DateTime> _lastRuns = new();
        private readonly Dictionary<BaseEventTemplate, int> _runCounts = new();
        private DateTime? _lastBreachInWorld;
        /// <summary>
        /// One-shot override: when set, the next Trigger runs only this dilemma and then clears it.
        /// </summary>
        public InteractiveEventTemplate QueuedDebugDilemma { get; set; }
        /// <summary>
        /// Holds the pending interactive event between TriggerInteractiveEvent and Broadcast.
        /// Broadcast resets it to null after sending.
        /// </summary>
        private InteractiveEvent _evToBroadcast;

        private float AggressiveEventModifier =>
            _sector.Players.ActivePlayer.GetDifficulty(DiffOption.DiffFlags.EVENTS_AGGRESSIVE);

        private float SurvivorInjuryEventModifier =>
            _sector.Players.ActivePlayer.GetDifficulty(DiffOption.DiffFlags.SURVIVOR_DISAGREEMENT_INJURY);


        public EventData(Sector sector)
        {
            _sector = sector;
            // The cast selects the Action<Phase> overload. The predicate limits calls to phases
            // flagged EVENTS, so Trigger runs once per such phase change.
            Singleton<DataManager>.Instance.PhaseManager.Listeners.Subscribe(this, (Action<Phase>)Trigger,
                x => x.Flag == Phase.Phases.EVENTS);

            Listeners =
                new BroadcastRegister.ListenerData<InteractiveEvent>(this);
        }

        public void ConfigureIncludedEvents()
        {
            // Throws if the scenario has no template yet, so call this only after a scenario is
            // assigned.
            var scenarioTemplate = _sector.Scenario.GetTemplate();

            if (scenarioTemplate == null)
                throw new Exception("Can't configure events, scenario not assigned");

            _availableTemplates = new List<BaseEventTemplate>();

            // Enable only a randomized inclusion of available events, based on weight/inclusion chance in settings.
            foreach (var template in AllTemplates.ToList())
            {
                var inclusionChance = template.ScenarioChance;

                // A per-scenario override replaces the template's own ScenarioChance. Templates
                // without an override keep their default.
                if (scenarioTemplate.EventOverrides.ContainsKey(template))
                {
                    inclusionChance = scenarioTemplate.EventOverrides[template].InclusionChance;
                }

                // Rng.Value is read once per template, and the template is kept when its chance is
                // at least that value. Templates are rolled independently, so any number of them,
                // including none, can be included.
                if (inclusionChance >= Rng.Value)
                {
                    _availableTemplates.Add(template);
                }
            }

            Log("Loaded events by runlevel");
            // Logs the included templates grouped by RunLevel in ascending order, with labels
            // sorted within each group.
            foreach (var runLevel in _availableTemplates.GroupBy(t => t.RunLevel).OrderBy(r => r.Key))
            {
                Log($"{runLevel.Key}: " + runLevel.Select(r => r.Label).OrderBy(r => r.ToString())
                                .JoinAsString(","));
            }

        }

        public void Trigger(Phase ph)
        {
            Log("ACTIVE EVENTS: DILEMMAS, LOCATION, RELATIONSHIP, SPECIAL MODS");

            // The debug dilemma bypasses CanEventRun, the breach block and the survivor check. It
            // targets every living agent in the sector, then returns so that no other event runs
            // in this phase.
            if (QueuedDebugDilemma != null)
            {
                TriggerInteractiveEvent(QueuedDebugDilemma, _sector.Agents.AgentsHere.Living().ToHashSet());

                QueuedDebugDilemma = null;
                return;
            }

            // The shuffle randomises order, and the stable OrderBy then brings lower RunLevels
            // first. For example, RunLevel 0 templates run in random order before any RunLevel 1
            // template.
            foreach (var template in AvailableTemplates.Shuffle().ToList().OrderBy(x => x.RunLevel))
            {
                // Templates with RunLevel above zero are skipped while the active player has no
                // survivors in town. RunLevel 0 or lower still runs.
                if (template.RunLevel > 0 && !_sector.Players.ActivePlayer.SurvivorsInTown)
                    continue;

                // The blocks below are separate ifs, not else-ifs. A template that runs without
                // BlocksFurtherEvents falls through to the later checks. A failed CanEventRun in
                // any block skips the rest of the checks for that template.
                if (template.Label == BaseEventTemplate.Labels.SPECIAL_MODIFIER_EVENTS)
                {
                    if (!template.CanEventRun(_sector, out var focalAgents))
                        continue;

                    TriggerNonInteractiveEvent(template as AutoEventTemplate, focalAgents);

                    // Only do one special mod event at a time!
                    if (template.BlocksFurtherEvents)
                        break;
                }

                // Location events are matched by type rather than label, so a template can match
                // this block and a label block as well.
                if (template is LocationEventTemplate)
                {
                    if (!template.CanEventRun(_sector, out var focalAgents))
                        continue;

                    TriggerNonInteractiveEvent(template as LocationEventTemplate, focalAgents);

                    if (template.BlocksFurtherEvents)
                        break;
                }

                if (template.Label == BaseEventTemplate.Labels.RELATIONSHIP_EVENTS)
                {
                    if (!template.CanEventRun(_sector, out var focalAgents))
                        continue;

                    TriggerNonInteractiveEvent(template as AutoEventTemplate, focalAgents);

                    // No dilemma on the same day if this is triggered.
                    if (template.BlocksFurtherEvents)
                        break;
                }

                // Random dilemmas ...
                if (template is InteractiveEventTemplate)
                {
                    // Short-circuit order means CanEventRun is not evaluated at all while a recent
                    // breach blocks dilemmas.
                    if (BlockedByRecentBreach || !template.CanEventRun(_sector, out var focalAgents))
                        continue;

                    TriggerInteractiveEvent(template as InteractiveEventTemplate, focalAgents);

                    // One dilemma per day!
                    if (template.BlocksFurtherEvents)
                        break;
                }

                // These three labels share one handling path: check, execute immediately, and
                // optionally stop the loop.
                if ((template.Label == BaseEventTemplate.Labels.DAY_NIGHT_CHANGER) ||
                    (template.Label == BaseEventTemplate.Labels.WEATHER_CHANGE) ||
                    (template.Label == BaseEventTemplate.Labels.CHOPPER_APPROACHING))
                {
                    if (!template.CanEventRun(_sector, out var focalAgents))
                        continue;

                    TriggerNonInteractiveEvent(template as AutoEventTemplate, focalAgents);

                    if (template.BlocksFurtherEvents)
                        break;
                }

                if (template.Label == BaseEventTemplate.Labels.SCAVENGERS_SWAP)
                {
                    if (!template.CanEventRun(_sector, out var focalAgents))
                        continue;

                    TriggerNonInteractiveEvent(template as AutoEventTemplate, focalAgents);

                    if (template.BlocksFurtherEvents)
                        break;
                }

                if (template.Label == BaseEventTemplate.Labels.SAMARITAN_HELP)
                {
                    if (!template.CanEventRun(_sector, out var focalAgents))
                        continue;

                    TriggerNonInteractiveEvent(template as AutoEventTemplate, focalAgents);

                    if (template.BlocksFurtherEvents)
                        break;
                }

                if (template.Label == BaseEventTemplate.Labels.REDEMPTION)
                {
                    if (!template.CanEventRun(_sector, out var focalAgents))
                        continue;

                    TriggerNonInteractiveEvent(template as SilentEventTemplate, focalAgents);

                    if (template.BlocksFurtherEvents)
                        break;
                }
                if (template.Label == BaseEventTemplate.Labels.PLAY_EVENTS)
                {
                    if (!template.CanEventRun(_sector, out var focalAgents))
                        continue;

                    TriggerNonInteractiveEvent(template as SilentEventTemplate, focalAgents);

                    if (template.BlocksFurtherEvents)
                        break;
                }
                if (template.Label == BaseEventTemplate.Labels.REJECTED_SURVIVOR)
                {
                    if (!template.CanEventRun(_sector, out var focalAgents))
                        continue;

                    TriggerNonInteractiveEvent(template as SilentEventTemplate, focalAgents);

                    if (template.BlocksFurtherEvents)
                        break;
                }
                if (template.Label == BaseEventTemplate.Labels.REPAIR_VEHICLE)
                {
                    if (!template.CanEventRun(_sector, out var focalAgents))
                        continue;

                    TriggerNonInteractiveEvent(template as SilentEventTemplate, focalAgents);

                    if (template.BlocksFurtherEvents)
                        break;
                }
                if (template.Label == BaseEventTemplate.Labels.SCHOOL_EVENTS)
                {
                    if (!template.CanEventRun(_sector, out var focalAgents))
                        continue;

                    TriggerNonInteractiveEvent(template as SilentEventTemplate, focalAgents);

                    if (template.BlocksFurtherEvents)
                        break;
                }

                // Unlike the other blocks, a failed CanEventRun here does not continue. It simply
                // reaches the end of the loop body, which has the same effect.
                if (template.Label == BaseEventTemplate.Labels.ADDICTION)
                {
                    // Extra logging only when the static TestingFlag names this label.
                    if (BaseEventTemplate.TestingFlag == template.Label)
                    {
                        Log("Checking event template: " + template.Label);
                    }

                    if (template.CanEventRun(_sector, out var focalAgents))
                    {
                        TriggerNonInteractiveEvent(template as SilentEventTemplate, focalAgents);

                        if (template.BlocksFurtherEvents)
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Pauses the phase manager before broadcasting, so the phase sequence waits. Nothing in
        /// this class unpauses it.
        /// </summary>
        private void TriggerInteractiveEvent(InteractiveEventTemplate template, HashSet<AgentWorldData> focalAgents)
        {
            // This path writes no history entry. Run records appear only when LogEventRun is
            // called.
            Singleton<DataManager>.Instance.PhaseManager.IsPaused = true;

            _evToBroadcast = template.InitialiseEvent(template, null, focalAgents);
            Broadcast();
        }

        /// <summary>
        /// Executes the event immediately. No listener is notified, and no history entry is written
        /// here.
        /// </summary>
        private void TriggerNonInteractiveEvent(AutoEventTemplate template, HashSet<AgentWorldData> focalAgents)
        {
            var evResult = template.InitialiseEvent(template, null, focalAgents);
      
            evResult.Execute();
        }

        private void TriggerNonInteractiveEvent(LocationEventTemplate template, HashSet<AgentWorldData> focalAgents)
        {
            var evResult = template.InitialiseEvent(template, null, focalAgents);

            evResult.Execute();
        }

        public List<ExtTimeStamp<BaseEventTemplate>> GetAllOccurancesOfEvent(BaseEventTemplate e)
        {
            // Compares templates by reference and returns a new list sorted by timestamp, oldest
            // first.
            return _history.Where(ev => ev.Association == e).OrderBy(ev => ev.Timestamp).ToList();
        }

        public DateTime? GetLastOccuranceOfEvent(BaseEventTemplate e)
        {
            // Reads _lastRuns, which ResetRunCount does not touch. It returns null only for a
            // template that was never logged.
            return _lastRuns.ContainsKey(e) ? _lastRuns[e] : (DateTime?) null;
        }

        public DateTime? GetLastOccuranceOfEvent(BaseEventTemplate.Labels e)
        {
            // Resolves the label to its template through the scenario's manager, then reuses the
            // template overload.
            var evT = _sector.Scenario.Data.EventTemplateManager.GetEventTemplate(e);
            return GetLastOccuranceOfEvent(evT);
        }

        public void LogEventRun(BaseEvent ev, DateTime timeStamp)
        {
            LogEventRun(ev.Template, timeStamp);
        }

        /// <summary>
        /// Appends to history and updates both dictionaries. Logging the same template at 08:00 and
        /// then 09:00 leaves a last run of 09:00 and a count of 2.
        /// </summary>
        public void LogEventRun(BaseEventTemplate ev, DateTime timeStamp)
        {
            _history.Add(new ExtTimeStamp<BaseEventTemplate>(ev, timeStamp));

            if (!_lastRuns.ContainsKey(ev))
            {
                _lastRuns.Add(ev, timeStamp);
            }
            else
            {
                _lastRuns[ev] = timeStamp;
            }

            if (!_runCounts.ContainsKey(ev))
            {
                _runCounts.Add(ev, 1);
            }
            else
            {
                _runCounts[ev]++;
            }
        }

        public List<ExtTimeStamp<BaseEventTemplate>> GetHistory()
        {
            // Returns a copy of the list, so callers can't add or remove entries, although the
            // entries themselves are shared.
            return _history.ToList();
        }

        public int GetRunCount(BaseEventTemplate ev)
        {
            // Zero both for a template that never ran and for one whose count was reset.
            if (!_runCounts.ContainsKey(ev))
                return 0;

            return _runCounts[ev];
        }

        public void ResetRunCount(BaseEventTemplate ev)
        {
            // Clears only the count. History and the last-run time stay, and the next LogEventRun
            // starts the count again at 1.
            _runCounts.Remove(ev);
        }

        public void Dispose()
        {
            // Deregisters this object through BroadcastRegister.
            BroadcastRegister.DeregisterListener(this);
        }

        #region BROADCAST SYSTEM

        /// <summary>
        /// Created in the constructor. Interactive events reach subscribers only through Send in
        /// Broadcast.
        /// </summary>
        public BroadcastRegister.ListenerData<InteractiveEvent> Listeners { get; private set; }

        public void Broadcast()
        {
            var toBroadcast = _evToBroadcast;

            // Broadcasting with no pending event throws, so Broadcast is only meaningful right
            // after TriggerInteractiveEvent sets _evToBroadcast.
            if (toBroadcast == null)
                throw new Exception("Event broadcaster can't broadcast a null event");

            Listeners.Send(toBroadcast);

            // Cleared after sending so the same event can't be sent twice.
            _evToBroadcast = null;
        }

        public void ClearListeners()
        {
            // Removes every subscriber. Later broadcasts then reach no one until listeners
            // subscribe again.
            Listeners.Clear();
        }

        public void UnsubscribeListener(IWorldListener listener)
        {
            Listeners.Unsubscribe(listener);
        }

        #endregion
    }
}
