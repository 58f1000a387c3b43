using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.WorldData.Orders.Missions;
using Assets.Scripts.WorldData.Places.Data;
using Assets.Scripts.WorldData.Places.Data.Noise;
using Assets.Scripts.WorldData.Templates.Places;
using Dalrolin.Core;
using UnityEngine;

namespace Assets.Scripts.WorldData.Places
{
    /// <summary>
    /// One cell of the town map: a building or a field (a field holding a road partition is a
    /// road). It holds the partitions of its layout, and the state of the place: entrances,
    /// borders, power, noise, waste, traps, missions and orders.
    /// </summary>
    public class Location : PlaceData, IHashable
    {
        public enum Categories
        {
            BUILDING,
            FIELD,
            ROAD
        }

        public enum Accessibilities
        {
            ACCESSIBLE,
            DESTROYED
        }

        public enum VisitStates
        {
            UNVISITED,
            INVESTIGATED,
            BREACHED
        }

        /// <summary>
        /// Which set of photos a location's portrait is taken from; the lowercase names match the
        /// segments of the portrait asset names.
        /// </summary>
        public enum PhotoFlags
        {
            NONE,
            HOUSE,
            CHURCH
        }

        /// <summary>
        /// How many walkers crowd the borders of a location.
        /// </summary>
        public enum ZombieGatherLevels
        {
            NONE,
            FEW,
            CROWD,
            HORDE
        }

        public readonly BorderData Borders;
        public readonly EntranceData EntranceInfo;
        public readonly PowerData Power;
        public readonly SpotlightController Spotlight;
        public readonly NoiseData Noise;
        public readonly WasteData Waste;
        public readonly TrapData Traps;
        public readonly MissionData MissionController;
        public readonly LocationSummary Summary;
        public readonly LocationOrders Orders;
        public readonly LocationCombat Combat;
        public readonly ResGeneratorData Generators;
        public readonly AnxietyData Anxiety;

        public Accessibilities Accessibility { get; set; }
        public VisitStates VisitState { get; set; }

        /// <summary>
        /// The encoded portrait chosen for this location, kept so the photo stays the same across
        /// saves.
        /// </summary>
        public string PortraitFileName { get; set; }

        public new LocationTemplate Template { get { return (LocationTemplate)base.Template; } }

        public Sector Town { get { return Hierarchy.Parent as Sector; } }

        public string Name { get { return Template.Name; } }
        public string NameAndCoord { get { return $"{Name} ({Spatial.X},{Spatial.Y})"; } }
        public string NameLowerAndAddress { get { return $"{Name.ToLower()} at {Address}"; } }

        public LocationTemplate.Flags Flag { get { return Template.Flag; } }
        public PhotoFlags PhotoFlag { get { return Template.PhotoFlag; } }
        public int TownMapImportance { get { return Template.TownMapImportance; } }

        /// <summary>
        /// A field becomes a road once a road partition is laid in it.
        /// </summary>
        public Categories Category
        {
            get
            {
                if (Template.Category == Categories.FIELD && Hierarchy.Children.Any(c => c.Template.Name == "Road"))
                {
                    return Categories.ROAD;
                }
                return Template.Category;
            }
        }

        /// <summary>
        /// The first bordering road, or null for a building that doesn't touch one.
        /// </summary>
        public Location RoadConnection
        {
            get { return Borders.BorderLocations.Values.FirstOrDefault(b => b.Category == Categories.ROAD); }
        }

        /// <summary>
        /// A building is numbered along the road it faces: the number grows along the road, even on
        /// the north or east side and odd on the other. A road gives its name; anything else its
        /// name and cell.
        /// </summary>
        public string Address
        {
            get
            {
                Road road;
                var roads = Town.TownMap.Roads;
                if (roads.RoadLookup.TryGetValue(this, out road))
                {
                    return road.Name;
                }
                if (!roads.BuildingToRoad.TryGetValue(this, out road))
                {
                    return NameAndCoord;
                }

                var connection = RoadConnection ?? road.Locations.First();
                var horizontal = road.Orientation == LayoutGenerator.Orientations.HORIZONTAL;
                var along = (int)(horizontal ? Spatial.X : Spatial.Y);
                var farSide = horizontal ? Spatial.Y > connection.Spatial.Y : Spatial.X > connection.Spatial.X;
                var number = roads.AddressStartNumbers[road.Orientation] + along * 2;
                if (number % 2 == 0 != farSide)
                {
                    number++;
                }
                return $"{number} {road.Name}";
            }
        }

        /// <summary>
        /// None without walkers at the borders; a few up to 5, a crowd up to 15, a horde beyond.
        /// </summary>
        public ZombieGatherLevels ZombieLevel
        {
            get
            {
                var walkers = Borders.ZombiesAtBorders.Values.Sum();
                if (walkers <= 0) return ZombieGatherLevels.NONE;
                if (walkers <= 5) return ZombieGatherLevels.FEW;
                if (walkers <= 15) return ZombieGatherLevels.CROWD;
                return ZombieGatherLevels.HORDE;
            }
        }

        /// <summary>
        /// Stable across saves: a location is known by its cell.
        /// </summary>
        public ulong Hash
        {
            get { return Hash64.Start().Hash("Location").Hash((int)Spatial.X).Hash((int)Spatial.Y).Value; }
        }

        public Location(LocationTemplate template, Sector town, Vector3 position, Vector3 dimensions) : base(template, town)
        {
            Spatial.Set(position, dimensions);
            Accessibility = Accessibilities.ACCESSIBLE;
            VisitState = VisitStates.UNVISITED;

            Borders = new BorderData(this);
            EntranceInfo = new EntranceData(this);
            Power = new PowerData(this);
            Spotlight = new SpotlightController(this);
            Noise = new NoiseData(this);
            Waste = new WasteData(this);
            Traps = new TrapData(this);
            MissionController = new MissionData(this);
            Summary = new LocationSummary(this);
            Orders = new LocationOrders(this);
            Combat = new LocationCombat(this);
            Generators = new ResGeneratorData(this);
            Anxiety = new AnxietyData(this);
        }

        /// <summary>
        /// A random room of the layout; a corridor only when the location has no room, and null
        /// when it has no indoor partition at all.
        /// </summary>
        public Partition GetRandomIndoorRoom()
        {
            var partitions = Hierarchy.Children.Cast<Partition>().ToList();
            return partitions.Where(p => p.IsRoom).Random() ?? partitions.Where(p => p.IsIndoor).Random();
        }

        /// <summary>
        /// The power circuit next to this building that survivors can work on: the bordering
        /// field or road on the grid, a powered one first. Empty when none borders it.
        /// </summary>
        public IEnumerable<Location> NearbyActionablePowerCircuits()
        {
            return Borders.BorderLocations.Values
                .Where(b => b.Category != Categories.BUILDING && b.Power.IsOnGrid)
                .OrderByDescending(b => b.Power.IsPowered)
                .Take(1);
        }

        /// <summary>
        /// Lays the partitions of the building out into rooms along corridors, with their doors and
        /// windows.
        /// </summary>
        public void GenerateComplexLayout()
        {
            LayoutGenerator.ComplexGenerate(this, Town.Scenario.Data);
        }

        public override string ToString()
        {
            return NameAndCoord;
        }
    }
}
