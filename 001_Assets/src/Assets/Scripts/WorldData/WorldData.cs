namespace Assets.Scripts.WorldData
{
    /// <summary>
    /// Base of every piece of world state that a game entity can show: places, artifacts, agents,
    /// injuries. Game entities and global flags are typed against it.
    /// </summary>
    public abstract class WorldData
    {
    }
}
