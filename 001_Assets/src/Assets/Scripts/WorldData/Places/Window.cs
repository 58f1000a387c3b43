using UnityEngine;

namespace Assets.Scripts.WorldData.Places
{
    /// <summary>
    /// A window from a room to the outside.
    /// </summary>
    public class Window : ExternalEntrance
    {
        public Window(EntranceData entrances, Vector3 p1, Vector3 p2) : base(entrances, p1, p2)
        {
        }
    }
}
