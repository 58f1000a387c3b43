/*
 * Registry of a sector's roads. Each road tile maps to its road and each building maps to the road
 * it connects to. A road's type is picked from its tile count. Roads are registered or extended
 * first; InitialiseBuildingAddresses then links the town's buildings, and RoadToBuildings reads
 * those links back grouped by road. New roads get a prefix from the ROADS word family that no
 * other road is using.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Extensions;
using Assets.Scripts.Managers;
using Assets.Scripts.Utilities;
using Assets.Scripts.WorldData.Templates.Places;
using Dalrolin.Core;
using Dalrolin.Unity;
using Dalrolin.Data;
using UnityEngine;

namespace Assets.Scripts.WorldData.Places.Data
{
    public class RoadData
    {
        /// <summary>
        /// Builds a new inverted dictionary on every read, so changes to BuildingToRoad show up at
        /// once; roads with no buildings do not appear.
        /// </summary>
        public Dictionary<Road, HashSet<Location>> RoadToBuildings => BuildingToRoad.GroupBy(kvp => kvp.Value, kvp => kvp.Key).Select(grp => new {road = grp.Key, buildings = grp.ToHashSet()}).ToDictionary(x => x.road, x => x.buildings);

        private readonly Sector _sector;

        private TownMapData TownMap => _sector.TownMap;

        public enum RoadTypes
        {
            MAIN, STREET, ROAD, AVENUE, LANE, DRIVE, COURT
        }

        /// <summary>
        /// GetStreetSuffix shuffles these pairs and returns the first whose range accepts the
        /// route's tile count, so a count that fits several overlapping ranges gets a random one of
        /// them.
        /// </summary>
        private readonly Dictionary<RoadTypes, MinMax> _maxLengths = new Dictionary<RoadTypes, MinMax>
        {
            {RoadTypes.MAIN, new MinMax(-1,-1)},
            {RoadTypes.STREET, new MinMax(8,float.MaxValue)},
            {RoadTypes.ROAD, new MinMax(5,7)},
            {RoadTypes.AVENUE, new MinMax(3,5)},
            {RoadTypes.DRIVE, new MinMax(2,3)},
            {RoadTypes.LANE, new MinMax(1,2)},
            {RoadTypes.COURT, new MinMax(1,3)}
        };
        
        public Dictionary<RoadTypes, List<Road>> Roads = new Dictionary<RoadTypes, List<Road>>();
        /// <summary>
        /// Dictionary.Add throws on a tile that is already mapped, so a road tile can belong to
        /// only one road.
        /// </summary>
        public Dictionary<Location, Road> RoadLookup = new Dictionary<Location, Road>();
        public Dictionary<Location, Road> BuildingToRoad = new Dictionary<Location, Road>();       

        /// <summary>
        /// One random house-number start per orientation, drawn once when this object is built.
        /// </summary>
        public Dictionary<LayoutGenerator.Orientations, int> AddressStartNumbers = new Dictionary
            <LayoutGenerator.Orientations, int>()
        {
            { LayoutGenerator.Orientations.HORIZONTAL, Rng.Range(1, 50) },
            { LayoutGenerator.Orientations.VERTICAL, Rng.Range(1, 50) },
        };              

        public RoadData(Sector sector)
        {
            _sector = sector;
        }
        
        /// <summary>
        /// Creates a new Road composed of a list of locations, gives it a name, and adds to the list of roads. 
        /// </summary>
        /// <param name="roadLocations"></param>
        public void RegisterRoad(List<Location> roadLocations)
        {
            var roadType = GetStreetSuffix(roadLocations);            
            RegisterRoad(roadType, roadLocations);
        }

        public void RegisterRoad(RoadTypes rType, List<Location> roadLocations)
        {
            RegisterRoad(new Road(rType, roadLocations));
        }

        public void RegisterRoad(Road road)
        {
            // The check is on the MAIN key in Roads, so a second MAIN road is refused once the
            // first is registered.
            if (road.RoadType == RoadTypes.MAIN && Roads.ContainsKey(RoadTypes.MAIN))
                throw new Exception("Can only have one main road");
            if (!Roads.ContainsKey(road.RoadType))
                Roads.Add(road.RoadType, new List<Road>());
            Roads[road.RoadType].Add(road);

            foreach (var loc in road.Locations) RoadLookup.Add(loc, road);
            // A road that already has a prefix, as SideLoadRoad supplies, keeps it; the others get
            // one here.
            if (String.IsNullOrEmpty(road.Prefix))
                SetRoadName(road);
        }

        public void ExtendRoad(Road road, List<Location> route)
        {
            foreach (var loc in route)
            {
                if (loc.Category != Location.Categories.ROAD) throw new Exception("Can only add roads to road");
                // A tile already on another road passes this check but fails at RoadLookup.Add.
                if (road.Locations.Contains(loc)) throw new Exception("Existing road already contains part of the route");
                road.Locations.Add(loc);
                RoadLookup.Add(loc, road);
            }
            road.RefreshRoadOrder();
            // Re-typing after the re-sort can change the suffix while the prefix stays: a 4-tile
            // road extended by 2 has 6 tiles, which only ROAD's 5 to 7 range covers, so it becomes
            // a Road; GetStreetSuffix throws if no range fits.
            road.RoadType = GetStreetSuffix(road.Locations);
        }

        private void SetRoadName(Road road)
        {
            if (road.RoadType == RoadTypes.MAIN)
            {
                // With MAIN's suffix this reads as Main Street.
                road.Name = "Main";
                return;
            }
            var existingRoadNamePrefixes = Roads.SelectMany(x => x.Value.Select(r => r.Prefix)).ToHashSet();

            // Shuffled so that the assigned prefix varies between runs; a road is left unnamed
            // when every word is already used.
            var rns = Singleton<DataManager>.Instance.WordFamilies[WordFamilyTypes.ROADS].Shuffle().ToList();
            foreach (var candidate in rns)
            {
                if (!existingRoadNamePrefixes.Contains(candidate))
                {
                    road.Name = candidate;
                }
            }
        }

        /// <summary>
        /// Take all the buildings in a location and assigns them to a road
        /// </summary>
        public void InitialiseBuildingAddresses()
        {
            foreach (var loc in TownMap.Buildings)
            {
                // Every building's RoadConnection must already be a registered road tile, or the
                // lookup throws; a second call throws on the duplicate building keys.
                BuildingToRoad.Add(loc, RoadLookup[loc.RoadConnection]);
            }
        }

        private RoadTypes GetStreetSuffix(List<Location> route)
        {
            foreach (var pair in _maxLengths.Shuffle().ToList())
            {
                if (pair.Value.IsBetween(route.Count)) return pair.Key;
            }
            throw new Exception("Couldn't assign road type");
        }

        public void SideLoadRoad(string prefix, RoadTypes rType, List<Location> roadLocs)
        {
            foreach (var loc in roadLocs)
            {
                // Tiles are checked by the name Field, not by category.
                if (loc.Name != "Field")
                    throw new Exception("Can only place roads in fields");

                // Adds a 20 by 20 road partition from the template named Road to each tile before
                // the road is registered.
                var partition = new Partition(this._sector.Scenario.Data.PlaceTemplates.GetPartitionTemplates().First(t => t.Name == "Road"), loc, new Vector3(0, 0, 0));
                partition.Spatial.Width = 20;
                partition.Spatial.Length = 20;
            }
            var newRoad = new Road(rType, roadLocs) { Name = prefix };
            RegisterRoad(newRoad);
        }
    }
}
