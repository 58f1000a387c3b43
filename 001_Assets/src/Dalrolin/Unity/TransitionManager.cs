namespace Dalrolin.Unity
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Tracks running user-interface transitions (tweens, animations) so input can wait for them:
    /// each is registered with a test that says when it is done.
    /// </summary>
    public static class TransitionManager
    {
        private struct Transition
        {
            public string Name;
            public Func<bool> IsComplete;
        }

        private static readonly List<Transition> running = new List<Transition>();

        /// <summary>
        /// True while a registered transition is not complete; finished ones are dropped on each
        /// check.
        /// </summary>
        public static bool AreTransitionsRunning
        {
            get
            {
                running.RemoveAll(t => t.IsComplete());
                return running.Count > 0;
            }
        }

        public static void AddRunningTransition(Func<bool> isComplete)
        {
            AddRunningTransition(string.Empty, isComplete);
        }

        /// <summary>
        /// The name only labels the transition for debugging.
        /// </summary>
        public static void AddRunningTransition(string name, Func<bool> isComplete)
        {
            if (isComplete == null)
            {
                throw new ArgumentNullException("isComplete");
            }
            running.Add(new Transition { Name = name, IsComplete = isComplete });
        }
    }
}
