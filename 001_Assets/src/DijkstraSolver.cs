/*
 * Finds a least-cost route between two nodes of a fixed node set with Dijkstra's algorithm, taking
 * neighbours and edge costs from callbacks. The constructor builds per-node distance and
 * predecessor tables once. Each GetShortestPath call resets those tables, runs the search from a
 * priority queue, then walks predecessors back from the end node. Every node the neighbour
 * callback returns must be in the constructor's collection, because the tables are indexed without
 * a presence check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrolin.Collections.Generic;

public class DijkstraSolver<T> where T : class
{
    private readonly T[] nodes;
    private Func<T, T, int> distanceFunction;
    private Func<T, IList<T>> neighbourFunction;
    private Dictionary<T, int> distancesCache;
    private Dictionary<T, T> previousCache;
    private PriorityQueue<T> queue;
    private HashSet<T> closed;
    private List<T> path;
    /// <summary>
    /// Holds default(T), the null reference, which marks a node that has no predecessor.
    /// </summary>
    private T @null;

    public DijkstraSolver(IList<T> nodeCollection, Func<T, IList<T>> getNeighbours, Func<T, T, int> getDistance)
    {
        this.nodes = nodeCollection.ToArray();
        this.distanceFunction = getDistance;
        this.neighbourFunction = getNeighbours;
        this.distancesCache = new Dictionary<T, int>(this.nodes.Length);
        this.previousCache = new Dictionary<T, T>(this.nodes.Length);

        for (var i = 0; i < this.nodes.Length; i++)
        {
            // Duplicate nodes in the collection make these Dictionary.Add calls throw.
            this.distancesCache.Add(this.nodes[i], int.MaxValue);
            this.previousCache.Add(this.nodes[i], default(T));
        }

        this.queue = new PriorityQueue<T>(this.nodes.Length);
        this.path = new List<T>(this.nodes.Length);
        this.closed = new HashSet<T>(this.nodes);
        this.@null = default(T);
    }

    private void ResetCaches()
    {
        for (var i = 0; i < this.nodes.Length; i++)
        {
            var node = this.nodes[i];
            this.distancesCache[node] = int.MaxValue;
            this.previousCache[node] = this.@null;
        }

        this.queue.Clear(false);
        this.closed.Clear();
        this.path.Clear();
    }

    /// <summary>
    /// Nodes in closedNodes count as already settled, so the route never passes through them; an
    /// unreachable end gives an empty array.
    /// </summary>
    public T[] GetShortestPath(T startNode, T endNode, IList<T> closedNodes = null)
    {
        ResetCaches();

        if (closedNodes != null)
        {
            this.closed.UnionWith(closedNodes);
        }

        T c = startNode;
        this.closed.Add(c);
        this.distancesCache[c] = 0;
        this.queue.Enqueue(c, 0);
        var isValid = false;
        while (this.queue.Count > 0)
        {
            c = this.queue.Dequeue();
            // T is only constrained to class, so the comparison with endNode below is by
            // reference.
            this.closed.Add(c);

            // The start is dequeued first, so a start equal to the end still succeeds.
            if (c == endNode)
            {
                isValid = true;
                break;
            }

            var n = this.neighbourFunction(c);

            for (var i = 0; i < n.Count; i++)
            {
                T p = n[i];
                if (this.closed.Contains(p))
                {
                    continue;
                }

                // The priority is the distance summed along the path walked to the neighbour.
                var d = this.distancesCache[c] + this.distanceFunction(c, p);
                // Only a strictly shorter distance updates a neighbour, so on a tie the first
                // predecessor found is kept.
                if (d < this.distancesCache[p])
                {
                    this.queue.Enqueue(p, d);
                    this.distancesCache[p] = d;
                    this.previousCache[p] = c;
                }
            }
        }

        if (!isValid)
        {
            return new T[0];
        }

        // The start node's predecessor is null, so the walk stops before adding it: for A to B to
        // C it collects C then B, and the start is left out of the result.
        c = endNode;

        while (!Equals(this.previousCache[c], this.@null))
        {
            this.path.Add(c);
            c = this.previousCache[c];
        }

        this.path.SlimReverse();
        return this.path.ToArray();
    }
}
