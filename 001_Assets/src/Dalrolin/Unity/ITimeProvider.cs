namespace Dalrolin.Unity
{
    /// <summary>
    /// A clock that time-driven behaviours read instead of the engine's time, so their time can
    /// be scaled or stopped on its own.
    /// </summary>
    public interface ITimeProvider
    {
        float GetTime();

        float GetDeltaTime();

        bool Paused { get; }
    }
}
