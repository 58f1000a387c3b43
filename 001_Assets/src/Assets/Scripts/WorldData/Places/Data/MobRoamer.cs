/*
 * Mob roamer that moves only between fields. It is removed once the domain's MOB_FINISHED flag is
 * true or the town has fewer than three living agents. After each move it may break part of the
 * town's power grid. RoamingData drives it each step: ToDestroy first, then Move and
 * TryPostMoveAction, and SelectDestination whenever the route runs out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.GlobalFlags;
using Assets.Scripts.WorldData.Player.Diary;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Dalrolin.Core;
using Dalrolin.Unity.Entities;

namespace Assets.Scripts.WorldData.Places.Data
{
    public class MobRoamer : FieldRoamer
    {
        public MobRoamer(Location startLoc, DateTime? creationTime = null) : base(startLoc, creationTime)
        {
            Category = Categories.MOB;
        }

        public override bool ToDestroy()
        {
            if (base.ToDestroy()) return true;

            // Climbs from the current location to its parent Sector and then that sector's parent
            // Domain, because the finish flag is stored per domain.
            var domainFlags = ((CurrentLocation.Hierarchy.Parent as Sector).Hierarchy.Parent as Domain).GlobalFlags;

            // The flag must both exist and hold true; an existing flag set to false leaves the mob
            // in play.
            if (domainFlags.FlagExists(GlobalData.CoreFlags.MOB_FINISHED))
                if (domainFlags.GetFlag(GlobalData.CoreFlags.MOB_FINISHED).Boolean == true) return true;

            // fewer than 3 living survivors in the town
            return CurrentLocation.Town.Agents.AgentsHere.Living().Count() < 3;
        }

        public override Location SelectDestination(IEnumerable<Location> candidateLocations)
        {
            bool anotherMob = Rng.Value < .25f;

            // Callers must check ToDestroy first; RoamingData.MoveRoamers does so at the start of
            // each roamer's step.
            if (ToDestroy()) throw new Exception("Mob roamer should be destroyed because there are a fewer than 3 survivors in the town. ");

            if (anotherMob)
            {
                // The busiest building is the one with the most living agents; ties keep TownMap
                // order because the sort is stable.
                var mostPopulated = CurrentLocation.Town.TownMap.Buildings
                    .OrderByDescending(building => building.Agents.AgentsHere.Living().Count()).FirstOrDefault();
                // Heads for the field nearest that building; First throws if no candidate is a
                // field.
                return candidateLocations.Where(candidate => candidate.Category == Location.Categories.FIELD)
                   .Select(candidate => new
                   {
                       candidate,
                       dist = candidate.Spatial.DistanceTo(mostPopulated.Spatial)
                   }).OrderBy(a => a.dist).Select(a => a.candidate)
                   .First();
            }

            // Scales each field's distance by a random factor between 0.25 and 1 and takes the
            // largest, so far fields are favoured but not certain: a field 10 away with factor 0.3
            // scores 3 and loses to one 6 away with factor 0.9, which scores 5.4.
            return candidateLocations.Where(candidate => candidate.Category == Location.Categories.FIELD)
                .Select(candidate => new
                {
                    candidate,
                    dist = Rng.Range(.25f, 1f) * candidate.Spatial.DistanceTo(Loc.Spatial)
                }).OrderByDescending(a => a.dist).Select(a => a.candidate)
                .First();
        }

        public override void TryPostMoveAction()
        {
            Location location;

            // On success, the out parameter holds the affected grid location, which the diary
            // entry records beside the mob's own position.
            bool gridBroken = CurrentLocation.Town.TownMap.PowerGrid.TryBreakGridPoint(.05f, CurrentLocation, out location);
            if (!gridBroken) return;

            var d = new StringBuilder();
            d.AppendLine(
                "Something has disrupted the power grid in the town. The town map will show which buildings are affected. ");
            var diaryEntry = new PowerDestroyEntry(CurrentLocation, location, d.ToString());

            new CinematicData().CustomEffects.Add(CinematicData.CustomEffectTypes.POWER_OFF);
            DomainGameEntity.CurrentModel.Diary.RegisterEntry(diaryEntry);
        }
    }
}
