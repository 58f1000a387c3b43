using Assets.Scripts.WorldData.Places;
using Dalrolin.Unity;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using UnityEngine;
using ZafehouseDiaries.Unity.Entities;
using ZafehouseDiaries.Unity.UserInterface;

namespace ZafehouseDiaries.GameStates
{
    /// <summary>
    /// Gamestate for planning a location's defence, over the location map: survivors are placed
    /// in the rooms they hold.
    /// </summary>
    public class DefensePlanWorldGameState : GameState, IChildGameState, INodelessGameState
    {
        #region Methods

        /// <summary>
        /// Opens over the location map, for the location open on it when survivors hold it, the
        /// way order details open over the map.
        /// </summary>
        public static bool TryShowDefensePlan(Location location)
        {
            if (!GameStateManager.IsGameStateActive<LocationMapWorldGameState>() || TransitionManager.AreTransitionsRunning)
                return false;

            if (MapWorldControl.SelectedLocation?.Entity.WorldData != location || location.Agents.AgentsHere.Count == 0)
                return false;

            return GameStateManager.SetGameState<DefensePlanWorldGameState>(true, false);
        }

        #region Gamestate management

        public override void OnGameStateActivation()
        {
            UserInterfaceManager.AddToKeyQueue(KeyCode.Escape, CloseDefensePlan);
            UserInterfaceManager.AddToKeyQueue(KeyCode.Tab, CloseDefensePlan);
        }

        public override void OnGameStateDeactivation()
        {
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Escape, CloseDefensePlan);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Tab, CloseDefensePlan);

            GenericTooltip.Hide(true);
        }

        public override void OnInput()
        {
            if (Input.GetMouseButtonDown(1))
                CloseDefensePlan();
        }

        bool CloseDefensePlan()
        {
            if (this.IsActive)
            {
                GameStateManager.BackUpGameState(false, true);
            }
            return true;
        }

        #endregion

        #endregion
    }
}
