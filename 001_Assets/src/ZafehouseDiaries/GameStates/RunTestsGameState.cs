using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.GameStates;

namespace ZafehouseDiaries.GameStates
{
    /// <summary>
    /// The gamestate for running unit tests.
    /// </summary>
    public class RunTestsGameState : GameState, INodelessGameState
    {
    }
}
