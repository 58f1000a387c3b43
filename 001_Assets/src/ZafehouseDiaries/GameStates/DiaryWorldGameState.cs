using ZafehouseDiaries.Unity.Entities;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using UnityEngine;

namespace ZafehouseDiaries.GameStates
{
    /// <summary>
    /// Gamestate for reading the diary, entered by moving the world camera to the diary: the diary
    /// comes out of its hole on the desk when the state starts and goes back when it ends. The
    /// diary control turns the pages itself; the keys here close the diary.
    /// </summary>
    public class DiaryWorldGameState : GameState, INodelessGameState
    {
        #region Methods

        #region Gamestate management

        /// <summary>
        /// S and DownArrow close the diary, mirroring the map state where W and UpArrow open it.
        /// </summary>
        public override void OnGameStateActivation()
        {
            UserInterfaceManager.Controller<DiaryWorldControl>.Instance.MoveDiaryOut();

            UserInterfaceManager.AddToKeyQueue(KeyCode.Escape, CloseDiary);
            UserInterfaceManager.AddToKeyQueue(KeyCode.Tab, CloseDiary);
            UserInterfaceManager.AddToKeyQueue(KeyCode.S, CloseDiary);
            UserInterfaceManager.AddToKeyQueue(KeyCode.DownArrow, CloseDiary);
        }

        public override void OnGameStateDeactivation()
        {
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Escape, CloseDiary);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Tab, CloseDiary);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.S, CloseDiary);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.DownArrow, CloseDiary);

            UserInterfaceManager.Controller<DiaryWorldControl>.Instance.MoveDiaryIn();
        }

        /// <summary>
        /// Goes through the close button, which refuses while the diary is busy and leads back
        /// to the main menu once the epilogue is over.
        /// </summary>
        bool CloseDiary()
        {
            if (!this.IsActive)
                return false;

            UserInterfaceManager.Controller<DiaryWorldControl>.Instance.OnCloseDiaryButtonClicked(null);
            return true;
        }

        #endregion

        #endregion
    }
}
