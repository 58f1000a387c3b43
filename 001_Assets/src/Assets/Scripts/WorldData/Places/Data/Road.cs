/*
 * Named road made of location tiles sorted by centre x then y. The type gives the name's suffix,
 * Prefix holds the chosen word, and orientation is read from the first two tiles.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.WorldData.Templates.Places;
using Assets.Scripts.Utilities;
using Dalrolin.Data;
using UnityEngine;

namespace Assets.Scripts.WorldData.Places.Data
{
    public class Road
    {
        public RoadData.RoadTypes RoadType { get; set; }

        /// <summary>
        /// MAIN and STREET share the suffix Street.
        /// </summary>
        private static readonly Dictionary<RoadData.RoadTypes, string> Suffixes =
            new Dictionary<RoadData.RoadTypes, string>
            {
                { RoadData.RoadTypes.MAIN, "Street" },
                { RoadData.RoadTypes.STREET, "Street" },
                { RoadData.RoadTypes.ROAD, "Road" },
                { RoadData.RoadTypes.AVENUE, "Avenue" },
                { RoadData.RoadTypes.DRIVE, "Drive" },
                { RoadData.RoadTypes.LANE, "Lane" },
                { RoadData.RoadTypes.COURT, "Court" }
            };

        private LayoutGenerator.Orientations? _orientation;
        public LayoutGenerator.Orientations Orientation
        {
            get
            {
                // Computed once, from Locations as they stand at the first read, and reused after
                // that.
                if (!_orientation.HasValue) _orientation = GetOrientiation(Locations);
                return _orientation.Value;
            }
        }
        public List<Location> Locations { get; private set; }

        public string Prefix { get; private set; }
        /// <summary>
        /// The setter stores only the prefix, so setting Name to Elm on a ROAD reads back as Elm
        /// Road.
        /// </summary>
        public string Name { get { return Prefix + " " + Suffixes[RoadType]; } set { Prefix = value; } }

        public Road(RoadData.RoadTypes roadType, List<Location> roadLocs)
        {
            RoadType = roadType;
            // Sorting by x then y places the tiles of a straight north–south run next to each
            // other, which GetOrientiation relies on.
            Locations = roadLocs.OrderBy(x => x.Spatial.GetCentre().x).ThenBy(x => x.Spatial.GetCentre().y).ToList();
        }

        public override string ToString()
        {
            var final = new StringBuilder();
            final.AppendLine("ROAD: " + RoadType + "; PREFIX: " + Prefix + "; SUFFIX: " + Suffixes[RoadType]);
            final.AppendLine("ORIENTATION: " + Orientation);
            final.AppendLine("ROAD TILES: " + Locations.Select(x => x.NameAndCoord).JoinAsString(" ->", true));
            return final.ToString();
        }

        public static LayoutGenerator.Orientations GetOrientiation(List<Location> route)
        {
            var start = route.First();
            // A single tile counts as horizontal; an empty route throws at First.
            if (route.Count == 1) return LayoutGenerator.Orientations.HORIZONTAL;
            var next = route.ElementAt(1);
            // Vertical only when the second tile is the first tile's north or south neighbour;
            // every other case is horizontal.
            if (start.Borders.GetBorderLocation(BoxSpatial.Directions.NORTH) == next ||
                start.Borders.GetBorderLocation(BoxSpatial.Directions.SOUTH) == next)
                return LayoutGenerator.Orientations.VERTICAL;
            else return LayoutGenerator.Orientations.HORIZONTAL;
        }

        public void RefreshRoadOrder()
        {
            Locations = Locations.OrderBy(x => x.Spatial.GetCentre().x).ThenBy(x => x.Spatial.GetCentre().y).ToList();
        }
    }
}
