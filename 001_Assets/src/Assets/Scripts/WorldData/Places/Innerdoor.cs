using UnityEngine;

namespace Assets.Scripts.WorldData.Places
{
    /// <summary>
    /// A door between two indoor partitions.
    /// </summary>
    public class Innerdoor : InternalEntrance
    {
        public Innerdoor(EntranceData entrances, Vector3 p1, Vector3 p2) : base(entrances, p1, p2)
        {
        }
    }
}
