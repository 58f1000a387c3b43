using ZafehouseDiaries.Unity.Cameras;
using ZafehouseDiaries.Unity.Entities;
using Dalrolin.Unity;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using UnityEngine;

namespace ZafehouseDiaries.GameStates
{
    /// <summary>
    /// Gamestate for the floor plan of one location, in place of the town map. Order details and
    /// the defence plan open over it as child states.
    /// </summary>
    public class LocationMapWorldGameState : GameState, INodelessGameState
    {
        #region Methods

        /// <summary>
        /// Opens the location's floor plan in place of the town map, the way the mission planner
        /// opens its destination: behind a cross-fade the map camera zooms on the location (with
        /// its default bounds), the state changes and the location shows its rooms.
        /// </summary>
        public static bool TryShowLocationMap(LocationWorldControl location)
        {
            if (!GameStateManager.IsGameStateActive<MapWorldGameState>() || TransitionManager.AreTransitionsRunning)
                return false;

            WorldCamera.PostProcess.DoCrossFade(() =>
            {
                MapCamera.ZoomOnLocation(location);
                GameStateManager.SetGameState<LocationMapWorldGameState>();
                location.ShowInternals();
            });
            return true;
        }

        #region Gamestate management

        public override void OnGameStateActivation()
        {
            UserInterfaceManager.AddToKeyQueue(KeyCode.Escape, ReturnToTownMap);
            UserInterfaceManager.AddToKeyQueue(KeyCode.Tab, ReturnToTownMap);
        }

        public override void OnGameStateReactivation()
        {
            // A child state removed the keys on opening; they come back when it closes.
            OnGameStateActivation();
        }

        public override void OnPreChildGameStateActivation(GameState childGameState)
        {
            OnGameStateDeactivation();
        }

        public override void OnGameStateDeactivation()
        {
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Escape, ReturnToTownMap);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Tab, ReturnToTownMap);
        }

        /// <summary>
        /// Leaves the way the watch does before a turn ends: the map camera is reset and the world
        /// camera goes back to the town map.
        /// </summary>
        bool ReturnToTownMap()
        {
            if (!GameStateManager.IsGameStateActive<LocationMapWorldGameState>() || TransitionManager.AreTransitionsRunning)
                return false;

            MapCamera.ResetCamera();
            WorldCamera.MoveCameraToPosition(WorldCamera.WorldCameraPositions.Map, false, false, false);
            return true;
        }

        #endregion

        #endregion
    }
}
