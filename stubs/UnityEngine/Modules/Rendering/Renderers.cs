// Stand-in for UnityEngine.Renderer, MeshRenderer, SkinnedMeshRenderer, MeshFilter, Light and
// Skybox (engine rendering module): they keep their settings and draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

    public class Renderer : Component
    {
        Material[] shared = new Material[0];
        bool instanced;
        readonly MaterialPropertyBlock block = new MaterialPropertyBlock();

        public bool enabled { get; set; } = true;
        public bool castShadows { get; set; } = true;
        public bool receiveShadows { get; set; } = true;

        public Material sharedMaterial
        {
            get { return shared.Length > 0 ? shared[0] : null; }
            set { if (shared.Length == 0) shared = new Material[1]; shared[0] = value; instanced = false; }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])shared.Clone(); }
            set { shared = value == null ? new Material[0] : (Material[])value.Clone(); instanced = false; }
        }

        /// <summary>The renderer's own copies of its materials, made on first use as the engine does.</summary>
        public Material[] materials
        {
            get
            {
                if (!instanced)
                {
                    for (int i = 0; i < shared.Length; i++)
                        if (shared[i] != null)
                            shared[i] = new Material(shared[i]) { name = shared[i].name + " (Instance)" };
                    instanced = true;
                }
                return (Material[])shared.Clone();
            }
            set { sharedMaterials = value; instanced = true; }
        }

        public Material material
        {
            get { var m = materials; return m.Length > 0 ? m[0] : null; }
            set { sharedMaterial = value; instanced = true; }
        }

        /// <summary>World bounds of the drawn mesh.</summary>
        public Bounds bounds
        {
            get
            {
                var mesh = LocalMesh;
                return mesh != null ? TransformBounds(mesh.bounds, transform) : new Bounds(transform.position, Vector3.zero);
            }
        }

        internal virtual Mesh LocalMesh { get { return null; } }

        /// <summary>True when enabled on an active object and its bounds are inside the view of an enabled camera that draws its layer.</summary>
        public bool isVisible
        {
            get
            {
                if (!enabled || !gameObject.activeInHierarchy) return false;
                var b = bounds;
                foreach (var cam in Camera.allCameras)
                    if ((cam.cullingMask & (1 << gameObject.layer)) != 0 && InView(cam, b))
                        return true;
                return false;
            }
        }

        /// <summary>Outside only when all eight corners lie beyond the same side of the view volume.</summary>
        static bool InView(Camera cam, Bounds b)
        {
            int left = 0, right = 0, below = 0, above = 0, near = 0, far = 0;
            var e = b.extents;
            for (int i = 0; i < 8; i++)
            {
                var v = cam.WorldToViewportPoint(b.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z));
                if (v.z < cam.nearClipPlane) { near++; continue; }
                if (v.z > cam.farClipPlane) far++;
                if (v.x < 0f) left++;
                if (v.x > 1f) right++;
                if (v.y < 0f) below++;
                if (v.y > 1f) above++;
            }
            return near < 8 && far < 8 && left < 8 && right < 8 && below < 8 && above < 8;
        }

        internal static Bounds TransformBounds(Bounds local, Transform t)
        {
            var b = new Bounds(t.TransformPoint(local.center), Vector3.zero);
            var e = local.extents;
            for (int i = 0; i < 8; i++)
                b.Encapsulate(t.TransformPoint(local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
            return b;
        }

        /// <summary>Per-renderer values applied over the materials; null clears them.</summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties) { block.CopyFrom(properties); }

        public void GetPropertyBlock(MaterialPropertyBlock dest) { dest.CopyFrom(block); }
    }

    public class MeshRenderer : Renderer
    {
        internal override Mesh LocalMesh
        {
            get { var f = GetComponent<MeshFilter>(); return f != null ? f.sharedMesh : null; }
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }

        internal override Mesh LocalMesh { get { return sharedMesh; } }

        /// <summary>Snapshot of the mesh in its current pose: without bones, the shared mesh as it is.</summary>
        public void BakeMesh(Mesh mesh)
        {
            if (sharedMesh != null) sharedMesh.CopyTo(mesh);
            else mesh.Clear();
        }
    }

    public sealed class MeshFilter : Component
    {
        Mesh shared;
        bool instanced;

        public Mesh sharedMesh { get { return shared; } set { shared = value; instanced = false; } }

        /// <summary>The filter's own copy of its mesh, made on first use as the engine does.</summary>
        public Mesh mesh
        {
            get
            {
                if (!instanced && shared != null)
                {
                    var copy = new Mesh { name = shared.name + " Instance" };
                    shared.CopyTo(copy);
                    shared = copy;
                }
                instanced = true;
                return shared;
            }
            set { shared = value; instanced = true; }
        }
    }

    public sealed class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = new Color(1f, 0.96f, 0.84f, 1f);
        public float intensity = 1f;
        public float range = 10f;
        public LightShadows shadows = LightShadows.None;
        public Texture cookie;
    }

    public sealed class Skybox : Behaviour
    {
        public Material material;
    }
}
