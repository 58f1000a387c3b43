namespace Dalrolin.Unity
{
    using UnityEngine;

    public static class SpecialEffectsManager
    {
        private static Mesh quadMesh;

        /// <summary>
        /// A shared unit quad, built once: 1 x 1 on the XY plane, centred on the origin and facing
        /// -Z, with UVs from (0, 0) at the bottom left to (1, 1) at the top right. Callers copy it
        /// before scaling it to their width and height.
        /// </summary>
        public static Mesh GetQuadMesh()
        {
            if (quadMesh == null)
            {
                quadMesh = new Mesh();
                quadMesh.name = "Quad";
                quadMesh.vertices = new[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f) };
                quadMesh.uv = new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) };
                quadMesh.normals = new[] { Vector3.back, Vector3.back, Vector3.back, Vector3.back };
                quadMesh.triangles = new[] { 0, 3, 1, 3, 0, 2 };
            }

            return quadMesh;
        }
    }
}
