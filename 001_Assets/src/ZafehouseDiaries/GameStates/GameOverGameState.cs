using Dalrolin.Unity.GameStates;

namespace ZafehouseDiaries.GameStates
{
    /// <summary>
    /// Gamestate of the epilogue, entered by moving the world camera to the win or lose view. The
    /// game-over manager drives the screen; its buttons lead back to the diary or the main menu.
    /// </summary>
    public class GameOverGameState : GameState, INonPlayableGameState, INodelessGameState
    {
    }
}
