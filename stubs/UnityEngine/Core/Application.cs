// Stands in for the Unity engine's Application and RuntimePlatform: platform, folders, frame rate
// and quitting for the player loop.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        LinuxPlayer = 13
    }

    public static class Application
    {
        public static bool isEditor
        {
            get { return EngineHost.IsEditor; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static RuntimePlatform platform
        {
            get { return RuntimePlatform.LinuxPlayer; }
        }

        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// A folder for the user's data: GAME_PERSISTENT_DATA_PATH when set, otherwise one under the
        /// user's local application data. Created when missing.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "unity3d", "Player");
                }
                path = Path.GetFullPath(path);
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>Asks the player loop to stop; EngineHost.Run ends and scripts get OnApplicationQuit.</summary>
        public static void Quit()
        {
            PlayerLoop.QuitRequested = true;
        }

        /// <summary>No browser is opened; the address is logged.</summary>
        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
        }
    }
}
