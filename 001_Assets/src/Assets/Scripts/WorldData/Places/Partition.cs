/*
 * Classifies a partition of a location by its template name as outdoor, indoor, open, corridor or
 * room, and works out from which directions it can be reached through its parent location's outer
 * entrances. GetBorderWeights keeps, for each direction, the highest value that any entrance
 * reports from GetProximityVulnerabilities, and drops directions at zero or below.
 * GetClosestBorder takes the heaviest of these and throws when none are left.
 * GetClosestVisualBorders gathers the directions from GetVisualVulnerability for the same
 * entrances. The parent is cast to Location on each read, so a partition needs a Location parent
 * before these members are used.
 */
using Assets.Scripts.WorldData.Templates.Places;
using UnityEngine;
using Dalrolin.Data;
using System.Linq;
using System;
using System.Collections.Generic;

namespace Assets.Scripts.WorldData.Places
{
    public class Partition : PlaceData
    {
        /// <summary>
        /// The check is an exact match on the template name: "Outdoor space" and "Road" are
        /// outdoor, and any other name is indoor.
        /// </summary>
        public bool IsOutdoor { get => Template.Name == "Outdoor space" || Template.Name == "Road";}
        public bool IsIndoor { get => !IsOutdoor; }
        public bool IsOpen { get => Template.Name == "Open space" || IsOutdoor; }
        /// <summary>
        /// An outdoor partition is never indoor, so a corridor is just a partition whose template
        /// is "Open space". A room is any other indoor partition.
        /// </summary>
        public bool IsCorridor { get => IsIndoor && IsOpen; }
        public bool IsRoom { get => IsIndoor && !IsCorridor; }
        /// <summary>
        /// The cast truncates fractional sizes, so a 3.7 by 2 partition has a capacity of 3.
        /// </summary>
        public int Capacity { get => (int)Math.Max(Spatial.Width, Spatial.Length); }
        public bool CanBeBreached { 
            get {
                Location location = Hierarchy.Parent as Location;
                // Only rooms qualify, and only when at least one outer entrance of the parent
                // location passes IsBetweenRoom(this).
                return IsRoom &&
                    location.EntranceInfo.OuterEntrances.Any(e => e.IsBetweenRoom(this)); ;
            }
        }

        public string NameWithCoord { get => $"{Template.Name} ({Spatial.X},{Spatial.Y})"; }

        public Partition(PartitionTemplate template, Location parent, Vector3 pos, Vector3 dimensions) : base(template, parent)
        {
            Spatial.Set(pos, dimensions);
        }

        public Partition(PartitionTemplate template, Location parent, Vector3 pos) : base(template, parent)
        {
            // Width, length and height from the template's spatial rules become x, y and z of the
            // dimensions vector, in that order.
            Spatial.Set(pos, new Vector3(template.SpatialRules.Width, template.SpatialRules.Length, template.SpatialRules.Height));
        }

        public Dalrolin.Data.BoxSpatial.Directions GetClosestBorder()
        {
            var weights = GetBorderWeights();
            // Null means no entrance matched this partition, and empty means every direction
            // weighed zero or less. The entrance count in the message tells the two cases apart.
            if(weights == null || !weights.Any() || weights.Values.Max() <= 0)
            {
                Location location = Hierarchy.Parent as Location;
                var count = location.EntranceInfo.OuterEntrances.Count(e => e.IsBetweenRoom(this));
                throw new Exception($"Couldn't find border weights for {NameWithCoord}, entrances: {count}");
            }
            // On equal weights the sort keeps enumeration order, so the direction that the
            // dictionary yields first wins.
            return weights.OrderByDescending(x => x.Value).First().Key;
        }

        public HashSet<Dalrolin.Data.BoxSpatial.Directions> GetClosestVisualBorders()
        {
            // Entrances whose GetVisualVulnerability is null are skipped. The hash set removes
            // repeated directions, and it is empty when nothing qualifies.
            var closestVis = (Hierarchy.Parent as Location)
                .EntranceInfo.OuterEntrances
                .Where(e => e.IsBetweenRoom(this))
                .ToList()
                .Select(e => new { e, closestVis = e.GetVisualVulnerability() })
                .Where(a => a.closestVis != null)
                .Select(a => (Dalrolin.Data.BoxSpatial.Directions)a.closestVis);

            return closestVis.ToHashSet();
        }

        public Dictionary<Dalrolin.Data.BoxSpatial.Directions, float> GetBorderWeights()
        {
            var outerEnts = (Hierarchy.Parent as Location)
                .EntranceInfo.OuterEntrances
                .Where(e => e.IsBetweenRoom(this))
                .ToList();

            if (!outerEnts.Any()) return null;

            // Every defined direction starts at 0, so reading returnDict[dir.Key] below finds an
            // existing key.
            var returnDict = ((Dalrolin.Data.BoxSpatial.Directions[])Enum.GetValues(typeof(Dalrolin.Data.BoxSpatial.Directions)))
                .ToDictionary(x => x, x => 0f);

            foreach (var ent in outerEnts)
            {
                foreach (var dir in ent.GetProximityVulnerabilities())
                {
                    var existingSum = returnDict[dir.Key];
                    // The value is the maximum, not a sum. If two entrances report 0.4 and 0.7 for
                    // the same direction, the result is 0.7.
                    returnDict[dir.Key] = Math.Max(existingSum, dir.Value);
                }
            }

            // The loop goes over a copy of the keys, because removing entries while enumerating
            // the dictionary's own Keys is not allowed.
            foreach (var key in returnDict.Keys.ToList())
            {
                if(returnDict[key] <= 0)
                {
                    returnDict.Remove(key);
                }
            }

            return returnDict;
        }
    }
}
