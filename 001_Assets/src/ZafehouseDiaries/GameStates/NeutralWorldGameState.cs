using Dalrolin.Unity;
using Dalrolin.Unity.GameStates;
using ZafehouseDiaries.Data;
using ZafehouseDiaries.Unity;
using ZafehouseDiaries.Unity.Cameras;
using ZafehouseDiaries.Unity.Entities;

namespace ZafehouseDiaries.GameStates
{
    /// <summary>
    /// Completely blank, neutral game state. Mainly used for momentary transitions.
    /// </summary>
    public class NeutralWorldGameState : GameState, IChildGameState, INodelessGameState
    {
    }
}
