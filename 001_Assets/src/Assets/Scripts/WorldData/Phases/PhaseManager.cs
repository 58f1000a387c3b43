/*
 * Keeps the ordered list of phases in an hour and advances game time from one phase to the next.
 * On registration each phase is checked for a unique flag and a minute range that does not overlap
 * the others, and the list is kept sorted by start minute. SetNextPhase moves
 * TimeManager.GameWorldTime forward to the start of the next active phase. It then notifies
 * pre-transition listeners, phase listeners and post-transition listeners in that order.
 * ProcessToPhase repeats this until a wanted phase is reached, while TransitionBroadcaster and
 * TransitionData carry the old and new phase to transition listeners.
 */
namespace Assets.Scripts.WorldData.Phases
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Assets.Scripts.WorldData.Broadcast;
    using Assets.Scripts.WorldData.Timelogs;
    using Dalrolin.Unity;

    public class PhaseManager : Broadcast.IWorldBroadcaster<Phase>
    {
        public readonly TransitionBroadcaster PreTransitionBroadcaster;

        public readonly TransitionBroadcaster PostTransitionBroadcaster;

        public BroadcastRegister.ListenerData<Phase> Listeners { get; private set; }

        public List<Phase> PhaseSequence = new List<Phase>();

        /// <summary>
        /// While true, SetNextPhase returns at once, so time and phase stay put.
        /// </summary>
        public bool IsPaused = false;

        public PhaseManager()
        {
            Listeners = new BroadcastRegister.ListenerData<Phase>(this);

            PreTransitionBroadcaster = new TransitionBroadcaster(this);
            PostTransitionBroadcaster = new TransitionBroadcaster(this);
        }

        public void RegisterPhase(Phase phase)
        {
            // Minutes are placed on DateTime.MinValue so TimeLog.GetOverlappingTime can compare
            // the ranges; only a positive overlap is rejected.
            DateTime startTime = DateTime.MinValue + TimeSpan.FromMinutes(phase.StartMinute);
            DateTime endTime = DateTime.MinValue + TimeSpan.FromMinutes(phase.EndMinute);

            foreach (Phase p in PhaseSequence)
            {
                if (p.Flag == phase.Flag)
                {
                    throw new Exception($"Can't add {phase.Flag}; same name as {p.Flag}");
                }

                DateTime ourStartTime = DateTime.MinValue + TimeSpan.FromMinutes(p.StartMinute);
                DateTime ourEndTime = DateTime.MinValue + TimeSpan.FromMinutes(p.EndMinute);

                if (TimeLog.GetOverlappingTime(startTime, endTime, ourStartTime, ourEndTime).Ticks > 0)
                {
                    throw new Exception($"Can't add {phase.Flag}; overlaps with {p.Flag}");
                }
            }

            PhaseSequence.Add(phase);

            // Sorting by start minute after each add is what lets SetNextPhase treat the next
            // index as the next phase in time.
            PhaseSequence = PhaseSequence.OrderBy(ph => ph.StartMinute).ToList();
        }

        public Phase GetPhaseAtTime(DateTime currentTime)
        {
            // Exactly one phase must be active; none or several both throw, so registered phases
            // must cover every minute the game clock reaches.
            List<Phase> phases = PhaseSequence.Where(ph => ph.IsActive(currentTime)).ToList();

            if (!phases.Any())
            {
                throw new Exception($"There is no active phase for time {currentTime}");
            }

            if (phases.Count > 1)
            {
                throw new Exception($"There is more than one active phase for time {currentTime}");
            }

            return phases.First();
        }

        public Phase GetCurrentPhase()
        {
            return GetPhaseAtTime(TimeManager.GameWorldTime);
        }

        public void SetNextPhase()
        {
            if (IsPaused) return;

            Phase lastPhase = GetPhaseAtTime(TimeManager.GameWorldTime);

            // After the last phase the index wraps to the first, moving into the next hour.
            // Phases whose hourly window excludes the time reached are stepped past.
            int getIndex = PhaseSequence.IndexOf(lastPhase);
            DateTime targetTime = TimeManager.GameWorldTime;

            // The step cap allows 24 passes over the sequence. With phases starting at 0, 20 and
            // 40, from 10:45 in the 40 phase the index wraps to 0. The offset 0 - 45 = -45 becomes
            // 15, and the target is 11:00.
            for (int step = 0; step < PhaseSequence.Count * 24; step++)
            {
                getIndex = (getIndex + 1) % PhaseSequence.Count;

                int increaseByTicks = PhaseSequence[getIndex].StartMinute - targetTime.Minute;

                // Going from a bigger number to the next smallest, so need a big jump
                if (increaseByTicks < 0)
                {
                    increaseByTicks = 60 + increaseByTicks;
                }

                targetTime += TimeSpan.FromMinutes(increaseByTicks);

                if (PhaseSequence[getIndex].IsActive(targetTime)) break;
            }

            // The clock is written even if the cap ran out, and the lookup below then either finds
            // a single active phase or throws.
            TimeManager.GameWorldTime = targetTime;

            // The next phase is looked up again to confirm exactly one phase is active at the
            // new time.
            Phase nextPhase = GetPhaseAtTime(TimeManager.GameWorldTime); 

            if (nextPhase != lastPhase)
            {
                TransitionData td = new TransitionData(lastPhase, nextPhase);

                Debugging.Log($"<color=yellow>{td}</color>");
                Debugging.Log($"<color=cyan>[NEW PHASE] {nextPhase.Flag} ({TimeManager.GameWorldTime.ToShortTimeString()})</color>");

                // Pre-transition listeners hear of the change before phase listeners get the new
                // phase, and post-transition listeners hear of it after.
                PreTransitionBroadcaster.Broadcast(td);

                Broadcast();

                PostTransitionBroadcaster.Broadcast(td);
            }
            else
            {
                // Landing on the same phase means no step moved the clock into another one, which
                // is treated as an error.
                throw new Exception("Couldn't move from " + lastPhase.Flag + " to next phase");
            }
            
        }

        public void ProcessToPhase(Phase.Phases phase)
        {
            // One more attempt than there are phases allows a full cycle; if the current phase
            // already is the target, it still advances and comes round again. If the target is not
            // reached within the count, the loop simply ends.
            int safetyCounter = PhaseSequence.Count + 1;

            while (safetyCounter > 0)
            {
                safetyCounter -= 1;

                SetNextPhase();

                Phase newCurrentPhase = GetPhaseAtTime(TimeManager.GameWorldTime);

                if (newCurrentPhase.Flag == phase) break;
            }
        }

        public void Broadcast()
        {
            Listeners.Send(GetCurrentPhase());
        }

        public void ClearListeners()
        {
            Listeners.Clear();
        }

        public void UnsubscribeListener(IWorldListener listener)
        {
            Listeners.Unsubscribe(listener);
        }
    }

    /// <summary>
    /// Sends TransitionData to its own listener set; PhaseManager holds one for before a change and
    /// one for after.
    /// </summary>
    public class TransitionBroadcaster : Broadcast.IWorldBroadcaster<TransitionData>
    {
        private PhaseManager PManager { get; set; }

        public BroadcastRegister.ListenerData<TransitionData> Listeners { get; private set; }

        public TransitionBroadcaster(PhaseManager pManager)
        {
            Listeners = new BroadcastRegister.ListenerData<TransitionData>(this);

            PManager = pManager;
        }

        public void Broadcast()
        {
            // Listeners here need both phases, so only the overload taking TransitionData can
            // send.
            throw new NotSupportedException("Transition broadcaster requires transition data.");
        }

        public void Broadcast(TransitionData phaseChange)
        {
            Listeners.Send(phaseChange);
        }

        public void ClearListeners()
        {
            Listeners.Clear();
        }

        public void UnsubscribeListener(IWorldListener listener)
        {
            Listeners.Unsubscribe(listener);
        }
    }

    /// <summary>
    /// Pairs the phase being left with the phase being entered for transition listeners.
    /// </summary>
    public struct TransitionData
    {
        public readonly Phase LastPhase;
        public readonly Phase NextPhase;

        public TransitionData(Phase lastPhase, Phase nextPhase)
        {
            LastPhase = lastPhase;
            NextPhase = nextPhase;
        }

        public override string ToString()
        {
            return $"[TRANSITION] {LastPhase.Flag} -> {NextPhase.Flag}";
        }
    }
}
