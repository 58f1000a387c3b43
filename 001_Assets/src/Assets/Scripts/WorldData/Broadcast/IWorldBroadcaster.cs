namespace Assets.Scripts.WorldData.Broadcast
{
    /// <summary>
    /// A source of world messages. The register calls back into it to drop one listener or all of
    /// them.
    /// </summary>
    public interface IWorldBroadcaster
    {
        void Broadcast();

        void ClearListeners();

        void UnsubscribeListener(IWorldListener listener);
    }

    /// <summary>
    /// A broadcaster whose listeners receive messages of type TMessage; its listener table is a
    /// BroadcastRegister.ListenerData of the same type.
    /// </summary>
    public interface IWorldBroadcaster<TMessage> : IWorldBroadcaster
    {
    }
}
