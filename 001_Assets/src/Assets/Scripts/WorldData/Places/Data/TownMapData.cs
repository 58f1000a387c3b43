/*
 * Holds a town sector's map: filtered views of its child locations, a coordinate grid of them,
 * route finding between them and a per-phase update of what the player knows. The route methods
 * build an A* pathfinder lazily and differ only in the obstruction set they pass. Each maps the
 * returned points back through Lookup, so InitialiseLookup must have run first. The constructor
 * subscribes AdjustKnowledge to the PREPARE_ORDER phase, and Dispose deregisters this object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.WorldData.Broadcast;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Phases;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Assets.Scripts.WorldData.Timelogs;
using Dalrolin.Core;
using Dalrolin.Pathfinding;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Places.Data
{
    public class TownMapData : IWorldListener
    {
        public RoadData Roads { get; private set; }

        /// <summary>
        /// Indexed by each location's X and Y; cells with no location stay null.
        /// </summary>
        public Location[,] Lookup;
        public readonly Sector Town;
        public Point TownCentre { get; set; }
        public string TownName { get; private set; }

        /// <summary>
        /// This set and those derived from it walk every child again on each access, so read them
        /// once outside loops.
        /// </summary>
        public HashSet<Location> AllLocations { get { return Town.Hierarchy.Children.Cast<Location>().ToHashSet(); } }
        public HashSet<Location> Buildings { get { return AllLocations.Where(c => c.Category == Location.Categories.BUILDING && c.Accessibility == Location.Accessibilities.ACCESSIBLE).ToHashSet(); } }
        public HashSet<Location> AllBuildings { get { return AllLocations.Where(c => c.Category == Location.Categories.BUILDING).ToHashSet(); } }
        public HashSet<Location> Fields { get { return AllLocations.Where(c => c.Category == Location.Categories.FIELD).ToHashSet(); } }
        public HashSet<Location> RoadLocations { get { return AllLocations.Where(c => c.Category == Location.Categories.ROAD).ToHashSet(); } }
        public HashSet<Location> FieldsAndRoads { get { return RoadLocations.Concat(Fields).ToHashSet(); } }
        public HashSet<Location> SafeHouses
        {
            get
            {
                // A safe house must be an accessible, breached building with some knowledge above
                // zero and no sleepers counted there.
                return Buildings.Where(loc => 
                    loc.Knowledge.CalculateKnowledge() > 0 && 
                    Town.Zombies.GetSleepers(loc) <= 0 && 
                    loc.Accessibility == Location.Accessibilities.ACCESSIBLE &&
                    loc.VisitState == Location.VisitStates.BREACHED).ToHashSet();
            }
        }

        public PowerGrid PowerGrid { get; private set; }
        public MapNoteData MapNotes { get; private set; }

        public int MapWidth { get { return (int)Town.Spatial.Width; } }
        public int MapLength { get { return (int)Town.Spatial.Length; } }
        public long Seed { get; set; }

        /// <summary>
        /// Left null until the first route request builds it through InitialisePathfinder.
        /// </summary>
        private AStar _pathfinder;

        public TownMapData(Sector town)
        {
            Town = town;
            Roads = new RoadData(town);
            PowerGrid = new PowerGrid(town);
            MapNotes = new MapNoteData(town);
            // AdjustKnowledge fires only for phases flagged PREPARE_ORDER.
            Singleton<DataManager>.Instance.PhaseManager.Listeners.Subscribe(this, AdjustKnowledge, x => x.Flag == Phase.Phases.PREPARE_ORDER);
        }

        /// <summary>
        /// Without refresh, an existing grid is kept. Pass true after locations change to rebuild
        /// it.
        /// </summary>
        public void InitialiseLookup(bool refresh = false)
        {
            if (!refresh)
            {
                if (Lookup != null)
                {
                    return;
                }
            }

            // Sized one past the largest coordinate, so locations reaching X = 9 give a width of
            // 10. Max needs at least one child location.
            var maxX = (int)AllLocations.Max(l => l.Spatial.X + 1);
            var maxY = (int)AllLocations.Max(l => l.Spatial.Y + 1);

            Lookup = new Location[maxX, maxY];

            foreach (var l in AllLocations)
            {
                Lookup[(int)l.Spatial.X, (int)l.Spatial.Y] = l;
            }
        }

        public List<Location> GetRoute(Location origin, Location destination)
        {
            if (_pathfinder == null)
            {
                InitialisePathfinder();
            }

            var o = new Point(origin.Spatial.X, origin.Spatial.Y);
            var d = new Point(destination.Spatial.X, destination.Spatial.Y);

            // Accessible buildings block the route, except the origin and destination cells
            // removed below, so a path can start in or end at a building.
            var obstructions = Buildings.Select(b => new Point(b.Spatial.X, b.Spatial.Y)).ToHashSet();
            obstructions.Remove(o);
            obstructions.Remove(d);
            var solutionPoints = _pathfinder.CreatePath(o, d, false, obstructions);
            return solutionPoints.Select(p => Lookup[p.X, p.Y]).ToList();
        }

        public List<Location> GetAnyRoute(Location origin, Location destination)
        {
            if (_pathfinder == null)
            {
                InitialisePathfinder();
            }

            var o = new Point(origin.Spatial.X, origin.Spatial.Y);
            var d = new Point(destination.Spatial.X, destination.Spatial.Y);

            // No obstruction set is passed, unlike the other route methods.
            var solutionPoints = _pathfinder.CreatePath(o, d);
            return solutionPoints.Select(p => Lookup[p.X, p.Y]).ToList();
        }

        public List<Location> GetPowerRoute(Location origin, Location destination)
        {
            if (_pathfinder == null)
            {
                InitialisePathfinder();
            }

            var o = new Point(origin.Spatial.X, origin.Spatial.Y);
            var d = new Point(destination.Spatial.X, destination.Spatial.Y);

            // Every location that is off the grid or broken blocks the route. Unlike GetRoute,
            // origin and destination are not removed from the set.
            var obstructions = new HashSet<Point>();
            foreach (var z in AllLocations)
            {
                if (!z.Power.IsOnGrid || z.Power.IsBroken)
                {
                    obstructions.Add(new Point(z.Spatial.X, z.Spatial.Y));
                }
            }

            var solutionPoints = _pathfinder.CreatePath(o, d, false, obstructions);
            return solutionPoints.Select(p => Lookup[p.X, p.Y]).ToList();
        }

        public List<Location> GetRoadRoute(Location origin, Location destination)
        {
            if (_pathfinder == null)
            {
                InitialisePathfinder();
            }

            var o = new Point(origin.Spatial.X, origin.Spatial.Y);
            var d = new Point(destination.Spatial.X, destination.Spatial.Y);

            // Accessible buildings and fields both block here; the two end cells are freed below,
            // as in GetRoute.
            var obstructions = Buildings.Select(b => new Point(b.Spatial.X, b.Spatial.Y)).ToHashSet();

            foreach (var f in Fields.Select(b => new Point(b.Spatial.X, b.Spatial.Y)).ToHashSet())
            {
                obstructions.Add(f);
            }

            obstructions.Remove(o);
            obstructions.Remove(d);
            var solutionPoints = _pathfinder.CreatePath(o, d, false, obstructions);
            return solutionPoints.Select(p => Lookup[p.X, p.Y]).ToList();
        }

        private void InitialisePathfinder()
        {
            // Sized from the sector's width and length. Every cell is set true, so the grid is
            // uniform and only the obstruction sets passed per call set the route kinds apart.
            var matrix = new bool[(int)Town.Spatial.Width, (int)Town.Spatial.Length];
            var widthUpper = matrix.GetUpperBound(0);
            var lengthUpper = matrix.GetUpperBound(1);

            for (var x = 0; x <= widthUpper; x++)
            {
                for (var y = 0; y <= lengthUpper; y++)
                {
                    matrix[x, y] = true;
                }
            }

            _pathfinder = new AStar() {CollisionGrid = matrix};
        }

        public void Dispose()
        {
            BroadcastRegister.DeregisterListener(this);
        }

        public void AdjustKnowledge(Phase phase)
        {
            // Worse weather degrades knowledge faster: clear gives 0.05, rain 0.125 and storm 0.2,
            // and the value is passed negated to Degrade. Any other weather value throws.
            float weatherAdjustment;
            switch (Town.Weather.Currentweather)
            {
                case WeatherData.Categories.CLEAR:
                    weatherAdjustment = 0.05f;
                    break;
                case WeatherData.Categories.RAIN:
                    weatherAdjustment = 0.125f;
                    break;
                case WeatherData.Categories.STORM:
                    weatherAdjustment = 0.2f;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            Town.Knowledge.Degrade(TimeManager.GameWorldTime, -weatherAdjustment);

            // A survivor standing in a room sets that location's knowledge to 1, unless a mission
            // is present there.
            foreach (var a in Town.Players.ActivePlayer.Survivors)
            {
                if (a.Place.CurrentPartition.IsRoom)
                {
                    if (!a.Place.CurrentLocation.MissionController.MissionsHere.Any())
                    {
                        a.Place.CurrentLocation.Knowledge.SetKnowledge(1, TimeManager.GameWorldTime);
                    }
                }
            }

            //motion sensor infleunce here
            foreach (var a in Town.Artifacts.ArtifactsHere.Where(a => a.HasProperty(ComponentTemplate.Flags.MOTION_SENSOR) && a.Concealment.Flag == ConcealmentState.Flags.VISIBLE).ToList())
            {
                // Each visible motion-sensor artifact sets knowledge to 1 on every field within
                // radius 5 of the location that owns its partition.
                var fieldsHere = Spot.GetFieldsInRadius(a.CurrentPartition.Hierarchy.Parent as Location, 5f);

                foreach (var f in fieldsHere)
                {
                    f.Key.Knowledge.SetKnowledge(1, TimeManager.GameWorldTime);
                }
            }
        }

        /// <summary>
        /// TownName has a private setter, so this method is the only outside way to change it.
        /// </summary>
        public void SetTownName(string name)
        {
            TownName = name;
        }
    }
}
