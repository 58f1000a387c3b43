using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Player.DiffOptions;
using Dalrolin.Core;
using Dalrolin.Unity.Entities;
using UnityEngine;

namespace Assets.Scripts.WorldData.Places.Data
{
    /// <summary>
    /// Owns the power layout for one sector: which locations carry grid nodes and which of those
    /// currently trace a route back to the generator.
    /// </summary>
    public class UtilityGrid
    {
        internal Sector _sector;
        private TownMapData TownMap { get { return _sector.TownMap; } }
        public bool HasGrid { get { return GeneratorLocation != null; } }
        public Location GeneratorLocation { get; set; }

        /// <summary>
        ///     Returns all currently active power nodes
        /// </summary>
        private readonly HashSet<Location> _gridLookup = new HashSet<Location>();

        /// <summary>
        ///     Receiving utility is determined by the distance they are from the generator, to see if they can get
        ///     anything there through or bordering their building.
        /// </summary>
        private HashSet<Location> _receivingUtility = new HashSet<Location>();
        public UtilityGrid(Sector sector)
        {
            _sector = sector;
        }

        /// <summary>
        ///     Determines which nodes are the "center" of the grid layout and  build out from there.
        /// </summary>
        public virtual void BuildGrid()
        {
            // Throws if the town has no fields or roads; this first pick is only a fallback when
            // every field is within 1.5 of a building.
            var centers = TownMap.FieldsAndRoads.Shuffle().ToList();
            GeneratorLocation = centers.First();

            var usedSpaces = TownMap.Buildings.Shuffle().ToList();

            foreach (var field in centers)
            {
                // A field within 1.5 of any building is skipped, so the generator sits at least
                // one diagonal step away from all buildings when such a field exists.
                if (usedSpaces.Any(b => b.Spatial.DistanceTo(field.Spatial) <= 1.5f)) continue;
                GeneratorLocation = field;
                break;
            }

            // Decides both build order (farthest or nearest first) and whether later buildings
            // branch off the nearest powered building.
            var shouldPickHigh = Coin.Toss();
            var remainingRequired = TownMap.Buildings.Shuffle().ToList();

            var orderedGrid =
                shouldPickHigh ? remainingRequired.OrderByDescending(x => x.Spatial.DistanceTo(GeneratorLocation.Spatial)).ToList()
                    : remainingRequired.OrderBy(x => x.Spatial.DistanceTo(GeneratorLocation.Spatial)).ToList();

            foreach (var building in orderedGrid)
            {

                var route = TownMap.GetAnyRoute(building, GeneratorLocation);
                if (!route.Any())
                {
                    throw new Exception("Couldn't find any route between two buildings, which should be impossible");
                }

                // The first building's whole route is taken as-is, generator included, so later
                // routes have a powered network to join.
                if (!_gridLookup.Any()) //If this is the first route, we just add it on an assumption it's built. 
                {
                    _gridLookup.Add(GeneratorLocation);


                    foreach (var loc in route)
                    {
                        _gridLookup.Add(loc);
                    }

                    UpdateActiveCache();
                    continue;
                }

                //Once you've built the first route, you build all the following routes to the first available point on the grid from the other direction. 
                if (building != GeneratorLocation && _gridLookup.Any() && !shouldPickHigh)
                {
                    // Shuffling before the stable OrderBy breaks distance ties at random.
                    var intersect = TownMap.Buildings.Where(x => building != x && x.Power.IsPowered).Shuffle().OrderBy(x => x.Spatial.DistanceTo(building.Spatial)).ToList();
                    if (!intersect.Any()) throw new Exception("Couldn't find any powered buildings, which should be impossible. ");
                    route = TownMap.GetAnyRoute(building, intersect.First());
                }

                var nonIntersecting = new List<Location>();

                // Walks from the building end; once a step already has a power route, only the
                // part up to and including that step is kept, so the new line stops where it meets
                // the grid.
                foreach (var r in route)
                {
                    //if the route doesn't intersect with a power line, we just take the whole thing. 
                    if (TownMap.GetPowerRoute(r, GeneratorLocation).Any())
                    {
                        // The route's first step already reaches the generator, so nonIntersecting
                        // stays empty and the full route is added below.
                        if (r == route.First()) break;
                        nonIntersecting = route.Take(route.IndexOf(r) + 1).ToList();
                        break;
                    }
                }

                foreach (var r in nonIntersecting.Any() ? nonIntersecting : route)
                {
                    // The building itself is not added; it becomes a node only when it lies on
                    // another building's route.
                    if (r == building) continue;
                    _gridLookup.Add(r);
                }

                UpdateActiveCache();
            }




            // Count of powered buildings before pruning, used as the target every removal must
            // keep.
            var broke = PoweredBuildings();
            var broken = _gridLookup
                .Where(l => l.Category != Location.Categories.BUILDING).ToList();
            foreach (var l in broken)
            {
                // Each non-building node is broken in turn; if fewer buildings stay powered it is
                // repaired and kept, otherwise it is dropped as redundant. Results depend on the
                // order the set yields nodes.
                l.Power.Break(true);

                UpdateActiveCache();
                // Uses the same PoweredBuildings count as the baseline, so only building nodes
                // decide whether a line is needed.
                if (PoweredBuildings() < broke)
                {
                    l.Power.Repair(true);
                }
                else _gridLookup.Remove(l);


                UpdateActiveCache();
            }
        }

        private int PoweredBuildings()
        {
            // Only buildings that are themselves grid nodes count, not every building in the town.
            return _gridLookup.Count(b => b.Category == Location.Categories.BUILDING && IsLocationPoweredByGrid(b));
        }


        /// <summary>
        /// </summary>
        /// <param name="loc"></param>
        /// <returns> True - If location has a grid node. False - if the location should be considered its own island, and generated locally</returns>
        public virtual bool IsLocationOnGrid(Location loc)
        {
            return _gridLookup.Contains(loc);
        }

        public virtual bool IsLocationPoweredByGrid(Location loc)
        {
            // The generator counts as powered even if it is not in the receiving set.
            if (loc == GeneratorLocation) return true;
            return _receivingUtility.Contains(loc);
        }

        /// <summary>
        ///     Return the first circuit for each building, with preferencing going to ones with power.
        /// </summary>
        public List<Location> ActionNodes
        {
            get
            {
                if (!HasGrid)
                {
                    return new List<Location>();
                }

                return TownMap.AllBuildings.ToList().SelectMany(b => b.NearbyActionablePowerCircuits(), (b, fieldCircuit) => fieldCircuit).Distinct().ToList();
            }
        }

        /// <summary>
        /// Route from a generator to a location.
        /// </summary>
        /// <returns></returns>
        public virtual List<Location> GetUtilityRoute(Location loc)
        {
            return TownMap.GetPowerRoute(GeneratorLocation, loc);
        }


        /// <summary>
        /// Must run after any change to grid nodes or their broken state; IsLocationPoweredByGrid
        /// reads only this cached set.
        /// </summary>
        public void UpdateActiveCache()
        {
            //For each grid location - update them by getting a route back to the generator. 

            //Check to make sure each one connects to a power source. - If it does
            _receivingUtility = _gridLookup.Where(loc => GetUtilityRoute(loc).Any()).ToHashSet();
        }

        /// <summary>
        /// Used when loading games to add locations to the list that we loaded. 
        /// </summary>
        /// <param name="loc"></param>
        /// <param name="isGenerator"></param>
        public void SideloadGridLocation(Location loc, bool isGenerator)
        {
            _gridLookup.Add(loc);
            // Several calls may pass isGenerator; the last one wins.
            if (isGenerator) GeneratorLocation = loc;

        }

        /// <summary>
        /// If we are dealing with a grid point, we gamble.. 
        /// </summary>
        /// <returns></returns>
        public bool TryBreakGridPoint(float startingChance, Location location, out Location reportingLocation)
        {
            reportingLocation = null;

            if (!location.Power.IsOnGrid) return false;
            if (location.Power.IsBroken) return false;
            if (location.Traps.HasTrapHere) return false;

            var diffMod = _sector.Players.ActivePlayer.Difficulty.GetModifier(DiffOption.DiffFlags.POWER_SECURITY);
            if (diffMod <= 0f)
            {
                return false;
            }

            // Any power event logged in the last game hour blocks another break, so breaks are
            // spaced out.
            if (DomainGameEntity.CurrentModel.Diary.GetEntriesWithinLastHour().Any(e => e is PowerDestroyEntry || e is PowerEntry || e is PowerRepairEntry))
            {
                return false;
            }

            // With 0 broken points the chance is not divided; with 3 broken points a base of 0.3
            // at modifier 1 becomes 0.1.
            var powerBuildings = location.Town.TownMap.AllLocations.Count(loc => loc.Power.IsBroken);

            startingChance *= diffMod;

            if (powerBuildings > 0)
            {
                startingChance /= powerBuildings;
            }

            // A chance of 1 or more always passes this check.
            if (Rng.Value > startingChance)
            {
                return false;
            }

            //All buildings that are accessible, and w/i 1.5f
            var closeAccessibleBuildings =
                location.Town.TownMap.AllBuildings.Where(
                    building =>
                        building.Accessibility == Location.Accessibilities.ACCESSIBLE && building.Spatial.DistanceTo(location.Spatial) < 1.5f)
                    .Select(building => new
                    {
                        building,
                        //Does anyone have a patrol order on it? If so, 
                        defenders = building.Orders.HasAssigned.Any(o => o.Template.Flag == OrderTemplate.Flags.PATROL || o.Template.Flag == OrderTemplate.Flags.SNIPE),
                    })
                    .Where(a => !a.defenders)
                    .Select(a => a.building)
                    .ToHashSet();


            if (!closeAccessibleBuildings.Any())
            {
                return false;
            }
            location.Power.Break(true);

            // Picks the location of a living agent in a building, preferring one inside a nearby
            // unguarded building; otherwise a random nearby unguarded building is reported.
            reportingLocation =
                location.Town.Agents.AgentsHere.Living().ToList()
                    .Where(agent => agent.Place.CurrentLocation.Category == Location.Categories.BUILDING)
                    .OrderByDescending(agent => closeAccessibleBuildings.Contains(agent.Place.CurrentLocation))
                    .Select(agent => agent.Place.CurrentLocation)
                    .FirstOrDefault() ?? closeAccessibleBuildings.Random();

            return true;
        }
    }
}
