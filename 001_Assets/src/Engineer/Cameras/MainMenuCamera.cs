/*
 * Keeps the menu camera's viewport rect and aspect in line with the world camera. Static calls on
 * Instance show or hide its object and fade or stop the menu and win sounds through its cached
 * sound emitter.
 */
namespace Engineer.Cameras
{
    using UnityEngine;
    using Dalrolin.Unity;
    using Dalrolin.Unity.Audio;

    [RequireComponent(typeof(Camera))]
    public class MainMenuCamera : Singleton<MainMenuCamera>
    {
        //==================
        // Private Properties
        //==================
        
        [CacheComponent]
        private Camera menuCamera;

        [SerializeField]
        private Camera worldCamera;

        [CacheComponent]
        private SoundEmitter sfxEmitter;

        // Minimise the number of updates we run
        private float nextCheck = 0;


        //==================
        // Public Methods
        //==================
        
        private void Update()
        {
            // Don't update every frame
            if (Time.unscaledTime < this.nextCheck)
            {
                return;
            }
            // Unscaled time keeps the check running every half second even while the timescale is
            // zero.
            this.nextCheck = Time.unscaledTime + 0.5f;

            // Copies rect and aspect only when they differ, which keeps the menu camera's viewport
            // matching the world camera's.
            if (this.menuCamera.rect != this.worldCamera.rect || this.menuCamera.aspect != this.worldCamera.aspect)
            {
                this.menuCamera.rect = this.worldCamera.rect;
                this.menuCamera.aspect = this.worldCamera.aspect;
            }
        }

        /// <summary>
        /// Deactivating the object also stops Update, so the viewport sync pauses while the menu is
        /// hidden.
        /// </summary>
        public static void Enable()
        {
            Instance.gameObject.SetActive(true);
        }

        public static void Disable()
        {
            Instance.gameObject.SetActive(false);
        }

        public static void PlayMainMenuMusic()
        {
        }

        public static void PlayWinMusic()
        {
          
        }

        public static void FadeOutWinMusic()
        {
            Instance.sfxEmitter.FadeOutSound("WinMusic", 0.2f);
        }

        public static void FadeOutMenuMusic()
        {
            Instance.sfxEmitter.FadeOutSound("MenuMusic", 0.5f);
        }

        public static void StopMusic()
        {
            Instance.sfxEmitter.StopPlayingSound("MenuMusic");
            Instance.sfxEmitter.StopPlayingSound("WinMusic");
        }
    }
}
