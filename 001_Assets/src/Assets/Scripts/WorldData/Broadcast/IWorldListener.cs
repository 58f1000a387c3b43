namespace Assets.Scripts.WorldData.Broadcast
{
    /// <summary>
    /// Marks an object that subscribes to broadcasters; BroadcastRegister keys its tables by it,
    /// and the callbacks themselves are passed on subscription.
    /// </summary>
    public interface IWorldListener
    {
    }
}
