/*
 * Roamer that starts on a road, moves only along road routes from the town map and chooses road
 * tiles as destinations.
 */
using System;
using System.Linq;
using Assets.Scripts.Extensions;
using Dalrolin.Core;

namespace Assets.Scripts.WorldData.Places.Data
{
    public class RoadRoamer : Roamer
    {
        public RoadRoamer(Location startLoc, DateTime? creationTime = null)  : base(startLoc, creationTime)
        {
            if (startLoc.Category != Location.Categories.ROAD) throw new Exception("Road roamers must start on a road");
            Category = Categories.MILITARY;
        }

        public override void SetRoute(Location destination)
        {
            Route = Loc.Town.TownMap.GetRoadRoute(Loc, destination);
            // Failing to find a route is an error rather than a reason to stay put.
            if (!Route.Any()) throw new Exception("Couldn't find route from " + Loc.NameAndCoord + " to " + destination.NameAndCoord);
            // Drops the starting tile so that the first Move steps onto the next tile rather than
            // staying in place.
            if (Route.First() == Loc) Route.RemoveAt(0);
        }

        public override Location SelectDestination(System.Collections.Generic.IEnumerable<Location> candidateLocations)
        {
            // Same random far bias as the mob's wandering: each road tile's distance is scaled by
            // a factor from Rng.Range(.25f, 1f) and the largest wins; First throws if no road is
            // offered.
            return candidateLocations.Where(candidate => candidate.Category == Location.Categories.ROAD)
                .Select(candidate => new
                {
                    candidate,
                    dist = Rng.Range(.25f, 1f) * candidate.Spatial.DistanceTo(Loc.Spatial)
                }).OrderByDescending(a => a.dist).Select(a => a.candidate)
                .First();
        }
    }
}
