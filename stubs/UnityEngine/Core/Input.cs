// Stands in for the Unity engine's Input: there is no keyboard or mouse device and the pointer
// stays at the screen's corner; the start presses keys and mouse buttons (EngineHost.Press), each
// down for the whole of the next frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

        /// <summary>The key (or mouse button, KeyCode.Mouse0 onwards) goes down next frame.</summary>
        internal static void Press(KeyCode key)
        {
            pressed.Add(key);
        }

        /// <summary>At the start of a frame: the keys pressed before it are down in it, and only those.</summary>
        internal static void NextFrame()
        {
            down.Clear();
            down.UnionWith(pressed);
            pressed.Clear();
        }

        public static bool anyKeyDown
        {
            get { return down.Count > 0; }
        }

        public static Vector3 mousePosition
        {
            get { return new Vector3(0f, 0f, 0f); }
        }

        public static bool GetKey(KeyCode key)
        {
            return down.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return down.Contains(key);
        }

        public static bool GetMouseButton(int button)
        {
            return down.Contains(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return down.Contains(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonUp(int button)
        {
            return false;
        }

        public static float GetAxisRaw(string axisName)
        {
            return 0f;
        }
    }
}
