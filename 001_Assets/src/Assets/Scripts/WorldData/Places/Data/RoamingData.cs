/*
 * Owns a sector's active roamers and moves them at each ZOMBIE_MOVE phase while the active player
 * has survivors in town. For each roamer in turn it removes destroyed ones, then moves the rest,
 * runs their post-move action, gives a new destination to any whose route is finished and
 * recalculates visibility. New roamers start on a random field or road tile according to their
 * category and get a route at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.WorldData.Broadcast;
using Assets.Scripts.WorldData.Phases;
using Dalrolin.Core;
using Dalrolin.Unity;


namespace Assets.Scripts.WorldData.Places.Data
{
	public class RoamingData : IWorldListener, IDisposable
    {
        /// <summary>
        /// Returns a copy, so callers cannot change the registry through it.
        /// </summary>
        public List<Roamer> ActiveRoamers => _roamers.ToList();
        private readonly List<Roamer> _roamers = new List<Roamer>();
        private readonly Sector _sector;

        public RoamingData(Sector sector)
        {
            _sector = sector;
            // The filter limits calls to Trigger to phases whose flag is ZOMBIE_MOVE.
            Singleton<DataManager>.Instance.PhaseManager.Listeners.Subscribe(this, Trigger, x => x.Flag == Phase.Phases.ZOMBIE_MOVE);
        }

        public List<Roamer> CreateRoamers(Roamer.Categories category, int count)
        {
            var roamers = new List<Roamer>();
            // A count of zero or less returns an empty list.
            for (var i = 0; i < count; i++)
                roamers.Add(CreateRoamer(category));
            return roamers;
        }

        public Roamer CreateRoamer(Roamer.Categories category)
        {
            Roamer roamer = null;
            switch (category)
            {
                // Military roamers start on a random road tile; the other supported categories
                // start on a random field.
                case Roamer.Categories.MILITARY:
                    roamer = new RoadRoamer(NumericUtilities.Random(_sector.TownMap.RoadLocations));
                    break;
                case Roamer.Categories.CUSTOM:
                    roamer = new FieldRoamer(NumericUtilities.Random(_sector.TownMap.Fields));
                    break;
                case Roamer.Categories.MOB:
                    roamer = new MobRoamer(NumericUtilities.Random(_sector.TownMap.Fields));
                    break;
                case Roamer.Categories.POWER_ZOMBIE:
                    roamer = new PowerCreatureRoamer(NumericUtilities.Random(_sector.TownMap.Fields));
                    break;
                // HIDDEN and SUPER_ZOMBIE have no case and throw here, as does any other value.
                default: throw new ArgumentOutOfRangeException("category", category, null);
            }
            _roamers.Add(roamer);
            // The roamer is registered before its route is assigned.
            AssignRandomRoute(roamer);
            Debugging.Log("Created " + roamer.ToString());
            return roamer;
        }

        public void RegisterRoamer(Roamer roamer)
        {
            if (_roamers.Contains(roamer)) throw new Exception("Roamer already registered!");
            _roamers.Add(roamer);
        }

        public void RemoveRoamer(Roamer roamer)
        {
            if (!_roamers.Contains(roamer)) throw new Exception("Trying to remove roamer, but it doesn't exist");
            _roamers.Remove(roamer);
        }

        private void AssignRandomRoute(Roamer roamer)
        {
            // Destinations are offered from every field and road; each subclass filters them
            // itself.
            var destination = roamer.SelectDestination(_sector.TownMap.FieldsAndRoads);
            roamer.SetRoute(destination);
        }

        public void Trigger(Phase ph)
        {
            // Needs an active player; with no survivors in town the roamers do not move.
            if (!_sector.Players.ActivePlayer.SurvivorsInTown) return;
            MoveRoamers();
        }

        public void MoveRoamers()
        {
            // Iterates over a copy so that RemoveRoamer can change the list during the loop.
            foreach (var roamer in ActiveRoamers.ToList())
            {
                // Destruction is checked before moving, so a roamer flagged for removal never
                // moves again and MobRoamer's SelectDestination is not reached from this loop
                // while ToDestroy is true.
                if (roamer.ToDestroy())
                {
                    RemoveRoamer(roamer);
                    continue;
                }
                roamer.Move(1);
                roamer.TryPostMoveAction();
                // Reassigning after the post-move action means a roamer that just reached its
                // destination starts its next route on the following step.
                if (!roamer.Route.Any()) AssignRandomRoute(roamer);
                roamer.SetMapVisibility();
            }
        }

        public void Dispose()
        {
            BroadcastRegister.DeregisterListener(this);
        }
    }
}
