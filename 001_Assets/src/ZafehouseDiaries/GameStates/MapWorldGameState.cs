/*
 * Sets up the town map view whenever this state becomes active. It moves the world camera to the
 * map position, puts the map control into its town configuration and shows it, then binds Escape
 * plus the WASD and arrow keys to handlers. Each direction pair opens one panel: diary, shelf,
 * location supplies or dossier. Deactivation removes exactly the same key and handler pairs, and
 * it also runs just before a child state activates, so the map's keys are unbound under a child
 * and bound again on reactivation.
 */
using ZafehouseDiaries.Data;
using ZafehouseDiaries.Unity.Cameras;
using ZafehouseDiaries.Unity.Entities;
using ZafehouseDiaries.Unity.UserInterface;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using UnityEngine;

namespace ZafehouseDiaries.GameStates
{
    /// <summary>
    /// Gamestate for viewing the map - no nodes.
    /// </summary>
    public class MapWorldGameState : GameState, INodelessGameState
    {
        #region Fields

        /// <summary>
        /// Set only while OnGameStateActivation runs, so a nested call to it during that time
        /// returns at once instead of moving the camera again and adding every key handler a second
        /// time.
        /// </summary>
        bool isActivating = false;
        #endregion

        #region Methods

        #region Gamestate management

        /// <summary>
        /// Called when this gamestate is activated.
        /// </summary>
        public override void OnGameStateActivation()
        {
            if (isActivating)
                return;
            isActivating = true;
            WorldCamera.MoveCameraToPosition(WorldCamera.WorldCameraPositions.Map);
            MapWorldControl.SetMapConfiguration(MapWorldControl.MapConfigurations.Town);

            UserInterfaceManager.Controller<MapWorldControl>.Instance.Show();

            // Each binding here has a matching RemoveFromKeyQueue in OnGameStateDeactivation with
            // the same key and handler; a pair added here but not removed there stays bound after
            // the state ends or a child takes over.
            UserInterfaceManager.AddToKeyQueue(KeyCode.Escape, ShowGameInProgressMenu);
            UserInterfaceManager.AddToKeyQueue(KeyCode.W, TryShowDiary);
            UserInterfaceManager.AddToKeyQueue(KeyCode.UpArrow, TryShowDiary);
            UserInterfaceManager.AddToKeyQueue(KeyCode.A, TryShowShelf);
            UserInterfaceManager.AddToKeyQueue(KeyCode.LeftArrow, TryShowShelf);
            UserInterfaceManager.AddToKeyQueue(KeyCode.D, TryShowLocationSupplies);
            UserInterfaceManager.AddToKeyQueue(KeyCode.RightArrow, TryShowLocationSupplies);
            UserInterfaceManager.AddToKeyQueue(KeyCode.S, TryShowDossier);
            UserInterfaceManager.AddToKeyQueue(KeyCode.DownArrow, TryShowDossier);

            isActivating = false;
        }

        bool ShowGameInProgressMenu()
        {
            return MainMenuManager.TryShowGameInProgressMenu();
        }

        /// <summary>
        /// Reactivation repeats the full activation, so the camera position, map configuration,
        /// visible map control and key bindings are all restored after a child state ends.
        /// </summary>
        public override void OnGameStateReactivation()
        {
            OnGameStateActivation();
        }

        public override void OnPreChildGameStateActivation(GameState childGameState)
        {
            OnGameStateDeactivation();
        }

        public override void OnGameStateDeactivation()
        {
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Escape, ShowGameInProgressMenu);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.W, TryShowDiary);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.UpArrow, TryShowDiary);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.A, TryShowShelf);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.LeftArrow, TryShowShelf);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.D, TryShowLocationSupplies);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.RightArrow, TryShowLocationSupplies);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.S, TryShowDossier);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.DownArrow, TryShowDossier);
        }

        bool TryShowDiary()
        {
            // Returns false without acting unless the map state is the active one, otherwise it
            // passes on whatever the diary control returns; the shelf, supplies and dossier
            // handlers below follow the same pattern.
            if (!GameStateManager.IsGameStateActive<MapWorldGameState>())
                return false;

            return DiaryWorldControl.TryShowDiary();
        }

        bool TryShowShelf()
        {
            if (!GameStateManager.IsGameStateActive<MapWorldGameState>())
                return false;

            return ShelfNotepadWorldControl.TryShowShelf();
        }

        bool TryShowLocationSupplies()
        {
            if (!GameStateManager.IsGameStateActive<MapWorldGameState>())
                return false;

            return LocationItemsWorldControl.TryShowLocationSupplies();
        }

        bool TryShowDossier()
        {
            if (!GameStateManager.IsGameStateActive<MapWorldGameState>())
                return false;

            return SurvivorManagerUserInterfaceObject.TryShowDossier();
        }

        #endregion

        #endregion
    }
}
