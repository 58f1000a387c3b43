// Stands in for the Unity engine's YieldInstruction, Coroutine, WaitForSeconds, CustomYieldInstruction
// and WaitUntil: what a coroutine can yield to wait.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    /// <summary>Waits the given seconds of scaled time (Time.time).</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>A yield that a coroutine waits on while keepWaiting is true, checked each frame.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current { get { return null; } }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    /// <summary>Waits until the predicate returns true.</summary>
    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly System.Func<bool> predicate;

        public WaitUntil(System.Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting { get { return !predicate(); } }
    }

    /// <summary>A running coroutine; yielding it waits until it has finished.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal readonly Coroutine nestedIn;
        internal readonly List<Coroutine> waiters = new List<Coroutine>();
        internal Coroutine waitingOn;
        internal int readyFrame;
        internal float readyTime;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, Coroutine nestedIn)
        {
            this.owner = owner;
            this.routine = routine;
            this.nestedIn = nestedIn;
        }
    }
}
