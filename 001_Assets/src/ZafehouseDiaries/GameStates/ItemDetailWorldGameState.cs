/*
 * Escape, Tab and a right click close the item page by backing up the gamestate. The keys are
 * queued while the state is active, and they are removed, along with any open tooltip, when it
 * ends.
 */
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using UnityEngine;
using ZafehouseDiaries.Unity.UserInterface;

namespace ZafehouseDiaries.GameStates
{
    /// <summary>
    /// Gamestate for the item page of the location supplies, over the map.
    /// </summary>
    public class ItemDetailWorldGameState : GameState, IChildGameState, INodelessGameState
    {
        #region Methods

        #region Gamestate management

        public override void OnGameStateActivation()
        {
            UserInterfaceManager.AddToKeyQueue(KeyCode.Escape, CloseItemDetailView);
            UserInterfaceManager.AddToKeyQueue(KeyCode.Tab, CloseItemDetailView);
        }

        public override void OnGameStateDeactivation()
        {
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Escape, CloseItemDetailView);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Tab, CloseItemDetailView);

            GenericTooltip.Hide(true);
        }

        public override void OnInput()
        {
            if (Input.GetMouseButtonDown(1))
                CloseItemDetailView();
        }

        bool CloseItemDetailView()
        {
            // The IsActive check stops a queued key or a late click from backing up some other
            // state once this one is no longer active; true is returned either way.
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
