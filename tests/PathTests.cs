/*
 * Checks DijkstraSolver on a 3 x 3 grid of linked Node objects, with Manhattan distance as the
 * cost of a step. The result leaves out the start node and ends at the goal. Nodes passed as
 * closed are routed around, and the result is empty when they cut the goal off.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class PathTests
{
    public class Node
    {
        public int X, Y;
        public readonly List<Node> Links = new List<Node>();
        public override string ToString() { return X + "," + Y; }
    }

    // A 3 x 3 grid of road junctions, each linked to its four neighbours.
    private static Node[,] Grid()
    {
        var grid = new Node[3, 3];
        for (var x = 0; x < 3; x++)
            for (var y = 0; y < 3; y++)
                grid[x, y] = new Node { X = x, Y = y };
        // All 81 pairs are compared, so each corner gets two links, each edge middle three and the
        // centre four.
        foreach (var node in grid)
            foreach (var other in grid)
                if (System.Math.Abs(node.X - other.X) + System.Math.Abs(node.Y - other.Y) == 1)
                    node.Links.Add(other);
        return grid;
    }

    [Fact]
    public void ShortestPathGoesAroundClosedNodesAndIsEmptyWhenCutOff()
    {
        var grid = Grid();
        // The third argument is the step cost, which is 1 for every linked pair.
        var solver = new DijkstraSolver<Node>(grid.Cast<Node>().ToList(), n => n.Links,
            (a, b) => System.Math.Abs(a.X - b.X) + System.Math.Abs(a.Y - b.Y));

        var straight = solver.GetShortestPath(grid[0, 0], grid[2, 0]);
        // From (0, 0) to (2, 0) the result is just (1, 0) then (2, 0), without the start.
        Assert.Equal(new[] { grid[1, 0], grid[2, 0] }, straight);

        // With the middle column closed except at the top, the way leads over the top row.
        var detour = solver.GetShortestPath(grid[0, 0], grid[2, 0], new[] { grid[1, 0], grid[1, 1] });
        // With (1, 0) and (1, 1) closed, the only way across column 1 is (1, 2), along the top
        // row.
        Assert.Equal(grid[2, 0], detour.Last());
        Assert.Contains(grid[1, 2], detour);
        Assert.DoesNotContain(grid[1, 1], detour);

        // Closing all three nodes of column 1 leaves no way across.
        Assert.Empty(solver.GetShortestPath(grid[0, 0], grid[2, 0], new[] { grid[1, 0], grid[1, 1], grid[1, 2] }));
    }
}
