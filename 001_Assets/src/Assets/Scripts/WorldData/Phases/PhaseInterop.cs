namespace Assets.Scripts.WorldData.Phases
{
    using System;
    using System.Collections.Generic;

    using Assets.Scripts.Managers;
    using Assets.Scripts.WorldData.Broadcast;
    using Dalrolin.Unity;

    /// <summary>
    /// Lets engine-side objects, which are no world listeners, follow the phase manager's
    /// pre-transition broadcasts with a plain callback. Each callback is subscribed under a
    /// listener of its own, so unsubscribing one leaves the others.
    /// </summary>
    public static class PhaseInterop
    {
        private sealed class CallbackListener : IWorldListener
        {
        }

        private static readonly Dictionary<Action<TransitionData>, CallbackListener> preTransitionListeners = new Dictionary<Action<TransitionData>, CallbackListener>();

        /// <summary>
        /// A callback already subscribed is not added twice.
        /// </summary>
        public static void SubscribeToPreTransitions(Action<TransitionData> callback)
        {
            if (preTransitionListeners.ContainsKey(callback))
            {
                return;
            }

            var listener = new CallbackListener();
            Singleton<DataManager>.Instance.PhaseManager.PreTransitionBroadcaster.Listeners.Subscribe(listener, callback);
            preTransitionListeners.Add(callback, listener);
        }

        public static void UnsubscribeToPreTransitions(Action<TransitionData> callback)
        {
            CallbackListener listener;
            if (!preTransitionListeners.TryGetValue(callback, out listener))
            {
                return;
            }

            Singleton<DataManager>.Instance.PhaseManager.PreTransitionBroadcaster.Listeners.Unsubscribe(listener);
            preTransitionListeners.Remove(callback);
        }
    }
}
