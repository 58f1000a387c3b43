/*
 * Abstract base that fixes a Location once, through its protected constructor, for derived types.
 */
using Assets.Scripts.WorldData.Places;

namespace Assets.Scripts.WorldData.Orders.Combat
{
    public abstract class Moment
    {
        public Location Location { get; private set; }

        protected Moment(Location location)
        {
            Location = location;
        }
    }
}
