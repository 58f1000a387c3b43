/*
 * Events is a singleton that passes Unity's Awake, Start and Update calls on to static events and
 * reports screen resolution changes. It runs a scheduler of pooled ScheduledAction entries in
 * Update and LateUpdate, runs coroutines on its own object, supplies time through ITimeProvider
 * and handles quitting. The static schedule methods append to actionsToAdd on Instance; each
 * scheduler pass first merges those entries into scheduledActions. Each entry's Condition then
 * decides every frame whether its Action runs, and finished or cancelled entries are reset and
 * returned to ObjectPool.
 */
namespace Dalrolin.Unity
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using Audio;
    using Collections.Generic;
    using Dalrolin;
    using UnityEngine;
    using Debug = UnityEngine.Debug;
    using Object = System.Object;

    /// <summary>
    ///     Singleton responsible for providing an interface for calling global scripts and long and short
    ///     term scheduling of actions concerned with many user actions.
    /// </summary>
    public class Events : Singleton<Events>, ITimeProvider
    {
        public delegate void GenericUnityEventDelegate();

        /// <summary>
        /// Each event starts with an empty delegate, so raising it needs no null check even when
        /// nothing has subscribed.
        /// </summary>
        public static event GenericUnityEventDelegate OnAwakeEvent = delegate { };
        public static event GenericUnityEventDelegate OnStartEvent = delegate { };
        public static event GenericUnityEventDelegate OnUpdateEvent = delegate { };
        public static event GenericUnityEventDelegate OnApplicationExit = delegate { };
        public static event GenericUnityEventDelegate OnEditorStoppedEvent = delegate { };
        public static event GenericUnityEventDelegate OnResolutionChangedEvent = delegate { };

        public static bool IsEditorStopping
        {
            get { return editorStopping; }
        }

        public static bool IsApplicationPlaying
        {
            get { return applicationPlaying; }
        }

        private static bool editorPlaying = false;
        private static bool editorStopping = false;
        /// <summary>
        /// Set to true in Start; the code shown never sets it back to false.
        /// </summary>
        private static bool applicationPlaying = false;
        /// <summary>
        /// Last seen screen size, compared on each Update. It is seeded in OnBehaviourAwake, so the
        /// first Update raises OnResolutionChangedEvent only if the size has changed since Awake.
        /// </summary>
        private static Vector2 currentResolution;
        
        /// <summary>
        ///     Any action that has been scheduled with Events is called during <see cref="Update" />
        ///     unless it was a late update in which case it's during <see cref="LateUpdate"/>.
        /// </summary>
        /// <remarks>
        ///     Any action that was executed on the <see cref="OnUpdateEvent" /> is called after all
        ///     these actions have been processed.
        /// </remarks>
        private class ScheduledAction
        {
            public Action Action;
            /// <summary>
            /// Receives the entry itself, Time.frameCount and Time.unscaledTime; returning true
            /// runs Action in this pass. Time-based conditions also move NextUpdate forward through
            /// the entry argument.
            /// </summary>
            public Func<ScheduledAction, int, float, bool> Condition;
            public bool IsRepeating;
            /// <summary>
            /// Set by CancelAction or by the entry's own action; the entry is removed at the next
            /// pass of its update phase, not at the moment of cancelling.
            /// </summary>
            public bool Cancelled;
            /// <summary>
            /// Seconds for time-based entries and a frame count for frame-based ones.
            /// </summary>
            public float Interval;
            public float NextUpdate;
            public bool IsLateUpdate;

            /// <summary>
            /// Clears every field before the entry goes back to the pool, so a popped entry starts
            /// with IsRepeating and IsLateUpdate false, and the schedule methods set only what
            /// differs.
            /// </summary>
            public void Reset()
            {
                Action = null;
                Condition = null;
                IsRepeating = false;
                Cancelled = false;
                Interval = -1;
                NextUpdate = -1;
                IsLateUpdate = false;
            }
        }

        /// <summary>
        /// Lets code holding an IEventSubscriber hook into OnUpdateEvent and start coroutines on
        /// the Events instance. Subscribe wraps the handler in a new anonymous delegate, so using
        /// -= with the handler on OnUpdateEvent does not remove it.
        /// </summary>
        public class UpdateEventSubscriber : IEventSubscriber
        {
            void IEventSubscriber.Subscribe(Action handler)
            {
                OnUpdateEvent += delegate
                {
                    handler.Invoke();
                };
            }

            public void StartCoroutine(IEnumerator coroutine)
            {
                StartGlobalCoroutine(coroutine);
            }
        }

        /// <summary>
        /// Active entries. New entries go to actionsToAdd, so scheduling from inside a running
        /// action does not change scheduledActions while the loop walks it.
        /// </summary>
        private List<ScheduledAction> scheduledActions = new List<ScheduledAction>(128);
        private List<ScheduledAction> actionsToAdd = new List<ScheduledAction>(32);

        /// <summary>
        /// The coroutine belongs to the Events object, so its lifetime follows that object rather
        /// than the caller's.
        /// </summary>
        public static Coroutine StartGlobalCoroutine(IEnumerator coroutine)
        {
            return Instance.StartCoroutine(coroutine);
        }

        public static void StopGlobalCoroutine(Coroutine coroutine)
        {
            Instance.StopCoroutine(coroutine);
        }

        public static void StopGlobalCoroutine(IEnumerator coroutine)
        {
            Instance.StopCoroutine(coroutine);
        }

        protected override void OnBehaviourAwake()
        {
            currentResolution = new Vector2(Screen.width, Screen.height);
            OnAwakeEvent();
        }

        private void Start()
        {
            applicationPlaying = true;
            OnStartEvent();
        }

        private void Update()
        {
            if (Screen.width != currentResolution.x || Screen.height != currentResolution.y)
            {
                currentResolution.x = Screen.width;
                currentResolution.y = Screen.height;
                OnResolutionChangedEvent();
            }
            this.ExecuteScheduledActions(false);
            OnUpdateEvent();
        }

        private void LateUpdate()
        {
            this.ExecuteScheduledActions(true);
        }

        /// <summary>
        /// Called from both Update and LateUpdate, and each call merges pending entries first. As a
        /// result, a late-phase entry scheduled during Update can run in that same frame's
        /// LateUpdate.
        /// </summary>
        private void ExecuteScheduledActions(bool isLateUpdate)
        {
            if (actionsToAdd.Count > 0)
            {
                scheduledActions.AddRange(actionsToAdd);
                actionsToAdd.Clear();
            }
            if (scheduledActions.Count == 0)
            {
                return;
            }
            float time = Time.unscaledTime;
            int frame = Time.frameCount;
            // Walks backwards so RemoveAt(i) doesn't shift entries that are still to be visited.
            // Entries of the other phase are skipped but kept.
            for (int i = scheduledActions.Count - 1; i >= 0; i--)
            {
                ScheduledAction item = scheduledActions[i];
                if (item.IsLateUpdate != isLateUpdate)
                {
                    continue;
                }
                if (item.Cancelled)
                {
                    item.Reset();
                    ObjectPool<ScheduledAction>.Push(item);
                    scheduledActions.RemoveAt(i);
                }
                else
                {
                    // Condition is tested before Action runs. An action that cancels its own entry
                    // is removed straight after it runs, even if the entry repeats.
                    bool executed = item.Condition(item, frame, time);
                    if (executed)
                    {
                        item.Action();
                    }
                    // One-shot entries leave once they have run, and repeating ones stay until
                    // cancelled. An entry whose condition returned false stays and is tested again
                    // in the next pass.
                    if (item.Cancelled || (executed && !item.IsRepeating))
                    {
                        item.Reset();
                        ObjectPool<ScheduledAction>.Push(item);
                        scheduledActions.RemoveAt(i);
                    }
                }
            }
        }

        public static void ScheduleActionForNextUpdateFrame(Action action)
        {
            ScheduledAction newAction = ObjectPool<ScheduledAction>.Pop();
            newAction.Action = action;
            // An always-true, non-repeating entry runs once at the first Update pass after it is
            // merged and is then pooled.
            newAction.Condition = delegate { return true; };
            Instance.actionsToAdd.Add(newAction);
        }

        public static void ScheduleActionForNextLateUpdateFrame(Action action)
        {
            ScheduledAction newAction = ObjectPool<ScheduledAction>.Pop();
            newAction.Action = action;
            newAction.Condition = delegate { return true; };
            newAction.IsLateUpdate = true;
            Instance.actionsToAdd.Add(newAction);
        }

        public static void ScheduleActionWhen(Action action, Func<bool> condition)
        {
            ScheduledAction newAction = ObjectPool<ScheduledAction>.Pop();
            newAction.Action = action;
            // Polled on every Update pass until condition returns true, then run once and removed.
            newAction.Condition = delegate { return condition(); };
            Instance.actionsToAdd.Add(newAction);
        }

        public static void ScheduleActionAfterSeconds(Action action, float secondsFromNow)
        {
            ScheduledAction newAction = ObjectPool<ScheduledAction>.Pop();
            newAction.Action = action;
            // Returns true once unscaled time reaches NextUpdate, then sets NextUpdate one
            // Interval past the current time. For example, an entry scheduled at t=10 for 2
            // seconds gets NextUpdate 12; a pass at 12.03 runs it and sets NextUpdate 14.03.
            // Unscaled time means a timeScale of 0 does not hold it back.
            newAction.Condition = delegate(ScheduledAction a, int f, float t)
            {
                if (t < a.NextUpdate)
                {
                    return false;
                }
                a.NextUpdate = t + a.Interval;
                return true;
            };
            newAction.Interval = secondsFromNow;
            newAction.NextUpdate = Time.unscaledTime + secondsFromNow;
            Instance.actionsToAdd.Add(newAction);
        }

        /// <summary>
        /// Reuses ScheduleActionAfterSeconds and marks the entry it just appended to actionsToAdd
        /// as repeating. The first run comes after one interval, and each later interval is counted
        /// from the pass that ran the action.
        /// </summary>
        public static void ScheduleRepeatingActionByTime(Action action, float intervalInSeconds)
        {
            Events.ScheduleActionAfterSeconds(action, intervalInSeconds);
            List<ScheduledAction> members = Instance.actionsToAdd;
            members[members.Count - 1].IsRepeating = true;
        }

        public static void ScheduleRepeatingActionByFrame(Action action, int intervalInFrames)
        {
            ScheduledAction newAction = ObjectPool<ScheduledAction>.Pop();
            newAction.Action = action;
            // An interval of 0 or less runs the action on every Update pass.
            if (intervalInFrames <= 0)
            {
                newAction.Condition = delegate { return true; };
            }
            else
            {
                newAction.Condition = delegate(ScheduledAction a, int f, float t)
                {
                    // Runs on frames whose Time.frameCount is a multiple of the interval, not
                    // counted from scheduling. With interval 3, an entry scheduled in frame 100
                    // first runs at frame 102.
                    return (f%(int) a.Interval == 0);
                };

            }
            newAction.Interval = intervalInFrames;
            newAction.IsRepeating = true;
            Instance.actionsToAdd.Add(newAction);
        }

        public static void ScheduleRepeatingActionByLateFrame(Action action, int intervalInFrames)
        {
            ScheduledAction newAction = ObjectPool<ScheduledAction>.Pop();
            newAction.Action = action;
            if (intervalInFrames <= 0)
            {
                newAction.Condition = delegate { return true; };
            }
            else
            {
                newAction.Condition = delegate(ScheduledAction a, int f, float t)
                {
                    return (f % (int)a.Interval == 0);
                };

            }
            // Stored as a float but cast back to int in the condition.
            newAction.Interval = intervalInFrames;
            newAction.IsRepeating = true;
            newAction.IsLateUpdate = true;
            Instance.actionsToAdd.Add(newAction);
        }

        /// <summary>
        /// Matches by delegate equality, which compares target and method, so a separately written
        /// lambda with the same body does not match. Cancelled entries that have not yet been
        /// removed still count as running.
        /// </summary>
        public static bool IsActionRunning(Action action)
        {
            List<ScheduledAction> members = Instance.scheduledActions;
            List<ScheduledAction> actionsToAdd = Instance.actionsToAdd;
            if (members.Count == 0 && actionsToAdd.Count == 0)
            {
                return false;
            }
            for (int i = 0; i < actionsToAdd.Count; i++)
            {
                if (actionsToAdd[i].Action == action)
                {
                    return true;
                }
            }
            for (int i = 0; i < members.Count; i++)
            {
                if (members[i].Action == action)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only marks entries; removal happens at the next pass of each entry's phase. Pending
        /// entries are searched first, so without allInstances the first pending match is cancelled
        /// before any active one.
        /// </summary>
        public static void CancelAction(Action action, bool allInstances = false)
        {
            List<ScheduledAction> members = Instance.scheduledActions;
            List<ScheduledAction> actionsToAdd = Instance.actionsToAdd;
            if (members.Count == 0 && actionsToAdd.Count == 0)
            {
                return;
            }
            for (int i = 0; i < actionsToAdd.Count; i++)
            {
                ScheduledAction member = actionsToAdd[i];
                if (member.Action == action)
                {
                    member.Cancelled = true;
                    if (allInstances == false)
                    {
                        return;
                    }
                }
            }
            for (int i = 0; i < members.Count; i++)
            {
                ScheduledAction member = members[i];
                if (member.Action == action)
                {
                    member.Cancelled = true;
                    if (allInstances == false)
                    {
                        return;
                    }
                }
            }
        }

        private void Stopped()
        {
        }

        /// <summary>
        /// Reports scaled game time, unlike the scheduler, which uses unscaled time.
        /// </summary>
        float ITimeProvider.GetTime()
        {
            return Time.time;
        }

        float ITimeProvider.GetDeltaTime()
        {
            return Time.deltaTime;
        }

        bool ITimeProvider.Paused
        {
            // True while time is stopped, that is, while timeScale is 0 or below.
            get { return Time.timeScale <= 0; }
        }

        /// <summary>
        /// Outside the editor, it cleans up database connections, waits a frame, stops sounds on
        /// the SoundEmitters returned by FindComponentsInRootOfType, waits again and kills the
        /// process, so Unity's own shutdown never runs. In the editor it only cleans up
        /// connections.
        /// </summary>
        private IEnumerator QuitGameRoutine()
        {
            DatabaseManager.Instance.CleanupConnections();
            yield return null;
            if (Application.isEditor == false)
            {
                SoundEmitter[] emitters = MonoBehaviourBase.FindComponentsInRootOfType<SoundEmitter>();
                for (int i = 0; i < emitters.Length; i++)
                {
                    emitters[i].StopPlayingAllSounds();
                }
                // otherwise sound cues don't stop playing if we quit fast
                yield return null;
                Process.GetCurrentProcess().Kill();
            }
        }

        private static bool quittingGame = false;

        public static bool IsGameQuitting
        {
            get { return quittingGame; }
        }

        private static bool applicationExitCalled;

        /// <summary>
        /// applicationExitCalled makes OnApplicationExit fire at most once across Quit and
        /// OnApplicationQuit. Linux players call Application.Quit directly. On other platforms,
        /// quittingGame ensures that repeated calls start QuitGameRoutine only once.
        /// </summary>
        public static void Quit()
        {
            if (applicationExitCalled == false)
            {
                applicationExitCalled = true;
                Events.OnApplicationExit();
            }
            if (Application.platform == RuntimePlatform.LinuxPlayer)
            {
                Application.Quit();
                return;
            }
            if (quittingGame == true)
            {
                return;
            }
            quittingGame = true;
            Instance.StartCoroutine(Instance.QuitGameRoutine());
        }

        /// <summary>
        /// Handles quits not started through Quit; the shared flag stops subscribers from being
        /// notified a second time after Quit has already raised the event.
        /// </summary>
        private void OnApplicationQuit()
        {
            if(applicationExitCalled == false)
            {
                applicationExitCalled = true;
                Events.OnApplicationExit();
            }
        }
    }
}
