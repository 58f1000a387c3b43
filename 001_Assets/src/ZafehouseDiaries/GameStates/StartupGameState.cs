using System;
using System.Linq;
using Assets.Scripts.Managers;
using Core = ZafehouseDiaries.Data.Module.Core;
using ZafehouseDiaries.Unity;
using ZafehouseDiaries.Unity.Cameras;
using ZafehouseDiaries.Unity.UserInterface;
using Dalrolin.Unity;
using Dalrolin.Unity.GameStates;
using Dalrolin.Social;
using ZafehouseDiaries.Unity.Entities;
using Dalrolin.Unity.Entities;

namespace ZafehouseDiaries.GameStates
{
    /// <summary>
    /// The gamestate that runs on game startup. Allows the core content to load before
    /// showing the main menu.
    /// </summary>
    public class StartupGameState : GameState, INonPlayableGameState, INodelessGameState
    {
        //Replace with the Steam app id
        const uint STEAM_APP_ID = 0;

        /// <summary>
        /// Order matters: the database is set up before user data is loaded, the build check reads
        /// the last build before it is overwritten, and core content loads before custom content.
        /// </summary>
        public override void OnInitialisation()
        {
            // -1 leaves the frame rate uncapped by this setting.
            UnityEngine.Application.targetFrameRate = -1;

            WorldCamera.Disable();

            DatabaseManager.Initialise();

            DataManager d = DataManager.Instance;
            String customDataPath = Game.AlternateCustomDataPath;
            DomainGameEntity.SetAllUserGameStateData(d.LoadMiscUserData());

            //Special considerations if the Tech Demo build was played last
            String lastGameBuildType = DomainGameEntity.GetUserGameStateData("GameBuild");
            // Set when the last build played was the tech demo, so the tech demo custom content is
            // loaded to match its saved games.
            bool techDemoContent = false;

            if (!String.IsNullOrEmpty(lastGameBuildType))
            {
                if (lastGameBuildType == Game.Builds.TechDemo.ToString())
                    techDemoContent = true;
            }

            //Update the user data to use the current game version and build
            DomainGameEntity.SetUserGameStateData("GameVersion", Game.Version);
            // Saved right away, so the next startup sees this build as the last one played.
            DomainGameEntity.SetUserGameStateData("GameBuild", Game.Build.ToString());

            //Log game version and build
            Debugging.LogAlways("[CURRENT GAME VERSION] " + Game.Version);
            Debugging.LogAlways("[CURRENT GAME BUILD] " + Game.Build.ToString());

            d.SaveMiscUserData(DomainGameEntity.GetAllUserGameStateData());

            // The handler is removed again in OnForegroundUpdate once it has fired.
            d.OnTemplateInitialisationComplete += new Action(Instance_OnTemplateInitialisationComplete);

            //Load core game content
            Core.LoadCoreGameModule();
            // Data stages 0, 1 and 2 run in order: core, custom, then the rest in
            // ContinueAfterCustomContentError.
            d.InitialiseData(0);

            //Load core custom content - forcing tech demo content if the user was playing the tech demo last
            //This will prevent an error if loading the full content on top of a saved game from the tech demo
            if (!Core.LoadCoreCustomModule(techDemoContent) || !d.InitialiseData(1))
            {
                //Show invalid custom content error panel - handled from main menu
                MainMenuManager.ShowCustomContentError();
                // When custom content fails, startup stops here; the main menu's error panel calls
                // ContinueAfterCustomContentError to finish.
                WorldCamera.Enable();
            }
            else
                ContinueAfterCustomContentError(false);
        }

        /// <summary>
        /// With deleteCustomContent set, custom content is reloaded as tech demo content and stage
        /// 1 is run again before stage 2.
        /// </summary>
        public static void ContinueAfterCustomContentError(bool deleteCustomContent)
        {
            if (deleteCustomContent)
            {
                Core.UnloadCoreCustomModule();
                Core.LoadCoreCustomModule(true);
                DataManager.Instance.InitialiseData(1);
            }
            DataManager.Instance.InitialiseData(2);

            //Wait a frame before loading settings
            Events.ScheduleActionForNextLateUpdateFrame(GameOptionsManager.LoadSettings);
            
            //Generate the default input bindings and save them
            InputManager.GenerateDefaultBindings();
            InputManager.SaveBindings();

            //Setup default key usage
            InputManager.ReserveKey(UnityEngine.KeyCode.Alpha0);
            InputManager.ReserveKey(UnityEngine.KeyCode.Alpha1);
            InputManager.ReserveKey(UnityEngine.KeyCode.Alpha2);
            InputManager.ReserveKey(UnityEngine.KeyCode.Alpha3);
            InputManager.ReserveKey(UnityEngine.KeyCode.Alpha4);
            InputManager.ReserveKey(UnityEngine.KeyCode.Alpha5);
            InputManager.ReserveKey(UnityEngine.KeyCode.Alpha6);
            InputManager.ReserveKey(UnityEngine.KeyCode.Alpha7);
            InputManager.ReserveKey(UnityEngine.KeyCode.Alpha8);
            InputManager.ReserveKey(UnityEngine.KeyCode.Alpha9);
            InputManager.ReserveKey(UnityEngine.KeyCode.Space);
            InputManager.ReserveKey(UnityEngine.KeyCode.Backspace);
            InputManager.ReserveKey(UnityEngine.KeyCode.Return);
            InputManager.ReserveKey(UnityEngine.KeyCode.KeypadEnter);
            InputManager.ReserveKey(UnityEngine.KeyCode.Y);
            InputManager.ReserveKey(UnityEngine.KeyCode.N);

            //Update social channels from last saved data
            String twitchChannel = UnityEngine.PlayerPrefs.GetString("Social.TwitchChannel", "");
            // A saved channel that no longer checks out disables the stream and clears the
            // channel.
            if (Twitch.IsChannelValidAndExists(twitchChannel))
            {
                Twitch.Enabled = true;
                Twitch.Channel = twitchChannel;
            }
            else
            {
                Twitch.Enabled = false;
                Twitch.Channel = "";
            }

            InitialiseSteam();
        }

        /// <summary>
        /// Set from the template callback and read in OnForegroundUpdate, so the menu or intro
        /// starts on the update loop.
        /// </summary>
        private bool templatesLoaded;
        private bool portraitsLoaded;

        private void Instance_OnTemplateInitialisationComplete()
        {
            this.templatesLoaded = true;
        }

        public override void OnForegroundUpdate()
        {
            if (this.templatesLoaded)
            {
                // Cleared at once so the menu or intro starts only one time.
                this.templatesLoaded = false;
                DataManager.Instance.OnTemplateInitialisationComplete -= new Action(Instance_OnTemplateInitialisationComplete);

                // Retail builds play the intro movie; other builds go straight to the main menu
                // camera.
                if (!Game.IsRetail)
                {
                    WorldCamera.MoveCameraToPosition(
                        WorldCamera.WorldCameraPositions.MainMenu, true, true, false);
                }
                else 
                {
                    IntroMovieLogic.StartMovie();
                }
            }
        }

        static void InitialiseSteam()
        {
            // Only the Steam build connects to Steam.
            if (Game.Build != Game.Builds.Steam)
                return;

            // Cleanup is registered before Initialise, so it runs at exit even when initialisation
            // fails.
            Events.OnApplicationExit += Steam.CleanUp;

            if (Steam.Initialise(STEAM_APP_ID))
                UnityEngine.Debug.LogWarning("[STEAM] Connection successful.");
            else
                UnityEngine.Debug.LogWarning("[STEAM] Steam could not be initialised: " + Steam.LastError);
        }
    }
}
