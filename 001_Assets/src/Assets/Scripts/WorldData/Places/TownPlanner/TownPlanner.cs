/*
 * Lays out a town sector on a grid. Buildings are picked from location templates and placed on
 * odd-coordinate plots, every empty cell becomes a field, neighbouring cells are linked, and roads
 * are then painted onto fields as Road partitions. Generate is the only public entry and runs
 * these steps in a fixed order, because later steps read what earlier ones created through the
 * town's hierarchy and TownMap. ChoosePlot and GetCentrepoint handle placement bias. LayRoads lays
 * one main road along an even row or column, then routes each unconnected building to a road along
 * a building-free lane, merging or registering each new stretch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Places.Data;
using Assets.Scripts.WorldData.Templates;
using Assets.Scripts.WorldData.Templates.Places;
using Dalrolin.Core;
using UnityEngine;

namespace Assets.Scripts.WorldData.Places.TownPlanner
{
    /// <summary>
    /// Works on the given town in place: Generate writes locations, partitions, connections and
    /// roads into it rather than returning a result.
    /// </summary>
    public class TownPlanner
    {
        /// <summary>
        /// Every location template in the scenario; Generate keeps only those that have a parent
        /// rule for this town's template.
        /// </summary>
        private readonly HashSet<LocationTemplate> _locationTemplates;
        private readonly Sector _town;

        public TownPlanner(Sector town, ModuleTemplates scenario)
        {
            _town = town;
            _locationTemplates = scenario.PlaceTemplates.GetLocationTemplates();
        }

        public void Generate()
        {
            // Maps each template that may sit in this town to its rule (Min, Max, Weight) for this
            // town's template; templates with no rule for it are left out.
            var locationTemplatesWithRules = _locationTemplates
                .Where(locTemplate => locTemplate.ParentRules.ContainsKey(_town.Template))
                .Select(locTemplate => new {locTemplate, rules = locTemplate.ParentRules[_town.Template]})
                .Select(x => new {x.locTemplate, x.rules})
                .ToDictionary(x => x.locTemplate, x => x.rules);

            // Scenario overrides replace the rule wholesale for any template already in the map;
            // an override for a template with no parent rule is ignored, since only existing keys
            // are visited.
            var locationOverrides = _town.Scenario.GetTemplate().LocationOverrides;
            foreach (var locTemplate in locationTemplatesWithRules.Keys.ToList())
            {
                if (locationOverrides.ContainsKey(locTemplate))
                {
                    locationTemplatesWithRules[locTemplate] = locationOverrides[locTemplate];
                }
            }

            // Removal runs after overriding, so an override with Weight 0 or less can switch a
            // template off. Keys are copied with ToList so the dictionary can be changed inside
            // the loop.
            foreach (var locTemplate in locationTemplatesWithRules.Keys.ToList())
            {
                if (locationTemplatesWithRules[locTemplate].Weight <= 0)
                {
                    locationTemplatesWithRules.Remove(locTemplate);
                }
            }

            // Plots sit on odd X and odd Y only, which leaves every even row and column to fields
            // and roads. For a 7 by 5 town this gives X in 1, 3, 5 and Y in 1, 3, so six plots.
            var availablePlots = new List<Point>();
            for (var x = 1; x < _town.Template.SpatialRules.Width; x += 2)
            {
                for (var y = 1; y < _town.Template.SpatialRules.Length; y += 2)
                {
                    availablePlots.Add(new Point(x, y));
                }
            }

            // Set before placement because ChoosePlot measures CENTRAL and AWAY_FROM_CENTRE bias
            // against it.
            _town.TownMap.TownCentre = GetCentrepoint(_town.Template.SpatialRules.Width, _town.Template.SpatialRules.Length);
            Dalrolin.Unity.Debugging.Log($"CENTREPOINT: {_town.TownMap.TownCentre} FROM {_town.Template.SpatialRules.Width}x{_town.Template.SpatialRules.Length}");

            var areaModifier = Rng.Range(0.675f, 0.725f);
            var availablePlotsCopy = availablePlots.Shuffle().ToHashSet();
            Dalrolin.Unity.Debugging.Log($"{availablePlotsCopy.Count} available plots");

            // Per-template count of placed buildings, starting at zero, so Min and Max can be
            // checked each round.
            var placedBuildings = locationTemplatesWithRules
                .ToDictionary(x => (PlaceTemplate) x.Key, x => 0);

            // Fills roughly 67.5 to 72.5 percent of the plots. With six plots and a modifier of
            // 0.7, Math.Ceiling(4.2) allows five buildings.
            var maxBuildingsToPlace = (int) Math.Ceiling(availablePlots.Count * areaModifier);
            // Stops when plots or the quota run out. Each round a template stays eligible while
            // under its Min, while under its Max, or when Min and Max are both zero, meaning no
            // cap. A template with Min 2 and Max 0 is therefore capped at two.
            while (availablePlotsCopy.Any() && maxBuildingsToPlace-- > 0)
            {
                //Choose a random location we can build
                var locationOptions = (from lT in locationTemplatesWithRules.Shuffle()
                        let min = lT.Value.Min
                        let max = lT.Value.Max
                        where min > 0 && placedBuildings[lT.Key] < min
                              || max > 0 && placedBuildings[lT.Key] < max
                              || min + max == 0
                        select lT)
                    .ToList();
                
                // Reached when every template has hit its cap while plots and quota remain.
                if (!locationOptions.Any())
                    throw new Exception("No buildings found for town - custom town sizes NYI!");
                
                // Templates still below Min take priority, and because the options were shuffled,
                // the first such template is a random one. FirstOrDefault on a KeyValuePair gives
                // a null Key when nothing matches, which lets ?? fall through to a pick weighted
                // by Weight.
                var chosenLocationTemplate =
                    locationOptions.FirstOrDefault(t => t.Value.Min > 0 && placedBuildings[t.Key] < t.Value.Min).Key ??
                    locationOptions.RandomElementByWeight(x => x.Value.Weight).Key;

                // Removing the plot stops it being chosen twice. The loop condition ensures the
                // set is non-empty whenever ChoosePlot runs.
                var chosenPlot = ChoosePlot(chosenLocationTemplate, availablePlotsCopy, _town.TownMap.TownCentre);
                availablePlotsCopy.Remove(chosenPlot);

                // The new location is not kept here; the gap-fill step below finds occupied cells
                // by searching _town.Hierarchy.Children.
                var newLocation = new Location(chosenLocationTemplate, _town,
                        new Vector3(chosenPlot.X, chosenPlot.Y, 0), new Vector3(1, 1, 1));
                placedBuildings[newLocation.Template] += 1;
            }

            //Placed all our buildings, now fill any gaps with fields.
            var outdoorParentTemplate = _town.Template.ChildRules
                .First(t => t.Key.Name == "Field")
                .Key as LocationTemplate;
            
            // Both lookups use First, so a town template without a "Field" child rule, or a field
            // without an "Outdoor space" child, throws InvalidOperationException.
            var outdoorPartitionTemplate = outdoorParentTemplate.ChildRules
                .First(t => t.Key.Name == "Outdoor space")
                .Key as PartitionTemplate;
            
            // Every cell of the full grid, even or odd, with no child at its exact X and Y becomes
            // a field holding one 20 by 20 Outdoor space partition at its origin. Plots left
            // unused on odd coordinates therefore turn into fields too.
            for (var x = 0; x < _town.Template.SpatialRules.Width; x++)
            {
                for (var y = 0; y < _town.Template.SpatialRules.Length; y++)
                {
                    if (!_town.Hierarchy.Children.Any(c => c.Spatial.X == x && c.Spatial.Y == y))
                    {
                        var newLocation = new Location(outdoorParentTemplate, _town,
                            new Vector3(x, y, 0), new Vector3(1, 1, 1));
                        var partition = new Partition(outdoorPartitionTemplate, newLocation, new Vector3(0, 0, 0));
                        partition.Spatial.Width = 20;
                        partition.Spatial.Length = 20;
                    }
                }
            }
            
            // Every map location indexed by integer X and Y, used to find each location's four
            // neighbours. A later location at the same cell overwrites an earlier one.
            var buildingAndRoads = new Location[(int) _town.Template.SpatialRules.Width, (int) _town.Template.SpatialRules.Length];
            foreach (var loc in _town.TownMap.AllLocations)
            {
                buildingAndRoads[(int) loc.Spatial.X, (int) loc.Spatial.Y] = loc;
            }
            
            _town.TownMap.InitialiseLookup(false);
            foreach (var loc in _town.TownMap.AllLocations)
            {
                // Links each location to the cells above, below, right and left. At the grid edge
                // the index falls outside the array and the empty catch skips that side; it also
                // swallows any other exception from RegisterConnection.
                try { loc.Hierarchy.RegisterConnection(buildingAndRoads[(int) loc.Spatial.X, (int) loc.Spatial.Y + 1], true); } catch { }
                try { loc.Hierarchy.RegisterConnection(buildingAndRoads[(int) loc.Spatial.X, (int) loc.Spatial.Y - 1], true); } catch { }
                try { loc.Hierarchy.RegisterConnection(buildingAndRoads[(int) loc.Spatial.X + 1, (int) loc.Spatial.Y], true); } catch { }
                try { loc.Hierarchy.RegisterConnection(buildingAndRoads[(int) loc.Spatial.X - 1, (int) loc.Spatial.Y], true); } catch { }
            }

            LayRoads();

            // The power grid is built only when the scenario has a manual order flagged FIX_POWER.
            if (_town.Scenario.GetTemplate().ManualOrders.Any(o => o.Flag == OrderTemplate.Flags.FIX_POWER))
            {
                _town.TownMap.PowerGrid.BuildGrid();
            }

            // Runs last, after every field, building and road partition exists.
            foreach (var loc in _town.TownMap.AllLocations)
            {
                loc.Borders.RefreshBorderLocations();
            }

            Dalrolin.Unity.Debugging.Log($"Placed buildings: {placedBuildings.Values.Count} | {_town.TownMap.Buildings.Count}");
            Dalrolin.Unity.Debugging.Log($"On power grid: {_town.TownMap.Buildings.Count(loc => loc.Power.IsOnGrid)}");
        }

        /// <summary>
        /// Picks one PositionalBiasRules entry at random by its weight, then chooses a free plot to
        /// suit it. Throws when the template has no positional rules at all.
        /// </summary>
        private Point ChoosePlot(PlaceTemplate place, IEnumerable<Point> availablePlots, Point centre)
        {
            if (!place.PositionalBiasRules.Any())
            {
                throw new Exception($"Can't find a positional rule for {place.Name} id: {place.Id}");
            }

            var positionalWeightRule =
                place.PositionalBiasRules.RandomElementByWeight(x => x.Value).Key;

            #region Anywhere
            if (positionalWeightRule == PositionalBiases.ANYWHERE)
            {
                return availablePlots.Random();
            }
            #endregion

            // Shuffling makes ties random: OrderBy and OrderByDescending are stable, so among
            // plots at equal distance the first after the shuffle wins.
            var plots = availablePlots.Shuffle().ToList();

            #region Any edge
            // The edge is the bounding box of the plots still free, not of the town, so as outer
            // plots fill up the edge moves inward. With free plots only at X 3 and 5 and Y 1 and
            // 3, every one of them is on that box.
            if (positionalWeightRule == PositionalBiases.ANY_EDGE)
            {
                var minX = plots.Min(p => p.X);
                var minY = plots.Min(p => p.Y);
                var maxX = plots.Max(p => p.X);
                var maxY = plots.Max(p => p.Y);


                var edgeOnlyPlots = plots.Where(p => p.X == minX || p.X == maxX || p.Y == minY || p.Y == maxY);
                if (edgeOnlyPlots.Any())
                {
                    return edgeOnlyPlots.Random();
                }

                positionalWeightRule = PositionalBiases.AWAY_FROM_CENTRE;
            }
            #endregion
            #region Away from centre
            // Returns the free plot farthest from the town centre. With centre (5, 5), plot (1, 1)
            // is picked over (3, 5).
            if (positionalWeightRule == PositionalBiases.AWAY_FROM_CENTRE)
            {
                var mostAwayFromCentre = plots
                    .Select(p => new
                    {
                        p,
                        centreDist = Point.Distance(p, centre)
                    })
                    .OrderByDescending(a => a.centreDist)
                    .Select(a => a.p)
                    .First();

                return mostAwayFromCentre;
            }
            #endregion
            #region Central
            // Returns the free plot nearest the centre. With centre (5, 4), plot (5, 3) is picked
            // over (3, 3).
            if (positionalWeightRule == PositionalBiases.CENTRAL)
            {
                var mostCentral = plots
                    .Select(p => new
                    {
                        p,
                        centreDist = Point.Distance(p, centre)
                    })
                    .OrderBy(a => a.centreDist)
                    .Select(a => a.p)
                    .First();

                return mostCentral;
            }
            #endregion

            // Reached only for a bias value that none of the branches above handle.
            throw new Exception("Couldn't find a positional rule for " + place.Name);
        }

        /// <summary>
        /// Picks one of the Centrepoints at random and places it at a half or a quarter of the
        /// town's size. For a 10 by 8 town, UPPER gives (5, 2) and RIGHT gives (7.5, 4).
        /// </summary>
        private Point GetCentrepoint(float width, float length)
        {
            var chosenCentre = ((Centrepoints[]) Enum.GetValues(typeof(Centrepoints))).Random();

            switch (chosenCentre)
            {
                case Centrepoints.CENTRE:
                    return new Point(width / 2f, length / 2f);
                case Centrepoints.UPPER:
                    return new Point(width / 2f, length * 0.25f);
                case Centrepoints.LOWER:
                    return new Point(width / 2f, length * 0.75f);
                case Centrepoints.LEFT:
                    return new Point(width * 0.25f, length / 2f);
                case Centrepoints.RIGHT:
                    return new Point(width * 0.75f, length / 2f);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private enum Centrepoints
        {
            CENTRE,
            UPPER,
            LOWER,
            LEFT,
            RIGHT
        }

        /// <summary>
        /// Keys of a template's PositionalBiasRules; ChoosePlot has a branch for each value.
        /// </summary>
        public enum PositionalBiases
        {
            CENTRAL,
            ANY_EDGE,
            AWAY_FROM_CENTRE,
            ANYWHERE
        }

        /// <summary>
        /// Lays the main road, then connects each building with no road beside it by a straight run
        /// of fields ending at a road, merging each run into a matching road or registering it as a
        /// new one.
        /// </summary>
        private void LayRoads()
        {
            // A coin toss decides whether the main road follows a row (0) or a column (1).
            var routeOrientation = Coin.Toss() ? 0 : 1;

            var xMin = _town.TownMap.Fields.Min(x => x.Spatial.X);
            var yMin = _town.TownMap.Fields.Min(x => x.Spatial.Y);
            var centre = _town.TownMap.TownCentre.ToVector3();

            float startCentreX;
            float startCentreY;

            Location startField;
            List<Location> placedRoad;

            // The start is a field on the smallest-X border with even Y, nearest the centre. Since
            // buildings sit only on odd X and odd Y, that row holds no building. Every field
            // sharing its centre Y, sorted by X, becomes the main road. First throws if no field
            // qualifies.
            if (routeOrientation == 0)
            {
                 //Any field that lies on the left border
                 //And is an odd number down from the top
                startField = _town.TownMap.Fields
                    .Shuffle()
                    .ToList()
                    .Where(field => Math.Abs(field.Spatial.X - xMin) < 0.0000001f && (int) field.Spatial.Y % 2 == 0)
                    .OrderBy(field => Vector3.Distance(field.Spatial.GetCentre(), centre))
                    .First();

                startCentreY = startField.Spatial.GetCentre().y;

                placedRoad = _town.TownMap.Fields
                    .Select(f => new {f, x = f.Spatial.GetCentre().x})
                    .Select(a => new {a, y = a.f.Spatial.GetCentre().y})
                    .Where(a => Math.Abs(a.y - startCentreY) < 0.0000001f)
                    .OrderBy(a => a.a.x)
                    .Select(a => a.a.f)
                    .ToList();
            }
            else
            {
                // Same as the row case with axes swapped: a field on the smallest-Y border with
                // even X, and the road is every field sharing its centre X, sorted by Y.
                startField = _town.TownMap.Fields
                    .Shuffle()
                    .ToList()
                    .Where(field => Math.Abs(field.Spatial.Y - yMin) < 0.0000001f && (int) field.Spatial.X % 2 == 0)
                    .OrderBy(field => Vector3.Distance(field.Spatial.GetCentre(), centre))
                    .First();

                startCentreX = startField.Spatial.GetCentre().x;

                placedRoad = _town.TownMap.Fields
                    .Select(f => new {f, x = f.Spatial.GetCentre().x})
                    .Select(a => new {a, y = a.f.Spatial.GetCentre().y})
                    .Where(a => Math.Abs(a.a.x - startCentreX) < 0.0000001f)
                    .OrderBy(a => a.y)
                    .Select(a => a.a.f)
                    .ToList();
            }

            foreach (var f in placedRoad)
            {
                PlaceRoad(f);
            }

            // Only this first road is registered as MAIN; routes added below either extend an
            // existing road or are registered without a type.
            _town.TownMap.Roads.RegisterRoad(RoadData.RoadTypes.MAIN, placedRoad);

            // Deferred query. The ToList below fixes the set of unconnected buildings before
            // routing starts, so a building connected by an earlier route is caught by the
            // HasRoadConnection checks inside the loop, not by this filter.
            var tryRoutingLocations = _town.TownMap.Buildings
                .Where(b => !HasRoadConnection(b));

            // Fields and roads keyed by centre X, then centre Y, so a walk can step from cell to
            // cell by adding or subtracting one. If two locations share a centre, the later one
            // wins.
            var locationsByCoordinate = new Dictionary<float, Dictionary<float, Location>>();
            foreach (var location in _town.TownMap.FieldsAndRoads)
            {
                var c = location.Spatial.GetCentre();
                var x = c.x;
                var y = c.y;

                if (!locationsByCoordinate.ContainsKey(x))
                {
                    locationsByCoordinate.Add(x, new Dictionary<float, Location>());
                }

                if (!locationsByCoordinate[x].ContainsKey(y))
                {
                    locationsByCoordinate[x].Add(y, null);
                }

                locationsByCoordinate[x][y] = location;
            }


            foreach (var building in tryRoutingLocations.ToList())
            {
                var tempRoute = FindRouteToRoad(building, locationsByCoordinate);

                // An empty route is only an error when the building still has no road beside it. A
                // building already connected by an earlier route also yields an empty route and is
                // skipped.
                if (!tempRoute.Any() && !HasRoadConnection(building))
                {
                    throw new Exception("Couldn't find route to road from building " + building.NameAndCoord);
                }

                if (tempRoute.Any())
                {
                    foreach (var field in tempRoute)
                    {
                        PlaceRoad(field);
                    }

                    // The route is offered to every existing road with the same orientation that
                    // it lines up with and touches, and each such road is extended with it. Only
                    // when none matches is it registered as a road of its own.
                    var newRouteOrientation = Road.GetOrientiation(tempRoute);

                    var setAsNewRoad = true;
                    foreach (var existingRoad in _town.TownMap.Roads.Roads.SelectMany(x => x.Value))
                    {
                        if (existingRoad.Orientation == newRouteOrientation
                            && IsTempRouteAdjacentToRoad(tempRoute, existingRoad, newRouteOrientation))
                        {
                            _town.TownMap.Roads.ExtendRoad(existingRoad, tempRoute);
                            setAsNewRoad = false;
                        }
                    }

                    if (setAsNewRoad)
                    {
                        _town.TownMap.Roads.RegisterRoad(tempRoute);
                    }
                }
            }
        }

        /// <summary>
        /// The route must share the road's centre X when vertical, or centre Y when horizontal,
        /// compared with the road's first location. Its last field must then have the road directly
        /// north or south, or east or west. The last field is checked because
        /// TryFindRouteInDirection stops just before the road it reaches.
        /// </summary>
        private static bool IsTempRouteAdjacentToRoad(List<Location> tempRoute, Road existingRoad,
            LayoutGenerator.Orientations orientation)
        {
            Location borderField;

            if (orientation == LayoutGenerator.Orientations.VERTICAL)
            {
                if (Math.Abs(tempRoute.First().Spatial.GetCentre().x - existingRoad.Locations.First().Spatial.GetCentre().x) > 0.00001f)
                {
                    return false;
                }

                borderField = tempRoute.Last().Borders.GetBorderLocation(Dalrolin.Data.BoxSpatial.Directions.NORTH);
                if (borderField != null && existingRoad.Locations.Contains(borderField))
                {
                    return true;
                }

                borderField = tempRoute.Last().Borders.GetBorderLocation(Dalrolin.Data.BoxSpatial.Directions.SOUTH);
                if (borderField != null && existingRoad.Locations.Contains(borderField))
                {
                    return true;
                }

                return false;
            }

            if (Math.Abs(tempRoute.First().Spatial.GetCentre().y - existingRoad.Locations.First().Spatial.GetCentre().y) > 0.00001f)
            {
                return false;
            }

            borderField = tempRoute.Last().Borders.GetBorderLocation(Dalrolin.Data.BoxSpatial.Directions.EAST);
            if (borderField != null && existingRoad.Locations.Contains(borderField))
            {
                return true;
            }

            borderField = tempRoute.Last().Borders.GetBorderLocation(Dalrolin.Data.BoxSpatial.Directions.WEST);
            if (borderField != null && existingRoad.Locations.Contains(borderField))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tries the building's sides in random order. From a north or south neighbour it walks
        /// east or west, and from an east or west neighbour it walks north or south, each in random
        /// order. The first walk that reaches a road is returned. With buildings on odd cells, the
        /// neighbour lies in an even row or column, so the walk stays in a lane of fields. Returns
        /// an empty list if the building is already connected or no walk succeeds.
        /// </summary>
        private List<Location> FindRouteToRoad(Location building,
            Dictionary<float, Dictionary<float, Location>> fieldLookup)
        {
            if (HasRoadConnection(building))
            {
                return new List<Location>();
            }

            foreach (var buildingBorderLocation in ((Dalrolin.Data.BoxSpatial.Directions[]) Enum.GetValues(typeof(Dalrolin.Data.BoxSpatial.Directions))).Shuffle().ToList())
            {
                var startField = building.Borders.GetBorderLocation(buildingBorderLocation);
                if (buildingBorderLocation == Dalrolin.Data.BoxSpatial.Directions.NORTH ||
                    buildingBorderLocation == Dalrolin.Data.BoxSpatial.Directions.SOUTH)
                {
                    var routeOrientations = new List<Dalrolin.Data.BoxSpatial.Directions>();
                    routeOrientations.Add(Dalrolin.Data.BoxSpatial.Directions.EAST);
                    routeOrientations.Add(Dalrolin.Data.BoxSpatial.Directions.WEST);

                    foreach (var routeOrientation in routeOrientations.Shuffle().ToList())
                    {
                        var temp = TryFindRouteInDirection(startField, routeOrientation, fieldLookup);
                        if (temp.Any())
                        {
                            return temp;
                        }
                    }
                }
                else
                {
                    var routeOrientations = new List<Dalrolin.Data.BoxSpatial.Directions>();
                    routeOrientations.Add(Dalrolin.Data.BoxSpatial.Directions.NORTH);
                    routeOrientations.Add(Dalrolin.Data.BoxSpatial.Directions.SOUTH);

                    foreach (var routeOrientation in routeOrientations.Shuffle().ToList())
                    {
                        var temp = TryFindRouteInDirection(startField, routeOrientation, fieldLookup);
                        if (temp.Any())
                        {
                            return temp;
                        }
                    }
                }
            }

            return new List<Location>();
        }

        /// <summary>
        /// Collects fields outward from startField, including it, until it meets a road, and
        /// returns them without the road. If the walk passes the town's bounds first, the list is
        /// cleared so the caller sees no route. Each step must find its centre in fieldLookup,
        /// otherwise KeyNotFoundException is thrown. NORTH counts Y upward and SOUTH downward.
        /// Starting at centre X 2 heading east with a road at X 5 returns the fields at X 2, 3 and
        /// 4.
        /// </summary>
        private List<Location> TryFindRouteInDirection(Location startField,
            Dalrolin.Data.BoxSpatial.Directions direction,
            Dictionary<float, Dictionary<float, Location>> fieldLookup)
        {
            var temp = new List<Location>();
            var startCentreX = startField.Spatial.GetCentre().x;
            var startCentreY = startField.Spatial.GetCentre().y;

            switch (direction)
            {
                case Dalrolin.Data.BoxSpatial.Directions.EAST:
                    for (var x = startCentreX; x < _town.Spatial.Width; x++)
                    {
                        var currentField = fieldLookup[x][startCentreY];

                        if (IsRoad(currentField))
                            return temp;

                        temp.Add(currentField);
                    }

                    break;

                case Dalrolin.Data.BoxSpatial.Directions.WEST:
                    for (var x = startCentreX; x >= 0; x--)
                    {
                        var currentField = fieldLookup[x][startCentreY];

                        if (IsRoad(currentField))
                            return temp;

                        temp.Add(currentField);
                    }

                    break;

                case Dalrolin.Data.BoxSpatial.Directions.NORTH:
                    for (var y = startCentreY; y < _town.Spatial.Length; y++)
                    {
                        var currentField = fieldLookup[startCentreX][y];

                        if (IsRoad(currentField))
                            return temp;

                        temp.Add(currentField);
                    }

                    break;

                case Dalrolin.Data.BoxSpatial.Directions.SOUTH:
                    for (var y = startCentreY; y >= 0; y--)
                    {
                        var currentField = fieldLookup[startCentreX][y];

                        if (IsRoad(currentField))
                            return temp;

                        temp.Add(currentField);
                    }

                    break;
            }

            temp.Clear();
            return temp;
        }

        /// <summary>
        /// Puts road on each field along TownMap.GetRoute from the building toward destinationRoad,
        /// stopping at the first location already in the ROAD category; non-field locations on the
        /// way are passed over.
        /// </summary>
        private void PlaceToRoad(Location building, Location destinationRoad)
        {
            var route = _town.TownMap.GetRoute(building, destinationRoad);

            foreach (var location in route)
            {
                if (location.Category == Location.Categories.ROAD)
                    break;
                if (location.Category == Location.Categories.FIELD)
                {
                    PlaceRoad(location);
                }
            }
        }

        /// <summary>
        /// Roads are not separate locations: a field becomes a road by gaining a 20 by 20 partition
        /// from the template named "Road". Throws for any location not named "Field", and First
        /// throws if no partition template is named "Road".
        /// </summary>
        private void PlaceRoad(Location field)
        {
            if (field.Name != "Field")
            {
                throw new Exception("Can only place roads in fields");
            }

            var road = new Partition(
                _town.Scenario.Data.PlaceTemplates.GetPartitionTemplates().First(t => t.Name == "Road"),
                field, new Vector3(0, 0, 0));
            road.Spatial.Width = 20;
            road.Spatial.Length = 20;
        }

        /// <summary>
        /// A location counts as road only when it is named "Field" and has a child whose template
        /// is named "Road", which is what PlaceRoad creates.
        /// </summary>
        private bool IsRoad(Location field)
        {
            if (field.Name != "Field")
            {
                return false;
            }

            return field.Hierarchy.Children.Any(x => x.Template.Name == "Road");
        }

        /// <summary>
        /// True when the border location on any side listed in Directions is a road field.
        /// </summary>
        private bool HasRoadConnection(Location building)
        {
            return ((Dalrolin.Data.BoxSpatial.Directions[]) Enum.GetValues(typeof(Dalrolin.Data.BoxSpatial.Directions)))
                .Any(border => IsRoad(building.Borders.GetBorderLocation(border)));
        }
    }
}
