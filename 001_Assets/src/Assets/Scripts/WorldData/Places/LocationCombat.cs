using System.Linq;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Orders.Combat;

namespace Assets.Scripts.WorldData.Places
{
    /// <summary>
    /// Fighting at a building: its plan against zombies (where each defender starts) and the
    /// outcome of the last or ongoing zombie attack.
    /// </summary>
    public class LocationCombat
    {
        public readonly Location Location;

        public LocationCombat(Location location)
        {
            Location = location;
        }

        public ZombieDefensePlan ZombieDefensePlan
        {
            get { return Location.Orders.AllOrders.OfType<ZombieDefensePlan>().FirstOrDefault(); }
        }

        /// <summary>
        /// Set by the attack as it starts, and kept once it is over; null until the building is
        /// first attacked.
        /// </summary>
        public ZombieDefenseResult LastOrActiveZombieDefenseResult { get; set; }
    }
}
