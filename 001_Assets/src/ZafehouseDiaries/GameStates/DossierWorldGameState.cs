using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using UnityEngine;

namespace ZafehouseDiaries.GameStates
{
    /// <summary>
    /// Gamestate for reading a survivor's dossier over the map; the dossier control shows and
    /// hides with it.
    /// </summary>
    public class DossierWorldGameState : GameState, IChildGameState, INodelessGameState
    {
        #region Methods

        #region Gamestate management

        /// <summary>
        /// W and UpArrow close the dossier, mirroring the map state where S and DownArrow open it.
        /// </summary>
        public override void OnGameStateActivation()
        {
            UserInterfaceManager.AddToKeyQueue(KeyCode.Escape, CloseDossier);
            UserInterfaceManager.AddToKeyQueue(KeyCode.Tab, CloseDossier);
            UserInterfaceManager.AddToKeyQueue(KeyCode.W, CloseDossier);
            UserInterfaceManager.AddToKeyQueue(KeyCode.UpArrow, CloseDossier);
        }

        public override void OnGameStateDeactivation()
        {
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Escape, CloseDossier);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Tab, CloseDossier);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.W, CloseDossier);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.UpArrow, CloseDossier);
        }

        public override void OnInput()
        {
            if (Input.GetMouseButtonDown(1))
                CloseDossier();
        }

        bool CloseDossier()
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
