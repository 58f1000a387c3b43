// Stands in for the Unity engine's UnityEngine.Events: UnityAction delegates and UnityEvent with
// zero to four arguments, holding listeners added at run time.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    /// <summary>
    /// Imitates the engine's event types: each UnityEvent arity keeps its run-time listeners as
    /// delegates in the list of UnityEventBase, and Invoke calls a snapshot taken from Calls,
    /// casting each entry back to the matching UnityAction.
    /// </summary>
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] internal readonly List<Delegate> listeners = new List<Delegate>();

        /// <summary>Listeners set up in the editor; there are none without scenes, run-time ones are not counted.</summary>
        public int GetPersistentEventCount()
        {
            return 0;
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        internal void Add(Delegate call)
        {
            listeners.Add(call);
        }

        internal void Remove(Delegate call)
        {
            // Only the first equal delegate is removed, so a listener added twice stays registered
            // once; Unity removes every entry with the same target and method.
            int index = listeners.IndexOf(call);
            if (index >= 0)
            {
                listeners.RemoveAt(index);
            }
        }

        /// <summary>
        /// The listeners at the time of the call, so listeners may add or remove listeners; as in
        /// the engine, a listener on a destroyed object is not called.
        /// </summary>
        internal Delegate[] Calls()
        {
            return listeners.FindAll(x => !(x.Target is UnityEngine.Object target) || target).ToArray();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            Remove(call);
        }

        public void Invoke()
        {
            foreach (Delegate call in Calls())
            {
                ((UnityAction)call)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            Remove(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate call in Calls())
            {
                ((UnityAction<T0>)call)(arg0);
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call)
        {
            Add(call);
        }

        public void RemoveListener(UnityAction<T0, T1> call)
        {
            Remove(call);
        }

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (Delegate call in Calls())
            {
                ((UnityAction<T0, T1>)call)(arg0, arg1);
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call)
        {
            Add(call);
        }

        public void RemoveListener(UnityAction<T0, T1, T2> call)
        {
            Remove(call);
        }

        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (Delegate call in Calls())
            {
                ((UnityAction<T0, T1, T2>)call)(arg0, arg1, arg2);
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2, T3> call)
        {
            Add(call);
        }

        public void RemoveListener(UnityAction<T0, T1, T2, T3> call)
        {
            Remove(call);
        }

        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3)
        {
            foreach (Delegate call in Calls())
            {
                ((UnityAction<T0, T1, T2, T3>)call)(arg0, arg1, arg2, arg3);
            }
        }
    }
}
