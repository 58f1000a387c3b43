using Dalrolin.Unity.GameStates;
using Engineer.Cameras;

namespace ZafehouseDiaries.GameStates
{
    /// <summary>
    /// Gamestate of the main menu, entered by moving the world camera to the menu. The menu
    /// manager reacts to its activation; the state itself shows the menu camera while it lasts.
    /// </summary>
    public class MainMenuGameState : GameState, INonPlayableGameState, INodelessGameState
    {
        #region Methods

        #region Gamestate management

        public override void OnGameStateActivation()
        {
            MainMenuCamera.Enable();
        }

        public override void OnGameStateDeactivation()
        {
            MainMenuCamera.Disable();
        }

        #endregion

        #endregion
    }
}
