// Stands in for the Unity engine's host (no Unity equivalent): what the start program and tests
// use to run frames of the player loop.
namespace UnityEngine
{
    public static class EngineHost
    {
        private static float frameTime = 1f / 60f;

        /// <summary>Seconds one frame advances Time.time (before timeScale); default 1/60.</summary>
        public static float FrameTime
        {
            get { return frameTime; }
            set { frameTime = value; }
        }

        /// <summary>What Application.isEditor reports; default false.</summary>
        public static bool IsEditor { get; set; }

        /// <summary>
        /// A prefab that Resources.Load finds at path (folders separated by '/'): an asset outside the
        /// scene, so what is added to it and its children never wakes; Instantiate makes scene copies.
        /// </summary>
        public static GameObject NewPrefab(string path)
        {
            GameObject prefab = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
            prefab.isAsset = true;
            PlayerLoop.Objects.Remove(prefab);
            Resources.Prefabs[path] = prefab;
            return prefab;
        }

        /// <summary>Presses the key (or mouse button, KeyCode.Mouse0 onwards): it is down for the whole next frame.</summary>
        public static void Press(KeyCode key)
        {
            Input.Press(key);
        }

        /// <summary>Runs one frame: Time advances, then Start, Update, InvokeRepeating, coroutines, LateUpdate, pending destroys.</summary>
        public static void Step()
        {
            PlayerLoop.Step();
        }

        /// <summary>
        /// Steps until Application.Quit() was called or maxFrames frames ran (no limit when maxFrames &lt;= 0);
        /// on quit the scripts get OnApplicationQuit. Returns the frames run.
        /// </summary>
        public static int Run(int maxFrames)
        {
            int frames = 0;
            while (!PlayerLoop.QuitRequested && (maxFrames <= 0 || frames < maxFrames))
            {
                PlayerLoop.Step();
                frames++;
            }
            if (PlayerLoop.QuitRequested)
            {
                PlayerLoop.SendQuit();
            }
            return frames;
        }

        /// <summary>Destroys every object, clears the quit flag and resets Time and frameCount (for tests).</summary>
        public static void Reset()
        {
            PlayerLoop.Reset();
        }
    }
}
