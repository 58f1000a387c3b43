/*
 * Holds every entrance of one location and builds them between its child partitions.
 * AddPortalOnCommonBoundary first tries centreline portals through TryAddCentrelinePortals. If no
 * connection results, it scans a shared edge in PlaceAlongEdge. Both paths end in
 * AddPortalAndRegisterConnection, which registers the room connection and picks the entrance type
 * from the kinds of the two rooms. The public sets are fresh copies filtered by type, barricade
 * state or trap, so changing them does not change the stored entrances.
 */
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Orders;
using Dalrolin;
using Dalrolin.Core;
using Dalrolin.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dalrolin.Collections.Generic;
using Dalrolin.Unity;
using UnityEngine;

namespace Assets.Scripts.WorldData.Places {
    /// <summary>
    ///     Represents the connections into a room, their states and orders applied to them.
    ///     Link to Location.
    /// </summary>
    public class EntranceData {

        /// <summary>
        /// The only store of entrances; it is filled solely through AddPortalAndRegisterConnection.
        /// </summary>
        private readonly HashSet<Entrance> _entrances = new HashSet<Entrance>();

        public readonly Location Location;
        public Vector2 CentreMass;

        public HashSet<Entrance> Entrances {
            get { return _entrances.ToHashSet(); }
        }

        /// <summary>
        ///     This is the set of entrances that can still be barricaded.
        /// </summary>
        public HashSet<Entrance> Unfinished {
            // The base Entrance returns false for CanBarricade, so only subclasses that override
            // it appear here.
            get { return _entrances.Where(e => e.CanBarricade).ToHashSet(); }
        }

        public HashSet<Entrance> Finished {
            get { return _entrances.Where(e => !e.CanBarricade).ToHashSet(); }
        }

        public HashSet<ExternalEntrance> OuterEntrances {
            get { return _entrances.Where(e => e is ExternalEntrance).Cast<ExternalEntrance>().ToHashSet(); }
        }

        public HashSet<Outerdoor> Outerdoors {
            get { return _entrances.Where(e => e is Outerdoor).Cast<Outerdoor>().ToHashSet(); }
        }

        public HashSet<Window> Windows {
            get { return _entrances.Where(e => e is Window).Cast<Window>().ToHashSet(); }
        }

        public HashSet<ExternalEntrance> VulnerableOuterEntrances {
            get {
                // Keeps outer entrances with strength below 50, the FORTIFIED minimum.
                return OuterEntrances.Where(o => o.StrengthPercentOfFortify < 1f).OrderBy(o => o.StrengthPercentOfFortify).ToHashSet();
            }
        }

        public HashSet<Innerdoor> Innerdoors {
            get { return _entrances.Where(e => e is Innerdoor).Cast<Innerdoor>().ToHashSet(); }
        }

        public EntranceData(Location location) {
            Location = location;
        }

        public void SetAllToSecurityLevel(Entrance.Statuses status) {
            // Only outer entrances change; inner doors keep their strength.
            OuterEntrances.ToList().ForEach(x => x.SetToStrength(status));
        }

        /// <summary>
        ///     Returns the room the given point is in, or null if the point is not in any room.
        /// </summary>
        public Partition ContainsPoint(Vector3 p) {
            // Truncates x and y to ints and ignores z. The direct cast throws if the matching
            // child is not a Partition.
            return (Partition) Location.Hierarchy.Children.FirstOrDefault(c => c.Spatial.PointInside((int) p.x, (int) p.y));
        }

        public void AddEntrance(Partition p1, Partition p2) {
            if (!p1.Spatial.AdjacentTo(p2.Spatial))
	            throw new Exception("Can't add entrance between " + p1.Spatial + " and " + p2.Spatial + ": not adjacent");

            if (p1.Spatial.X2 != p2.Spatial.X1 && p1.Spatial.X1 != p2.Spatial.X2 && p1.Spatial.Y2 != p2.Spatial.Y1 && p1.Spatial.Y1 != p2.Spatial.Y2)
	            throw new Exception("Found two adjacent rooms, but can't find edge for some reason");
        }


        public bool TryAddCentrelinePortals(Partition p1, List<Partition> candidates, bool output = false, float windowChance = .5f) {
            var output2 = new StringBuilder();
            output2.AppendLine("Finding door candidate for " + p1.Template.Name);
            var hasDoor = false;

            foreach (Partition room2 in candidates.Where(room2 => room2 != p1)) {
                // For a room facing outdoors, a random draw above windowChance skips the
                // candidate. With 0.5, about half of such candidates get no portal.
                if (windowChance < 1f && p1.IsRoom && room2.IsOutdoor && Rng.Range(0f, 1f) > windowChance)
                    continue;
                // Each side pairs a cell just inside p1 with the cell just outside it on p1's
                // centreline. For example, with X=4, X2=10, Y=2, Y2=6 and centre (7,4), the
                // outside test cells are (3,4), (10,4), (7,6) and (7,1).
                var l1 = new Point((int) Math.Floor(p1.Spatial.X), (int) Math.Floor(p1.Spatial.GetCentre().y));
                var l2 = new Point((int) Math.Floor(p1.Spatial.X - 1), (int) Math.Floor(p1.Spatial.GetCentre().y));
                if (room2.Spatial.PointInside(l2)) {
                    AddPortalAndRegisterConnection(p1, room2, l1.ToVector3(), l2.ToVector3());
                    output2.AppendLine(p1.Spatial + " <-> " + room2.Spatial + " - added W " + l1 + " - " + l2);
                    hasDoor = true;
                }

                var l3 = new Point((int) Math.Floor(p1.Spatial.X2 - 1), (int) Math.Floor(p1.Spatial.GetCentre().y));
                var l4 = new Point((int) Math.Floor(p1.Spatial.X2), (int) Math.Floor(p1.Spatial.GetCentre().y));
                if (room2.Spatial.PointInside(l4)) {
                    output2.AppendLine(p1.Spatial + " <-> " + room2.Spatial + " - added E " + l3 + " - " + l4);
                    AddPortalAndRegisterConnection(p1, room2, l3.ToVector3(), l4.ToVector3());
                    hasDoor = true;
                }

                var l5 = new Point((int) Math.Floor(p1.Spatial.GetCentre().x), (int) Math.Floor(p1.Spatial.Y2 - 1));
                var l6 = new Point((int) Math.Floor(p1.Spatial.GetCentre().x), (int) Math.Floor(p1.Spatial.Y2));
                if (room2.Spatial.PointInside(l6)) {
                    output2.AppendLine(p1.Spatial + " <-> " + room2.Spatial + " - added N " + l5 + " - " + l6);
                    AddPortalAndRegisterConnection(p1, room2, l5.ToVector3(), l6.ToVector3());
                    hasDoor = true;
                }

                var l7 = new Point((int) Math.Floor(p1.Spatial.GetCentre().x), (int) Math.Floor(p1.Spatial.Y));
                var l8 = new Point((int) Math.Floor(p1.Spatial.GetCentre().x), (int) Math.Floor(p1.Spatial.Y - 1));
                // Unlike the other three sides, a miss here skips straight to the next candidate.
                // A candidate can match on several sides and get several portals.
                if (!room2.Spatial.PointInside(l8)) continue;

                output2.AppendLine(p1.Spatial + " <-> " + room2.Spatial + " - added S " + l7 + " - " + l8);
                AddPortalAndRegisterConnection(p1, room2, l7.ToVector3(), l8.ToVector3());
                hasDoor = true;
            }

            if (output) {
                Debugging.Log(output2);
            }

            return hasDoor;
        }

        public void AddPortalOnCommonBoundary(Partition p1, Partition p2) {
            if (!p1.Spatial.AdjacentTo(p2.Spatial)) {
                throw new Exception("Can't add common border portal - partitions are not adjacent: " + p1.Spatial + " -| |- " + p2.Spatial);
            }

            // The centreline attempt comes first. Only when it left no connection does the code
            // fall back to scanning the shared edge.
            TryAddCentrelinePortals(p1, new List<Partition> {p2}, false, 0.5f);
            if (p1.Hierarchy.Connections.Contains(p2)) {
                return;
            }

            BoxSpatial.Adjacencies adjacency = BoxSpatial.GetAdjacency(p1.Spatial, p2.Spatial);

            if (adjacency == BoxSpatial.Adjacencies.NONE)
                throw new Exception("Can't add common boundary - adjacency if flagged, but common edge is NONE");

			// Swaps the pair so that PlaceAlongEdge only has to handle north and east adjacency;
			// in these cases p2 becomes the first room.
			if (adjacency == BoxSpatial.Adjacencies.IS_WEST_OF)
				PlaceAlongEdge(p2, BoxSpatial.Adjacencies.IS_EAST_OF, p1);
			else if (adjacency == BoxSpatial.Adjacencies.IS_SOUTH_OF)
				PlaceAlongEdge(p2, BoxSpatial.Adjacencies.IS_NORTH_OF, p1);
			else
				PlaceAlongEdge(p1, adjacency, p2);
        }

        private void PlaceAlongEdge(Partition p1, BoxSpatial.Adjacencies p1Adjaceny, Partition p2) {
            switch (p1Adjaceny) {
                case BoxSpatial.Adjacencies.IS_NORTH_OF: {
                    // Walks whichever edge is reachable cell by cell. The first cell whose
                    // neighbour one step south lies in the other box gets the portal, and the
                    // method returns at once.
                    if (p1.Spatial.X1 < p2.Spatial.X2) {
                        for (float i = p1.Spatial.X1, max = p1.Spatial.X2; i < max; i++) {
                            var p = new Point(i, (int) Math.Floor(p1.Spatial.Y1));
                            var p_adj = new Point(i, (int) Math.Floor(p1.Spatial.Y1 - 1));

                            if (!p2.Spatial.PointInside(p_adj)) continue;

                            AddPortalAndRegisterConnection(p1, p2, p.ToVector3(), p_adj.ToVector3());
                            return;
                        }
                    } else {
                        for (float i = p2.Spatial.X1, max = p2.Spatial.X2; i < max; i++) {
                            var p = new Point(i, (int) Math.Floor(p2.Spatial.Y2));
                            var p_adj = new Point(i, (int) Math.Floor(p2.Spatial.Y2 + 1));

                            if (!p1.Spatial.PointInside(p_adj)) continue;

                            AddPortalAndRegisterConnection(p1, p2, p.ToVector3(), p_adj.ToVector3());
                            return;
                        }
                    }
                    break;
                }
                case BoxSpatial.Adjacencies.IS_EAST_OF: {
                    // Same scan along the vertical shared edge, testing the cell one step west of
                    // p1 or one step east of p2.
                    if (p1.Spatial.Y1 < p2.Spatial.Y2) {
                        for (float i = p1.Spatial.Y1, max = p1.Spatial.Y2; i < max; i++) {
                            var p = new Point((int) Math.Floor(p1.Spatial.X1), i);
                            var p_adj = new Point((int) Math.Floor(p1.Spatial.X1 - 1), i);

                            if (!p2.Spatial.PointInside(p_adj)) continue;

                            AddPortalAndRegisterConnection(p1, p2, p.ToVector3(), p_adj.ToVector3());
                            return;
                        }
                    } else {
                        for (float i = p2.Spatial.Y1, max = p2.Spatial.Y2; i < max; i++) {
                            var p = new Point((int) Math.Floor(p2.Spatial.X2), i);
                            var p_adj = new Point((int) Math.Floor(p2.Spatial.X2 + 1), i);

                            if (!p1.Spatial.PointInside(p_adj)) continue;

                            AddPortalAndRegisterConnection(p1, p2, p.ToVector3(), p_adj.ToVector3());
                            return;
                        }
                    }
                    break;
                }
            }

            // Reached when no cell matched, or when the adjacency is neither north nor east.
            throw new Exception("Couldn't find point for portal where p1Adjacency is " + p1Adjaceny + "; " + p1.Spatial + " -| |- " + p2.Spatial);
        }


        public Entrance AddPortalAndRegisterConnection(Partition room1, Partition room2, Vector3 p1, Vector3 p2) {
            // Runs before the type check, so a pair that matches no entrance type still ends up
            // registered as connected.
            room1.Hierarchy.RegisterConnection(room2, true);

            Entrance e;

            // Corridor-to-outdoor gives an Outerdoor, room-to-outdoor a Window, and
            // indoor-to-indoor an Innerdoor. The pair may come in either order.
            if (room1.IsCorridor && room2.IsOutdoor || room2.IsCorridor && room1.IsOutdoor) {
                e = new Outerdoor(this, p1, p2);
            } else if (room1.IsRoom && room2.IsOutdoor || room2.IsRoom && room1.IsOutdoor) {
                e = new Window(this, p1, p2);
            } else if (room1.IsIndoor && room2.IsIndoor) {
                e = new Innerdoor(this, p1, p2);
            } else {
                throw new Exception("Couldn't create entrance between rooms");
            }

            _entrances.Add(e);
            return e;
        }

        public List<InternalEntrance> InnerEntrancesBetweenRooms(Partition r1, Partition r2) {
            // Matches inner doors in either orientation of the two rooms.
            return Innerdoors.Where(e => (e.RoomA == r1 && e.RoomB == r2) || (e.RoomB == r1 && e.RoomA == r2)).Distinct().Cast<InternalEntrance>().ToList();
        }

        public List<InternalEntrance> TrapsBetweenRooms(Partition r1, Partition r2) {
            return InnerEntrancesBetweenRooms(r1, r2).Where(e => e.Trap != null).ToList();
        }

        public bool IsFullyTrapped() {
            // Also true when the location has no inner doors at all.
            return !UntrappedEntrances().Any();
        }

        public List<InternalEntrance> UntrappedEntrances() {
            // Counts only inner doors. Outer doors and windows never appear here, even when they
            // have no trap.
            return Innerdoors.Where(e => e.Trap == null).Cast<InternalEntrance>().ToList();
        }

        public List<Entrance> TrappedEntrances() {
            // Unlike the untrapped list, this covers every entrance type.
            return Entrances.Where(e => e.Trap != null).Distinct().ToList();
        }
    }
}
