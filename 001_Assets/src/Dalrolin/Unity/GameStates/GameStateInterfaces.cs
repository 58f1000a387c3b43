namespace Dalrolin.Unity.GameStates
{
    /// <summary>
    /// Marks a state without a root GameObject of its own ("0. User Interface" / "1. World").
    /// </summary>
    public interface INodelessGameState
    {
    }

    /// <summary>
    /// Marks a state in which the game itself is not being played, such as loading or menus.
    /// </summary>
    public interface INonPlayableGameState
    {
    }

    /// <summary>
    /// Marks a state that sits on top of a parent state and is removed together with it.
    /// </summary>
    public interface IChildGameState
    {
    }
}
