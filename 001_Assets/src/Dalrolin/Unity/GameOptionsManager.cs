namespace Dalrolin.Unity
{
    using System;
    using UnityEngine;

    /// <summary>
    /// The player's game options: video, audio and graphics settings, each kept in the player
    /// preferences under its group and name ("Video.Width", "Audio.MasterVolume",
    /// "Graphics.GodRays"). The options screens write the preferences; LoadSettings and
    /// ApplySettings put them into effect and tell the listeners.
    /// </summary>
    public static class GameOptionsManager
    {
        private const string WidthKey = "Video.Width";
        private const string HeightKey = "Video.Height";
        private const string FullScreenKey = "Video.FullScreen";
        private const string MasterVolumeKey = "Audio.MasterVolume";

        /// <summary>
        /// Raised after the settings have been applied, so views that depend on an option can
        /// rebuild.
        /// </summary>
        public static event Action OnGameOptionsChanged = delegate { };

        /// <summary>
        /// While set, applying the settings leaves the display mode alone; the video panel sets it
        /// so that a resolution is only switched to once the panel is left.
        /// </summary>
        public static bool SuppressResolutionUpdates { get; set; }

        /// <summary>
        /// Graphics and gameplay switches are on until the player turns them off.
        /// </summary>
        public static bool IsOptionEnabled(string option)
        {
            return PlayerPrefs.GetInt(option, 1) != 0;
        }

        /// <summary>
        /// Stored as a percentage; the full volume until the player lowers it.
        /// </summary>
        public static float GetMasterVolume()
        {
            return Mathf.Clamp01(PlayerPrefs.GetInt(MasterVolumeKey, 100) / 100f);
        }

        /// <summary>
        /// Puts the saved settings into effect at start-up; a display mode never saved keeps the
        /// current one.
        /// </summary>
        public static void LoadSettings()
        {
            ApplySettings();
        }

        /// <summary>
        /// Applies the stored settings, writes the preferences out and raises
        /// OnGameOptionsChanged.
        /// </summary>
        public static void ApplySettings()
        {
            if (!SuppressResolutionUpdates)
            {
                var width = PlayerPrefs.GetInt(WidthKey, Screen.width);
                var height = PlayerPrefs.GetInt(HeightKey, Screen.height);
                var fullScreen = PlayerPrefs.GetInt(FullScreenKey, Screen.fullScreen ? 1 : 0) != 0;

                if (width != Screen.width || height != Screen.height || fullScreen != Screen.fullScreen)
                {
                    Screen.SetResolution(width, height, fullScreen);
                }
            }

            AudioListener.volume = GetMasterVolume();

            PlayerPrefs.Save();
            OnGameOptionsChanged();
        }
    }
}
