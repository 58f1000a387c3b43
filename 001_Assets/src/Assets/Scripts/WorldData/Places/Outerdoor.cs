using UnityEngine;

namespace Assets.Scripts.WorldData.Places
{
    /// <summary>
    /// A door from a corridor to the outside.
    /// </summary>
    public class Outerdoor : ExternalEntrance
    {
        public Outerdoor(EntranceData entrances, Vector3 p1, Vector3 p2) : base(entrances, p1, p2)
        {
        }
    }
}
