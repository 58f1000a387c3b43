// Stand-in for UnityEngine.Animation and AnimationState (legacy animation module): states keep
// their speed and time; no pose is applied.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AnimationState
    {
        internal AnimationState(string name) { this.name = name; }

        public string name { get; private set; }
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        /// <summary>Length of the clip in seconds; the stand-in has no clip data, so 0.</summary>
        public float length { get; internal set; }
    }

    public sealed class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

        /// <summary>The state of the named clip.</summary>
        public AnimationState this[string name]
        {
            get
            {
                AnimationState state;
                if (!states.TryGetValue(name, out state))
                    states[name] = state = new AnimationState(name);
                return state;
            }
        }
    }
}
