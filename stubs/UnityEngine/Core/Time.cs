// Stands in for the Unity engine's Time: frame clock advanced by the player loop, scaled by timeScale.
namespace UnityEngine
{
    public static class Time
    {
        private static float scale = 1f;

        public static float time { get; private set; }

        public static float deltaTime { get; private set; }

        public static float unscaledTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        public static int frameCount { get; private set; }

        /// <summary>How fast scaled time runs; 0 stops Time.time and WaitForSeconds.</summary>
        public static float timeScale
        {
            get { return scale; }
            set { scale = value < 0f ? 0f : value; }
        }

        internal static void Advance(float frameSeconds)
        {
            frameCount++;
            unscaledDeltaTime = frameSeconds;
            unscaledTime += frameSeconds;
            deltaTime = frameSeconds * scale;
            time += deltaTime;
        }

        internal static void Reset()
        {
            time = 0f;
            deltaTime = 0f;
            unscaledTime = 0f;
            unscaledDeltaTime = 0f;
            frameCount = 0;
            scale = 1f;
        }
    }
}
