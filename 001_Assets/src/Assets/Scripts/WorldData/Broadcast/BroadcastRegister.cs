/*
 * Keeps a static two-way index between broadcasters and their listeners, and gives each
 * broadcaster a ListenerData store that pairs each subscribed listener with a callback and a
 * gating predicate. Subscribing through ListenerData first records the pair in the static index
 * and then stores the callback. Send runs each stored callback whose predicate accepts the
 * message. Unsubscribing removes the pair from both places, and once a store is empty its
 * broadcaster is dropped from the index and its ClearListeners is called. The two static
 * dictionaries are shared by all broadcasters and are updated together so that each mirrors the
 * other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrolin.Collections.Generic;

namespace Assets.Scripts.WorldData.Broadcast
{
    public static class BroadcastRegister
    {
        /// <summary>
        /// Callback store for one broadcaster, keyed by listener, so a listener holds at most one
        /// callback and one predicate in a given store.
        /// </summary>
        public class ListenerData<TMessage>
        {
            private readonly IWorldBroadcaster<TMessage> _bCaster;
            //                       listener reference, method to call, predicate evaluated before invoking method
            private readonly Dictionary<IWorldListener, System.Collections.Generic.Tuple<Action<TMessage>, Predicate<TMessage>>> _data;
            
            public ListenerData(IWorldBroadcaster<TMessage> bCaster)
            {
                this._bCaster = bCaster;
                this._data = new Dictionary<IWorldListener, System.Collections.Generic.Tuple<Action<TMessage>, Predicate<TMessage>>>();
            }

            public void Subscribe(IWorldListener listener, Action<TMessage> method, Predicate<TMessage> predicate = null)
            {
                RegisterListener(listener, this._bCaster);
                // A null predicate is replaced by one that accepts every message. Add throws for a
                // listener already in this store.
                this._data.Add(listener, new System.Collections.Generic.Tuple<Action<TMessage>, Predicate<TMessage>>(method, predicate ?? ((TMessage obj) => { return true; })));
            }

            public void Unsubscribe(IWorldListener listener)
            {
                // The static pair is removed only when the listener was actually stored here, so
                // unsubscribing an unknown listener leaves the index alone but can still drop the
                // broadcaster below.
                if (this._data.Remove(listener))
                {
                    DeregisterListener(listener, this._bCaster);
                }
                // Once no listener remains, the broadcaster leaves the static index, and
                // DeregisterBroadcaster also calls its ClearListeners.
                if (!this._data.Any())
                {
                    DeregisterBroadcaster(this._bCaster);
                }
            }

            public void Clear()
            {
                // Empties only this store; the static index keeps its entries.
                this._data.Clear();
            }

            public void Send(TMessage msg)
            {
                // Callbacks run over the pooled collection rather than over the dictionary itself,
                // and the using block disposes that collection after the loop.
                using (var actions = PooledList<System.Collections.Generic.Tuple<Action<TMessage>, Predicate<TMessage>>>.GetFreeCollection(
                    this._data.Values))
                {
                    foreach (System.Collections.Generic.Tuple<Action<TMessage>, Predicate<TMessage>> tup in actions)
                    {
                        // Second is the predicate and First the callback, in the order Subscribe
                        // built the tuple; a rejected message skips only that listener.
                        if (tup.Second(msg))
                        {
                            tup.First(msg);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps each broadcaster to its listeners. RegisteredListeners holds the reverse mapping,
        /// so either side can be removed without scanning every entry.
        /// </summary>
        private static readonly Dictionary<IWorldBroadcaster, HashSet<IWorldListener>> RegisteredBroadcasters = new Dictionary<IWorldBroadcaster, HashSet<IWorldListener>>();

        private static readonly Dictionary<IWorldListener, HashSet<IWorldBroadcaster>> RegisteredListeners = new Dictionary<IWorldListener, HashSet<IWorldBroadcaster>>();

        public static void RegisterBroadcaster(IWorldBroadcaster bc)
        {
            // Idempotent: a broadcaster that is already known keeps its existing listener set.
            if (!RegisteredBroadcasters.ContainsKey(bc))
            {
                RegisteredBroadcasters.Add(bc, new HashSet<IWorldListener>());
            }
        }

        /// <summary>
        /// This will also register the broadcaster if it hasn't been registered.
        /// </summary>
        public static void RegisterListener(IWorldListener ls, IWorldBroadcaster bc)
        {
            RegisterBroadcaster(bc);
            RegisteredBroadcasters[bc].Add(ls);

            if (!RegisteredListeners.ContainsKey(ls))
            {
                RegisteredListeners.Add(ls, new HashSet<IWorldBroadcaster>());
            }
            RegisteredListeners[ls].Add(bc);
        }

        public static void DeregisterBroadcaster(IWorldBroadcaster bc)
        {
            if (!RegisteredBroadcasters.ContainsKey(bc))
            {
                return;
            }

            // do not use unsub!
            foreach (IWorldListener ls in RegisteredBroadcasters[bc])
            {
                // This removes only the back reference. A listener left with no broadcasters keeps
                // an empty set here, whereas DeregisterListener drops such an entry.
                RegisteredListeners[ls].Remove(bc);
            }
            RegisteredBroadcasters.Remove(bc);
            // Called only after both dictionaries have been updated.
            bc.ClearListeners();
        }

        public static void DeregisterListener(IWorldListener ls, IWorldBroadcaster bc)
        {
            if (!RegisteredListeners.ContainsKey(ls))
            {
                return;
            }

            RegisteredListeners[ls].Remove(bc);
            // A listener with no broadcasters left is dropped entirely, so the ContainsKey check
            // above later returns false for it.
            if (!RegisteredListeners[ls].Any())
            {
                RegisteredListeners.Remove(ls);
            }
            // The broadcaster is indexed without a check, so bc is expected to be registered
            // whenever ls is; otherwise the indexer throws KeyNotFoundException.
            RegisteredBroadcasters[bc].Remove(ls);
            bc.UnsubscribeListener(ls);
        }

        public static void DeregisterListener(IWorldListener ls)
        {
            if (!RegisteredListeners.ContainsKey(ls))
            {
                return;
            }

            // ToList iterates a snapshot, so the listener's set can change during the loop without
            // breaking enumeration; the entry itself is removed once, after the loop.
            foreach (IWorldBroadcaster bc in RegisteredListeners[ls].ToList())
            {
                RegisteredBroadcasters[bc].Remove(ls);
                bc.UnsubscribeListener(ls);
            }
            RegisteredListeners.Remove(ls);
        }

        public static void ClearAll()
        {
            // Each broadcaster clears its listeners before both dictionaries are emptied.
            foreach (IWorldBroadcaster bc in RegisteredBroadcasters.Keys)
            {
                bc.ClearListeners();
            }
            RegisteredBroadcasters.Clear();
            RegisteredListeners.Clear();
        }
    }
}
