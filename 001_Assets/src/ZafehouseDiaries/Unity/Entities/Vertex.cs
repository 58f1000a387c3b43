using UnityEngine;

namespace ZafehouseDiaries.Unity.Entities
{
	/// <summary>
	/// A point on a surface with the surface's normal there, e.g. a token slot on the curved map
	/// screen.
	/// </summary>
	public struct Vertex
	{
		/// <summary>
		/// No point: zero position and normal.
		/// </summary>
		public static readonly Vertex Empty = new Vertex(Vector3.zero, Vector3.zero);

		public readonly Vector3 Position;
		public readonly Vector3 Normal;

		public Vertex(Vector3 position, Vector3 normal)
		{
			Position = position;
			Normal = normal;
		}
	}
}
