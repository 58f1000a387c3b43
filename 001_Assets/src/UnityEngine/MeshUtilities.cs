using System;

namespace UnityEngine
{
	/// <summary>
	/// Mesh helpers: shared vertex and index buffers for building meshes without allocating,
	/// copying and scaling meshes, and mapping a UV position back onto a mesh.
	/// </summary>
	public static class MeshUtilities
	{
		private static Vector3[] cachedVertices = new Vector3[0];
		private static Vector3[] cachedNormals = new Vector3[0];
		private static Vector2[] cachedUvs0 = new Vector2[0];
		private static Vector2[] cachedUvs1 = new Vector2[0];
		private static Vector4[] cachedTangents = new Vector4[0];
		private static Color32[] cachedColours = new Color32[0];
		private static int[] cachedTriangles = new int[0];

		private static int PowerOfTwoAtLeast(int value)
		{
			int size = 4;
			while (size < value)
				size <<= 1;
			return size;
		}

		/// <summary>
		/// Hands out the shared vertex buffers, grown to at least <paramref name="length"/>
		/// (in powers of two), and returns their length. The buffers are shared: their contents
		/// are only valid until the next call.
		/// </summary>
		public static int GetCachesForLength(int length, out Vector3[] vertices, out Vector3[] normals, out Vector2[] uvs0, out Vector2[] uvs1, out Vector4[] tangents, out Color32[] colors)
		{
			if (cachedVertices.Length < length)
			{
				int size = PowerOfTwoAtLeast(length);
				cachedVertices = new Vector3[size];
				cachedNormals = new Vector3[size];
				cachedUvs0 = new Vector2[size];
				cachedUvs1 = new Vector2[size];
				cachedTangents = new Vector4[size];
				cachedColours = new Color32[size];
			}
			vertices = cachedVertices;
			normals = cachedNormals;
			uvs0 = cachedUvs0;
			uvs1 = cachedUvs1;
			tangents = cachedTangents;
			colors = cachedColours;
			return cachedVertices.Length;
		}

		/// <summary>
		/// Hands out the shared index buffer, at least <paramref name="length"/> long and a whole
		/// number of quads (six indices each). Entries from <paramref name="length"/> on are zero,
		/// which makes the unused triangles degenerate.
		/// </summary>
		public static int[] GetTriangleCache(int length)
		{
			int quads = PowerOfTwoAtLeast((length + 5) / 6);
			if (cachedTriangles.Length < quads * 6)
				cachedTriangles = new int[quads * 6];
			else
				Array.Clear(cachedTriangles, length, cachedTriangles.Length - length);
			return cachedTriangles;
		}

		/// <summary>
		/// Replaces the destination's geometry with a copy of the source's.
		/// </summary>
		public static void CopyMesh(Mesh source, Mesh destination)
		{
			destination.Clear();
			destination.vertices = source.vertices;
			destination.normals = source.normals;
			destination.tangents = source.tangents;
			destination.colors = source.colors;
			destination.uv = source.uv;
			destination.uv1 = source.uv1;
			destination.triangles = source.triangles;
			destination.RecalculateBounds();
		}

		/// <summary>
		/// Scales the mesh's vertices about <paramref name="pivot"/> (the origin when null) and
		/// updates its bounds.
		/// </summary>
		public static void ScaleMesh(ref Mesh mesh, Vector3? pivot = null, Vector3 scale = default(Vector3))
		{
			Vector3 centre = pivot ?? Vector3.zero;
			Vector3[] vertices = mesh.vertices;
			for (int i = 0; i < vertices.Length; i++)
				vertices[i] = centre + Vector3.Scale(vertices[i] - centre, scale);
			mesh.vertices = vertices;
			mesh.RecalculateBounds();
		}

		/// <summary>
		/// Finds the triangle whose UVs contain <paramref name="uv"/> and gives the matching point
		/// on it, in the mesh's local space, with the triangle's normal. When no triangle contains
		/// the point both outputs are zero.
		/// </summary>
		public static void GetLocalPositionForUV(int[] triangles, Vector2[] uvs, Vector3[] vertices, Vector2 uv, out Vector3 localPosition, out Vector3 normal)
		{
			localPosition = Vector3.zero;
			normal = Vector3.zero;
			for (int i = 0; i + 2 < triangles.Length; i += 3)
			{
				int i0 = triangles[i], i1 = triangles[i + 1], i2 = triangles[i + 2];
				Vector2 a = uvs[i0], b = uvs[i1], c = uvs[i2];
				float area = (b.x - a.x) * (c.y - a.y) - (c.x - a.x) * (b.y - a.y);
				if (Mathf.Abs(area) < 1e-12f)
					continue;
				float w1 = ((uv.x - a.x) * (c.y - a.y) - (c.x - a.x) * (uv.y - a.y)) / area;
				float w2 = ((b.x - a.x) * (uv.y - a.y) - (uv.x - a.x) * (b.y - a.y)) / area;
				float w0 = 1f - w1 - w2;
				if (w0 < 0f || w1 < 0f || w2 < 0f)
					continue;
				Vector3 p0 = vertices[i0], p1 = vertices[i1], p2 = vertices[i2];
				localPosition = p0 * w0 + p1 * w1 + p2 * w2;
				normal = Vector3.Cross(p1 - p0, p2 - p0).normalized;
				return;
			}
		}
	}
}
