// Stands in for the Unity engine's Input: there is no keyboard or mouse, so nothing is ever pressed
// and the pointer stays at the screen's corner.
namespace UnityEngine
{
    public static class Input
    {
        public static bool anyKeyDown
        {
            get { return false; }
        }

        public static Vector3 mousePosition
        {
            get { return new Vector3(0f, 0f, 0f); }
        }

        public static bool GetKey(KeyCode key)
        {
            return false;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return false;
        }

        public static bool GetMouseButton(int button)
        {
            return false;
        }

        public static bool GetMouseButtonDown(int button)
        {
            return false;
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
