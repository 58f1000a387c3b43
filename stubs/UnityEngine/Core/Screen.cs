// Stands in for the Unity engine's Screen: a fixed 1920x1080 display and the cursor flag.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width
        {
            get { return 1920; }
        }

        public static int height
        {
            get { return 1080; }
        }

        public static bool showCursor { get; set; } = true;
    }
}
