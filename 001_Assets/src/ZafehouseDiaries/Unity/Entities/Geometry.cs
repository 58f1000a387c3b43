using System.Collections.Generic;
using UnityEngine;

namespace ZafehouseDiaries.Unity.Entities
{
	/// <summary>
	/// Corners and edges of rectangles, for drawing borders around rooms and map cells.
	/// </summary>
	public static class Geometry
	{
		/// <summary>
		/// A straight line between two points.
		/// </summary>
		public struct Edge
		{
			public readonly Vector2 Vertex0;
			public readonly Vector2 Vertex1;

			public Edge(Vector2 vertex0, Vector2 vertex1)
			{
				Vertex0 = vertex0;
				Vertex1 = vertex1;
			}

			/// <summary>
			/// Takes two edges as equal when they join the same two points in either direction,
			/// so an edge shared by two cells is kept once.
			/// </summary>
			public sealed class IndiscriminateEdgeComparer : IEqualityComparer<Edge>
			{
				public static readonly IndiscriminateEdgeComparer Comparer = new IndiscriminateEdgeComparer();

				public bool Equals(Edge a, Edge b)
				{
					return (a.Vertex0 == b.Vertex0 && a.Vertex1 == b.Vertex1) || (a.Vertex0 == b.Vertex1 && a.Vertex1 == b.Vertex0);
				}

				public int GetHashCode(Edge edge)
				{
					// Symmetric in the two points, to match Equals.
					return edge.Vertex0.GetHashCode() ^ edge.Vertex1.GetHashCode();
				}
			}
		}

		/// <summary>
		/// The four corners, counter-clockwise from the minimum: (xMin, yMin), (xMax, yMin),
		/// (xMax, yMax), (xMin, yMax).
		/// </summary>
		public static Vector2[] Corners(Rect rect)
		{
			return new[]
			{
				new Vector2(rect.xMin, rect.yMin),
				new Vector2(rect.xMax, rect.yMin),
				new Vector2(rect.xMax, rect.yMax),
				new Vector2(rect.xMin, rect.yMax)
			};
		}

		/// <summary>
		/// The four edges joining the corners in order: 0 lies along yMin, 1 along xMax, 2 along
		/// yMax and 3 along xMin.
		/// </summary>
		public static Edge[] Edges(Rect rect)
		{
			var corners = Corners(rect);
			var edges = new Edge[4];

			for (int i = 0; i < 4; ++i)
			{
				edges[i] = new Edge(corners[i], corners[(i + 1) % 4]);
			}

			return edges;
		}
	}
}
