/*
 * Works out, for one location, the bounding box and centre of its child places, and finds the
 * neighbouring locations that lie beyond each of its four edges. SetBorderData must run first. It
 * fills Centre and the X and Y ranges, then calls RefreshBorderLocations, which asks
 * GetBorderLocation for each direction and keeps only the directions that have a neighbour. The
 * zombie-count properties read that direction map and the parent sector's zombie data, so they
 * fail on a null map if read before setup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrolin.Core;
using Dalrolin.Data;
using UnityEngine;


namespace Assets.Scripts.WorldData.Places {
    /// <summary>
    ///     Represents data relating to all the connections to a location from all its borders.
    /// </summary>
    public class BorderData {
        public readonly Location Location;
        public Vector2 Centre;
        public MinMax XMinMax, YMinMax;

        /// <summary>
        /// Stays null until RefreshBorderLocations runs. A direction with no neighbour is left out
        /// rather than mapped to null.
        /// </summary>
        public Dictionary<BoxSpatial.Directions, Location> BorderLocations { get; private set; }

        public HashSet<Location> RadiusLocations {
            get {
                // Rebuilt from the whole town map on every read, keeping locations within 1.5
                // units of this one.
                return Location.Town.TownMap.AllLocations.Where(loc => loc.Spatial.DistanceTo(Location.Spatial) <= 1.5f).ToHashSet();
            }
        }

        public Dictionary<BoxSpatial.Directions, int> ZombiesAtBorders {
            get {
                // The parent must be a Sector; otherwise the as-cast yields null and the Zombies
                // access throws.
                Data.ZombieData zs = (Location.Hierarchy.Parent as Sector).Zombies;
                return BorderLocations.ToDictionary(x => x.Key, x => zs.GetWalkersHere(x.Value, false));
            }
        }

        /// <summary>
        /// Same as ZombiesAtBorders, but passes true to GetWalkersHere instead of false.
        /// </summary>
        public Dictionary<BoxSpatial.Directions, int> ZombiesAtBordersFiltered {
            get {
                Data.ZombieData zs = (Location.Hierarchy.Parent as Sector).Zombies;
                return BorderLocations.ToDictionary(x => x.Key, x => zs.GetWalkersHere(x.Value, true));
            }
        }

        public BorderData(Location location) {
            Location = location;
        }
        
	    public void SetBorderData() {
            HashSet<PlaceData> children = Location.Hierarchy.Children;
		    // With no children these sentinels survive, and Centre becomes NaN because positive
		    // and negative infinity sum to NaN.
		    float lowestX = float.PositiveInfinity, 
                highestX = float.NegativeInfinity, 
                lowestY = float.PositiveInfinity, 
                highestY = float.NegativeInfinity;

		    foreach (PlaceData c in children) 
		    {
			    lowestX = Math.Min(lowestX, c.Spatial.X1);
			    highestX = Math.Max(highestX, c.Spatial.X2);
			    lowestY = Math.Min(lowestY, c.Spatial.Y1);
			    highestY = Math.Max(highestY, c.Spatial.Y2);
		    }
		    float cX = (lowestX + highestX) / 2;
		    float cY = (lowestY + highestY) / 2;

		    Centre = new Vector2(cX, cY);
            XMinMax = new MinMax(lowestX, highestX);
            YMinMax = new MinMax(lowestY, highestY);

            // Runs last so the direction map is refreshed together with the new bounds.
            RefreshBorderLocations();
	    }

        public Location GetBorderLocation(BoxSpatial.Directions border) {
            PlaceData loc = null;

            // Picks the first connection lying wholly past the given edge, e.g. NORTH matches a
            // connection whose Y1 is at or above this location's Y2. When several qualify,
            // enumeration order decides. Any direction outside these four leaves loc null.
            switch (border) {
                case BoxSpatial.Directions.NORTH:
                    loc = Location.Hierarchy.Connections.FirstOrDefault(c => c.Spatial.Y1 >= Location.Spatial.Y2);
                    break;
                case BoxSpatial.Directions.SOUTH:
                    loc = Location.Hierarchy.Connections.FirstOrDefault(c => c.Spatial.Y2 <= Location.Spatial.Y1);
                    break;
                case BoxSpatial.Directions.EAST:
                    loc = Location.Hierarchy.Connections.FirstOrDefault(c => c.Spatial.X1 >= Location.Spatial.X2);
                    break;
                case BoxSpatial.Directions.WEST:
                    loc = Location.Hierarchy.Connections.FirstOrDefault(c => c.Spatial.X2 <= Location.Spatial.X1);
                    break;
            }

            // A connection that is not a Location also comes back as null.
            return loc as Location;
        }

		public void RefreshBorderLocations() {
			// Enumerates every Directions value, so adding a direction to the enum adds a lookup
			// here too.
			BorderLocations = ((BoxSpatial.Directions[]) Enum.GetValues(typeof(BoxSpatial.Directions)))
				.Select(border => new {border, borderLoc = GetBorderLocation(border)})
				.Where(a => a.borderLoc != null)
				.Select(a => new {border = a.border, borderLoc = a.borderLoc})
				.ToDictionary(x => x.border, x => x.borderLoc);
		}

	    public override string ToString() {
	        return "BORDER DATA: centre - " + Centre + " x - " + XMinMax + " y - " + YMinMax;
	    }
    }
}
