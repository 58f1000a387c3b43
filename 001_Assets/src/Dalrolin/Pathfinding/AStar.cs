namespace Dalrolin.Pathfinding
{
    using System;
    using System.Collections.Generic;
    using Dalrolin.Collections.Generic;
    using Dalrolin.Core;

    /// <summary>
    /// A* search over a grid of cells. CollisionGrid[x, y] is true where a cell can be walked;
    /// a query can block more cells with its obstructions. Steps go to the four neighbours, or the
    /// eight with diagonals (a diagonal costs 14 against 10 for a straight step, and may not cut a
    /// blocked corner).
    /// </summary>
    public class AStar
    {
        private const int StraightCost = 10;
        private const int DiagonalCost = 14;

        private static readonly Point[] Straight = { new Point(0, 1), new Point(1, 0), new Point(0, -1), new Point(-1, 0) };
        private static readonly Point[] Diagonal = { new Point(1, 1), new Point(1, -1), new Point(-1, -1), new Point(-1, 1) };

        public bool[,] CollisionGrid { get; set; }

        /// <summary>
        /// The cells of a shortest path from start to end, both included; empty when the end can't
        /// be reached, or either end is off the grid or blocked.
        /// </summary>
        public List<Point> CreatePath(Point start, Point end, bool diagonals = false, HashSet<Point> obstructions = null)
        {
            var path = new List<Point>();
            if (!IsWalkable(start, obstructions) || !IsWalkable(end, obstructions))
            {
                return path;
            }

            var cost = new Dictionary<Point, int> { { start, 0 } };
            var previous = new Dictionary<Point, Point>();
            var closed = new HashSet<Point>();
            var open = new PriorityQueue<Point>(CollisionGrid.Length);
            open.Enqueue(start, Heuristic(start, end, diagonals));

            while (open.Count > 0)
            {
                var current = open.Dequeue();
                if (current == end)
                {
                    for (var p = end; ; p = previous[p])
                    {
                        path.Insert(0, p);
                        if (p == start) break;
                    }
                    return path;
                }
                // A cell can be queued again with a lower cost; later copies are skipped.
                if (!closed.Add(current)) continue;

                foreach (var step in Neighbours(current, diagonals, obstructions))
                {
                    var next = new Point(current.X + step.X, current.Y + step.Y);
                    var nextCost = cost[current] + (step.X != 0 && step.Y != 0 ? DiagonalCost : StraightCost);
                    int known;
                    if (closed.Contains(next) || cost.TryGetValue(next, out known) && known <= nextCost) continue;

                    cost[next] = nextCost;
                    previous[next] = current;
                    open.Enqueue(next, nextCost + Heuristic(next, end, diagonals));
                }
            }
            return path;
        }

        private IEnumerable<Point> Neighbours(Point p, bool diagonals, HashSet<Point> obstructions)
        {
            foreach (var s in Straight)
            {
                if (IsWalkable(new Point(p.X + s.X, p.Y + s.Y), obstructions)) yield return s;
            }
            if (!diagonals) yield break;

            foreach (var d in Diagonal)
            {
                if (IsWalkable(new Point(p.X + d.X, p.Y + d.Y), obstructions) &&
                    IsWalkable(new Point(p.X + d.X, p.Y), obstructions) &&
                    IsWalkable(new Point(p.X, p.Y + d.Y), obstructions))
                {
                    yield return d;
                }
            }
        }

        private bool IsWalkable(Point p, HashSet<Point> obstructions)
        {
            if (p.X < 0 || p.Y < 0 || p.X >= CollisionGrid.GetLength(0) || p.Y >= CollisionGrid.GetLength(1)) return false;
            return CollisionGrid[p.X, p.Y] && (obstructions == null || !obstructions.Contains(p));
        }

        /// <summary>
        /// Never more than the true cost: Manhattan distance on four neighbours, octile on eight.
        /// </summary>
        private static int Heuristic(Point a, Point b, bool diagonals)
        {
            var dx = Math.Abs(a.X - b.X);
            var dy = Math.Abs(a.Y - b.Y);
            if (!diagonals) return StraightCost * (dx + dy);
            return StraightCost * Math.Max(dx, dy) + (DiagonalCost - StraightCost) * Math.Min(dx, dy);
        }
    }
}
