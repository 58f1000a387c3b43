// Stand-in for UnityEngine.Mesh (engine rendering module): keeps its vertex data and computes its
// bounds and normals.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Vector3[] m_Normals = new Vector3[0];
        Vector4[] m_Tangents = new Vector4[0];
        Vector2[] m_Uv = new Vector2[0];
        Vector2[] m_Uv2 = new Vector2[0];
        Color32[] m_Colors = new Color32[0];
        List<int[]> subMeshes = new List<int[]> { new int[0] };

        public Mesh() { name = string.Empty; }

        static T[] Copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }

        /// <summary>Setting the vertices recomputes the bounds, as the engine does.</summary>
        public Vector3[] vertices { get { return Copy(m_Vertices); } set { m_Vertices = Copy(value); RecalculateBounds(); } }
        public Vector3[] normals { get { return Copy(m_Normals); } set { m_Normals = Copy(value); } }
        public Vector4[] tangents { get { return Copy(m_Tangents); } set { m_Tangents = Copy(value); } }
        public Vector2[] uv { get { return Copy(m_Uv); } set { m_Uv = Copy(value); } }
        public Vector2[] uv2 { get { return Copy(m_Uv2); } set { m_Uv2 = Copy(value); } }
        /// <summary>Older name of uv2.</summary>
        public Vector2[] uv1 { get { return uv2; } set { uv2 = value; } }
        public Color32[] colors32 { get { return Copy(m_Colors); } set { m_Colors = Copy(value); } }

        public Color[] colors
        {
            get { return Array.ConvertAll(m_Colors, c => (Color)c); }
            set { m_Colors = value == null ? new Color32[0] : Array.ConvertAll(value, c => (Color32)c); }
        }

        public int vertexCount { get { return m_Vertices.Length; } }
        public Bounds bounds { get; set; }

        public int subMeshCount
        {
            get { return subMeshes.Count; }
            set
            {
                while (subMeshes.Count < value) subMeshes.Add(new int[0]);
                if (value >= 0 && subMeshes.Count > value) subMeshes.RemoveRange(value, subMeshes.Count - value);
            }
        }

        /// <summary>All sub-meshes' indices together.</summary>
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (var s in subMeshes) all.AddRange(s);
                return all.ToArray();
            }
            set
            {
                // The indices are stored as given, with no check that their count is a multiple of
                // three or that each index is within the vertex count, unlike Unity, which rejects
                // such an array with an error.
                subMeshes = new List<int[]> { Copy(value) };
            }
        }

        /// <summary>
        /// An out-of-range submesh index throws here from the list indexer, unlike Unity, which
        /// logs an error instead.
        /// </summary>
        public int[] GetTriangles(int submesh) { return Copy(subMeshes[submesh]); }

        public void Clear()
        {
            m_Vertices = new Vector3[0]; m_Normals = new Vector3[0]; m_Tangents = new Vector4[0];
            m_Uv = new Vector2[0]; m_Uv2 = new Vector2[0]; m_Colors = new Color32[0];
            subMeshes = new List<int[]> { new int[0] };
            bounds = new Bounds();
        }

        /// <summary>Reorders for the GPU cache in the engine; the data is left as it is here.</summary>
        public void Optimize() { }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { bounds = new Bounds(); return; }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (var v in m_Vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>Area-weighted face normals summed at each vertex.</summary>
        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            var tris = triangles;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                int a = tris[i], b = tris[i + 1], c = tris[i + 2];
                var face = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                n[a] += face; n[b] += face; n[c] += face;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }

        internal void CopyTo(Mesh target)
        {
            target.m_Vertices = Copy(m_Vertices); target.m_Normals = Copy(m_Normals); target.m_Tangents = Copy(m_Tangents);
            target.m_Uv = Copy(m_Uv); target.m_Uv2 = Copy(m_Uv2); target.m_Colors = Copy(m_Colors);
            target.subMeshes = subMeshes.ConvertAll(Copy);
            target.bounds = bounds;
        }
    }
}
