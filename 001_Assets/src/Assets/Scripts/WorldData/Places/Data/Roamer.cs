/*
 * Base for entities that walk the town map one tile per successful Move, taking tiles from the
 * front of Route. Subclasses choose destinations, build routes and decide when they are removed.
 * Visibility is recalculated each step from map knowledge unless ForceVisible has pinned it on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.Utilities;
using Dalrolin.Core;
using UnityEngine;

namespace Assets.Scripts.WorldData.Places.Data
{
    public abstract class Roamer
    {
        public enum Categories
        {
            CUSTOM,
            MILITARY,
            HIDDEN,
            MOB,
            SUPER_ZOMBIE,
            POWER_ZOMBIE
        }

        public Categories Category { get; internal set; }

        /// <summary>
        /// Holds the tiles still to visit, not the current one; Move removes from the front.
        /// </summary>
        public List<Location> Route = new List<Location>();
        public DateTime CreationTime { get; set; }
        public TimeSpan TimePassed { get { return TimeManager.GameWorldTime - CreationTime; } }
        public Location CurrentLocation { get { return Loc; } }
        internal Location Loc;

        public float Health = 1;

        private bool _forceVisible = false;
        private bool _isNaturallyVisible = false;

        public abstract void SetRoute(Location destination);
        public abstract Location SelectDestination(IEnumerable<Location> candidateLocations);

        public bool IsVisible { get
            {
                // Once forced, the roamer stays visible, since nothing in this class clears the
                // flag.
                if (_forceVisible) return _forceVisible;
                return _isNaturallyVisible;
            }
        }

        protected Roamer(Location startLoc, DateTime? creationTime = null)
        {
            // Only buildings are refused; any other category is accepted here and subclasses
            // narrow it further.
            if (startLoc.Category == Location.Categories.BUILDING) throw new Exception("Can't create a roamer inside a building: must be a field or road");
            Loc = startLoc;
            CreationTime = creationTime ?? TimeManager.GameWorldTime;
        }

        public virtual void Move(float chance)
        {
            if (!Route.Any()) return;
            // A chance of 1, as RoamingData passes, moves whenever Rng.Value is below 1; a chance
            // of 0.3 moves only when Rng.Value is under 0.3.
            if (chance > Rng.Value)
            {
                Loc = Route.First();
                Route.RemoveAt(0);
            }
        }

        public void ForceMoveTo(Location loc)
        {
            // An empty route makes RoamingData pick a new destination on the next step.
            Route.Clear();
            Loc = loc;
        }

        public void ForceVisible()
        {
            _forceVisible = true;
        }

        public virtual void TryPostMoveAction()
        {
        }
        
        public virtual void SetMapVisibility()
        {
            // Knowledge that is not fully fresh always hides the roamer.
            if (CurrentLocation.Knowledge.FreshnessPercent < 1)
            {
                _isNaturallyVisible = false;
                return;
            }
            
            // Otherwise visible when the roll does not exceed the knowledge level: with knowledge
            // 0.7, a roll of 0.8 hides it and 0.6 shows it.
            if (Rng.Value > CurrentLocation.Knowledge.CalculateKnowledge())
            {
                _isNaturallyVisible = false;
                return;
            }
            _isNaturallyVisible = true;
        }

        public virtual bool ToDestroy()
        {
            if (Health <= 0) return true;
            return false;
        }

        public override string ToString()
        {
            return "Roamer: " + FieldOrRoad(CurrentLocation) + " |> " + Route.Select(FieldOrRoad).JoinAsString("->");
        }

        private string FieldOrRoad(Location loc)
        {
            return  loc.Category == Location.Categories.ROAD ? "[ROAD] " + loc.NameAndCoord : loc.NameAndCoord;
        }
        public virtual void SetRoute(List<Location> route)
        {
            // Copies the list, moves the roamer onto its first tile and keeps the rest as the
            // path, so a route of A, B, C leaves Loc at A and Route as B, C; an empty list throws
            // at First.
            Route = route.ToList();
            if (Loc != Route.First()) Loc = Route.First();
            if (Route.First() == Loc) Route.RemoveAt(0);
        }
    }
}
