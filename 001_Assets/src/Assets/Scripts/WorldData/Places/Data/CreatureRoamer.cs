/*
 * A roamer of the SUPER_ZOMBIE category that targets only fields and roads. SelectDestination
 * picks the target, SetRoute builds the list of steps toward it, and TryPostMoveAction may break
 * the power grid at the current location. When it does break the grid, TryPostMoveAction records a
 * diary entry with cinematic effects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Places.Data;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Dalrolin.Core;
using Dalrolin.Unity.Entities;
using ZafehouseDiaries.Unity.Entities;

namespace Assets.Scripts.WorldData.Places.Data
{
    /// <summary>
    /// Like a normal zombie, but moves around a lot more and isn't constrained to roads
    /// can also disrupt the power grid
    /// </summary>
    public class CreatureRoamer : FieldRoamer
    {
        public CreatureRoamer(Location startLoc, DateTime? creationTime = null)
            : base(startLoc, creationTime)
        {
            Category = Roamer.Categories.SUPER_ZOMBIE;
        }

        public override void SetRoute(Location destination)
        {
            Route = Loc.Town.TownMap.GetRoute(Loc, destination);
            if (!Route.Any()) throw new Exception("Couldn't find route from " + Loc.NameAndCoord + " to " + destination.NameAndCoord);
            // The route may begin with the current location; dropping it leaves Route starting at
            // the first step to take.
            if (Route.First() == Loc) Route.RemoveAt(0);
        }

        public override Location SelectDestination(IEnumerable<Location> candidateLocations)
        {
            // Either branch throws if no candidate is a field or road, since First has nothing to
            // return.
            if (Coin.Toss())
            {
                // Favours far candidates, with each distance scaled by a random factor between
                // 0.25 and 1. Example: one at 10 scaled by 0.3 gives 3, and one at 6 scaled by 0.9
                // gives 5.4, so the nearer one wins.
                return candidateLocations.Where(
                    candidate => candidate.Category == Location.Categories.FIELD ||
                                 candidate.Category == Location.Categories.ROAD)
                    .Select(candidate =>
                        new { candidate, dist = (candidate.Spatial.DistanceTo(Loc.Spatial) * Rng.Range(0.25f, 1f)) })
                    .OrderByDescending(a => a.dist)
                    .Select(a => a.candidate).First();
            }
            else
            {
                // Puts candidates bordering a location with living agents first. The ordering is
                // stable, so among ties the first in input order is picked.
                return candidateLocations.Where(
                    candidate => candidate.Category == Location.Categories.FIELD ||
                                 candidate.Category == Location.Categories.ROAD)
                    .Select(candidate =>
                        new
                        {
                            candidate,
                            nearPopulated =
                                candidate.Borders.BorderLocations.Values.Any(b => b.Agents.AgentsHere.Living().Any())
                        })
                    .OrderByDescending(a => a.nearPopulated)
                    .Select(a => a.candidate).First();
            }
        }

        public override void TryPostMoveAction()
        {
            Location brokenConnection;
            // Returns early unless the grid reports a broken connection, which is then named in
            // the entry.
            if (!CurrentLocation.Town.TownMap.PowerGrid.TryBreakGridPoint(1 / 20f, CurrentLocation, out brokenConnection))
                return;

            var report = new StringBuilder();
            report.AppendLine("Something has disrupted the power grid in the town. The town map will show which buildings are affected. ");
            
            var entry = new PowerDestroyEntry(CurrentLocation, brokenConnection, report.ToString());
            var ciData = new CinematicData();
            ciData.CustomEffects.Add(CinematicData.CustomEffectTypes.DISTANCE_CREATURE);
            ciData.CustomEffects.Add(CinematicData.CustomEffectTypes.POWER_OFF);
            entry.AttachCinematicData(ciData);
            DomainGameEntity.CurrentModel.Diary.RegisterEntry(entry);
        }
    }
}
