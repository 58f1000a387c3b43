using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using UnityEngine;
using ZafehouseDiaries.Unity.Directors;

namespace ZafehouseDiaries.GameStates
{
    /// <summary>
    /// Gamestate while a cinematic plays over the current view: the survivor photos and the watch
    /// stand aside until it is removed again. Escape skips a cinematic that can be skipped.
    /// </summary>
    public class CinematicGameState : GameState, IChildGameState, INodelessGameState
    {
        public override void OnGameStateActivation()
        {
            UserInterfaceManager.AddToKeyQueue(KeyCode.Escape, CinematicDirector.CancelCinematic);
        }

        public override void OnGameStateDeactivation()
        {
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Escape, CinematicDirector.CancelCinematic);
        }
    }
}
