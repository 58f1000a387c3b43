// Stands in for the Unity engine's Screen: a 1920x1080 display whose resolution and full-screen
// flag SetResolution changes, and the cursor flag.
namespace UnityEngine
{
    public static class Screen
    {
        static int currentWidth = 1920, currentHeight = 1080;

        public static int width
        {
            get { return currentWidth; }
        }

        public static int height
        {
            get { return currentHeight; }
        }

        public static bool fullScreen { get; set; } = true;

        public static bool showCursor { get; set; } = true;

        /// <summary>Switches the display mode; sizes below one pixel are ignored.</summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            if (width < 1 || height < 1) return;
            currentWidth = width;
            currentHeight = height;
            fullScreen = fullscreen;
        }
    }
}
