using Dalrolin.Unity.GameStates;

namespace ZafehouseDiaries.GameStates
{
    /// <summary>
    /// Gamestate while a cinematic plays over the current view: the survivor photos and the watch
    /// stand aside until it is removed again.
    /// </summary>
    public class CinematicGameState : GameState, IChildGameState, INodelessGameState
    {
    }
}
