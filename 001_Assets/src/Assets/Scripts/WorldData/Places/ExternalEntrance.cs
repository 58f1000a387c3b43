using System;
using System.Collections.Generic;
using System.Linq;
using Dalrolin.Data;
using UnityEngine;

namespace Assets.Scripts.WorldData.Places
{
    /// <summary>
    /// An entrance between a room of a building and the outside: it can be barricaded up to
    /// fortified, and it is how zombies get in.
    /// </summary>
    public abstract class ExternalEntrance : Entrance
    {
        protected ExternalEntrance(EntranceData entrances, Vector3 p1, Vector3 p2) : base(entrances, p1, p2)
        {
        }

        /// <summary>
        /// Can still be barricaded while below full fortification.
        /// </summary>
        public override bool CanBarricade
        {
            get { return StrengthPercentOfFortify < 1f; }
        }

        /// <summary>
        /// The indoor side of the entrance.
        /// </summary>
        public Partition GetInnerRoom()
        {
            var a = RoomA;
            return a != null && a.IsIndoor ? a : RoomB;
        }

        private Vector3 OuterPosition
        {
            get { return GetInnerRoom() == RoomA ? Position2 : Position1; }
        }

        /// <summary>
        /// Distance of the entrance's outer side to each edge of the location's layout; null
        /// before the location's border box is set.
        /// </summary>
        private Dictionary<BoxSpatial.Directions, float> EdgeDistances()
        {
            var borders = Entrances.Location.Borders;
            if (borders.XMinMax == null || borders.YMinMax == null) return null;

            var p = OuterPosition;
            return new Dictionary<BoxSpatial.Directions, float>
            {
                {BoxSpatial.Directions.WEST, Math.Abs(p.x - borders.XMinMax.Min)},
                {BoxSpatial.Directions.EAST, Math.Abs(borders.XMinMax.Max - p.x)},
                {BoxSpatial.Directions.SOUTH, Math.Abs(p.y - borders.YMinMax.Min)},
                {BoxSpatial.Directions.NORTH, Math.Abs(borders.YMinMax.Max - p.y)}
            };
        }

        /// <summary>
        /// The side of the location this entrance looks out of: the nearest edge of the layout.
        /// </summary>
        public BoxSpatial.Directions? GetVisualVulnerability()
        {
            var distances = EdgeDistances();
            if (distances == null) return null;

            BoxSpatial.Directions? closest = null;
            foreach (var d in distances)
            {
                if (closest == null || d.Value < distances[closest.Value])
                {
                    closest = d.Key;
                }
            }
            return closest;
        }

        /// <summary>
        /// How exposed the entrance is to each side of the location, from 1 (right at that edge of
        /// the layout) to 0 (half the layout or more away from it).
        /// </summary>
        public Dictionary<BoxSpatial.Directions, float> GetProximityVulnerabilities()
        {
            var result = new Dictionary<BoxSpatial.Directions, float>();
            var distances = EdgeDistances();
            if (distances == null) return result;

            var borders = Entrances.Location.Borders;
            foreach (var d in distances)
            {
                var extent = d.Key == BoxSpatial.Directions.EAST || d.Key == BoxSpatial.Directions.WEST
                    ? borders.XMinMax.Range : borders.YMinMax.Range;
                result.Add(d.Key, extent <= 0f ? 1f : Mathf.Clamp01(1f - 2f * d.Value / extent));
            }
            return result;
        }

        /// <summary>
        /// How exposed the entrance is to one side; zombies at that side can only attack entrances
        /// exposed to it.
        /// </summary>
        public float GetProximityVulnerability(BoxSpatial.Directions border)
        {
            float vulnerability;
            return GetProximityVulnerabilities().TryGetValue(border, out vulnerability) ? vulnerability : 0f;
        }

        /// <summary>
        /// The walkers at the sides this entrance is exposed to, who could come in through it.
        /// </summary>
        public int GetPotentialWalkIns()
        {
            var zombies = Entrances.Location.Borders.ZombiesAtBorders;
            return GetProximityVulnerabilities()
                .Where(v => v.Value > 0f && zombies.ContainsKey(v.Key))
                .Sum(v => zombies[v.Key]);
        }
    }
}
