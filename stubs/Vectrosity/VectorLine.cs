// Stand-in for Vectrosity (namespace Vectrosity): VectorLine in the customised form the game calls. A
// line keeps its points and settings on a "vector object" holding a MeshFilter and MeshRenderer; drawing
// builds the line's mesh (one quad per segment), which the engine stand-in does not render.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
    public enum LineType { Continuous, Discrete }

    public enum Joins { Fill, Weld, None }

    public class VectorLine
    {
        private readonly GameObject m_vectorObject;
        private readonly MeshFilter meshFilter;
        private readonly MeshRenderer meshRenderer;
        private readonly LineType lineType;
        private readonly Joins joins;
        private readonly float lineWidth;
        private Vector3[] m_points3;
        private Color color = Color.white;
        private bool addNormals, addTangents;

        /// <summary>The points as last drawn (kept by the game's draw helper to skip unchanged lines).</summary>
        public Vector3[] previousPoints3;
        public Camera renderCamera;
        public float textureScale;
        public bool continuousTexture;
        public float maxWeldDistance;

        public VectorLine(string name, Vector3[] points, Material material, float width, LineType lineType, Joins joins)
        {
            m_points3 = points;
            lineWidth = width;
            this.lineType = lineType;
            this.joins = joins;
            m_vectorObject = new GameObject(name);
            meshFilter = m_vectorObject.AddComponent<MeshFilter>();
            meshRenderer = m_vectorObject.AddComponent<MeshRenderer>();
            meshFilter.mesh = new Mesh { name = name };
            meshRenderer.sharedMaterial = material;
        }

        public Vector3[] points3
        {
            get { return m_points3; }
            set { m_points3 = value; }
        }

        public GameObject vectorObject => m_vectorObject;

        public Mesh mesh => meshFilter.mesh;

        public Material material
        {
            get { return meshRenderer.sharedMaterial; }
            set { meshRenderer.sharedMaterial = value; }
        }

        /// <summary>Shows or hides the line.</summary>
        public bool active
        {
            get { return meshRenderer.enabled; }
            set { meshRenderer.enabled = value; }
        }

        public int layer
        {
            get { return m_vectorObject.layer; }
            set { m_vectorObject.layer = value; }
        }

        public void SetColor(Color color)
        {
            this.color = color;
            var colours = new Color[mesh.vertexCount];
            for (int i = 0; i < colours.Length; i++)
                colours[i] = color;
            mesh.colors = colours;
        }

        /// <summary>Gives the line mesh normals from the next draw on.</summary>
        public void AddNormals()
        {
            addNormals = true;
        }

        /// <summary>Gives the line mesh tangents from the next draw on.</summary>
        public void AddTangents()
        {
            addTangents = true;
        }

        /// <summary>Builds the mesh facing the render camera, lineWidth wide.</summary>
        public void Draw3D()
        {
            Vector3 facing = renderCamera != null ? -renderCamera.transform.forward : -Vector3.forward;
            BuildMesh(facing, lineWidth, 0f);
        }

        /// <summary>Builds the mesh in the plane facing 'normal', 'width' wide, with the texture shifted by textureOffset.</summary>
        public void DrawFixed3D(Vector3 normal, float width, float textureOffset)
        {
            BuildMesh(normal, width, textureOffset);
        }

        public static void Destroy(ref VectorLine line)
        {
            if (line == null)
                return;
            Object.Destroy(line.m_vectorObject);
            line = null;
        }

        private void BuildMesh(Vector3 normal, float width, float textureOffset)
        {
            var vertices = new List<Vector3>();
            var uvs = new List<Vector2>();
            var triangles = new List<int>();
            int step = lineType == LineType.Discrete ? 2 : 1;
            float along = textureOffset;
            for (int i = 0; i + 1 < m_points3.Length; i += step)
            {
                Vector3 a = m_points3[i], b = m_points3[i + 1];
                Vector3 side = Vector3.Cross(b - a, normal).normalized * (width * 0.5f);
                float length = (b - a).magnitude;
                float u0 = continuousTexture ? along : textureOffset;
                float u1 = u0 + (textureScale > 0f && width > 0f ? length / (width * textureScale) : 1f);
                along = u1;
                int v = vertices.Count;
                vertices.Add(a - side); vertices.Add(a + side); vertices.Add(b + side); vertices.Add(b - side);
                uvs.Add(new Vector2(u0, 0f)); uvs.Add(new Vector2(u0, 1f)); uvs.Add(new Vector2(u1, 1f)); uvs.Add(new Vector2(u1, 0f));
                triangles.AddRange(new[] { v, v + 1, v + 2, v + 2, v + 3, v });
            }
            var m = mesh;
            m.Clear();
            m.vertices = vertices.ToArray();
            m.uv = uvs.ToArray();
            m.triangles = triangles.ToArray();
            if (addNormals)
                m.RecalculateNormals();
            if (addTangents)
            {
                var tangents = new Vector4[vertices.Count];
                for (int i = 0; i < tangents.Length; i += 4)
                {
                    Vector3 dir = (vertices[i + 3] - vertices[i]).normalized;
                    for (int k = 0; k < 4; k++)
                        tangents[i + k] = new Vector4(dir.x, dir.y, dir.z, 1f);
                }
                m.tangents = tangents;
            }
            SetColor(color);
        }
    }
}
