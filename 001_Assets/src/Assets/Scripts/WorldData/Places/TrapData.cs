using System.Linq;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Orders;

namespace Assets.Scripts.WorldData.Places
{
    /// <summary>
    /// Traps of a field or road: the field trap set there, and how ready the survivors ambushing it
    /// from the neighbouring buildings are.
    /// </summary>
    public class TrapData
    {
        /// <summary>
        /// This many ambushing survivors make an ambush fully prepared.
        /// </summary>
        private const float FullAmbushParty = 4f;

        public readonly Location Location;

        public FieldTrap FieldTrap { get; set; }

        public bool HasTrapHere
        {
            get { return FieldTrap != null && FieldTrap.Uses > 0; }
        }

        /// <summary>
        /// From 0 (nobody lies in wait here) to 1 (a full ambush party is ready).
        /// </summary>
        public float AmbushPreparedness
        {
            get
            {
                var ambushers = Location.Borders.BorderLocations.Values
                    .SelectMany(b => b.Orders.AllOrders.OfType<Ambush>())
                    .Where(a => a.FieldToAmbush == Location)
                    .Sum(a => a.Assigned.Living().Count());
                return System.Math.Min(1f, ambushers / FullAmbushParty);
            }
        }

        public TrapData(Location location)
        {
            Location = location;
        }
    }
}
