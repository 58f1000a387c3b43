/*
 * Tracks the power state of one location. Grid membership and supply are delegated to the town
 * map's PowerGrid, and only a broken flag is kept here. Break and Repair refresh the grid's active
 * cache by default. Passing false leaves the cache unrefreshed, so several changes can be applied
 * before one refresh.
 */
using Assets.Scripts.WorldData.Phases;
using Assets.Scripts.WorldData.Broadcast;
using System.Collections.Generic;
using System.Linq;
using Dalrolin.Data;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Timelogs;
using Assets.Scripts.WorldData.Templates.Artifacts;

namespace Assets.Scripts.WorldData.Places
{
    public class PowerData
    {
        public readonly Location Location;

        public bool IsOnGrid { get => Location.Town.TownMap.PowerGrid.IsLocationOnGrid(Location); }
        /// <summary>
        /// Rebuilt on every read by scanning all town locations for on-grid ones other than this
        /// one at a distance below 1.5. Distances of 1 and about 1.41 qualify, but 2 does not.
        /// </summary>
        public HashSet<Location> PowerConnections
        { 
            get => (from loc in Location.Town.TownMap.AllLocations
                    where loc != Location &&
                          loc.Power.IsOnGrid &&
                          loc.Spatial.DistanceTo(Location.Spatial) < 1.5f
                    select loc).ToHashSet();
        }
        public bool IsBroken { get; private set; }
        public bool IsPowered
        {
            get
            {
                // A broken or off-grid location is unpowered without asking the grid.
                if (IsBroken || !IsOnGrid) return false;
                return Location.Town.TownMap.PowerGrid.IsLocationPoweredByGrid(Location);
            }
        }

        public void Break(bool updateCache = true)
        {
            IsBroken = true;
            if (updateCache)
            {
                Location.Town.TownMap.PowerGrid.UpdateActiveCache();
            }
        }

        public void Repair(bool updateCache = true)
        {
            IsBroken = false;
            if (updateCache)
            {
                Location.Town.TownMap.PowerGrid.UpdateActiveCache();
            }
        }

        public PowerData(Location location)
        {
            Location = location;
        }
    }
}
