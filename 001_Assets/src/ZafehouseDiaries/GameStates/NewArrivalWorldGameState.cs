/*
 * Binds Escape and Tab to TryCloseNewArrival while a new arrival is shown and removes both
 * bindings on deactivation; the handler does no work and returns false for either key.
 */
using ZafehouseDiaries.Data;
using ZafehouseDiaries.Unity.Cameras;
using ZafehouseDiaries.Unity.Entities;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using UnityEngine;

namespace ZafehouseDiaries.GameStates
{
    /// <summary>
    /// Gamestate for viewing a new arrival.
    /// </summary>
    public class NewArrivalWorldGameState : GameState, INodelessGameState
    {
        #region Methods

        #region Gamestate management

        /// <summary>
        /// Called when this gamestate is activated.
        /// </summary>
        public override void OnGameStateActivation()
        {
            UserInterfaceManager.AddToKeyQueue(KeyCode.Escape, TryCloseNewArrival);
            UserInterfaceManager.AddToKeyQueue(KeyCode.Tab, TryCloseNewArrival);
        }

        /// <summary>
        /// Each removal must pass the same key and method as the matching add in
        /// OnGameStateActivation, or that binding is not taken out.
        /// </summary>
        public override void OnGameStateDeactivation()
        {
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Escape, TryCloseNewArrival);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Tab, TryCloseNewArrival);
        }

        bool TryCloseNewArrival()
        {
            return false;
        }

        #endregion

        #endregion
    }
}
