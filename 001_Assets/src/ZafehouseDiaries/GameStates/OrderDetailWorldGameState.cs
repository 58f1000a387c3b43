/*
 * Lets the player leave the order detail view with Escape, Tab or a right click, each of which
 * backs up the game state while this state is active. On deactivation the key bindings are removed
 * and the generic tooltip is hidden.
 */
using ZafehouseDiaries.Data;
using ZafehouseDiaries.Unity.Cameras;
using ZafehouseDiaries.Unity.Entities;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using UnityEngine;
using ZafehouseDiaries.Unity.UserInterface;

namespace ZafehouseDiaries.GameStates
{
    /// <summary>
    /// Gamestate for order detail.
    /// </summary>
    public class OrderDetailWorldGameState : GameState, IChildGameState, INodelessGameState
    {
        #region Methods

        #region Gamestate management

        /// <summary>
        /// Called when this gamestate is activated.
        /// </summary>
        public override void OnGameStateActivation()
        {
            UserInterfaceManager.AddToKeyQueue(KeyCode.Escape, CloseOrderDetailView);
            UserInterfaceManager.AddToKeyQueue(KeyCode.Tab, CloseOrderDetailView);
        }

        public override void OnGameStateDeactivation()
        {
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Escape, CloseOrderDetailView);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Tab, CloseOrderDetailView);

            GenericTooltip.Hide(true);
        }

        public override void OnInput()
        {
            // Mouse button 1 is the right button in Unity; a right click takes the same close path
            // as the two keys.
            if (Input.GetMouseButtonDown(1))
                CloseOrderDetailView();
        }

        bool CloseOrderDetailView()
        {
            // The IsActive check stops a key or click from backing up the state stack when this
            // state is not the active one; true is returned either way.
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
