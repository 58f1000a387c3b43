using UnityEngine;

namespace Assets.Scripts.WorldData.Places
{
    /// <summary>
    /// An entrance between two indoor partitions of a building; it can't be barricaded, but it can
    /// hold a trap.
    /// </summary>
    public abstract class InternalEntrance : Entrance
    {
        protected InternalEntrance(EntranceData entrances, Vector3 p1, Vector3 p2) : base(entrances, p1, p2)
        {
        }
    }
}
