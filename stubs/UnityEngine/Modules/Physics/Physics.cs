// Stand-in for UnityEngine.Physics, Collider, BoxCollider, MeshCollider, Rigidbody and RaycastHit
// (engine physics module): ray casts are tested for real against the enabled colliders of
// active objects; there is no simulation.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        /// <summary>UV at the hit point; only mesh colliders give one.</summary>
        public Vector2 textureCoord { get; set; }
        public Collider collider { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        /// <summary>The nearest hit along the ray within maxDistance on the masked layers.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default(RaycastHit);
            bool found = false;
            foreach (var col in Object.FindObjectsOfType<Collider>())
            {
                if (!col.enabled || !col.gameObject.activeInHierarchy || (layerMask & (1 << col.gameObject.layer)) == 0)
                    continue;
                RaycastHit hit;
                if (col.Raycast(ray, out hit, maxDistance) && (!found || hit.distance < hitInfo.distance))
                {
                    hitInfo = hit;
                    found = true;
                }
            }
            return found;
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

        /// <summary>World axis-aligned bounds.</summary>
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        /// <summary>Casts against this collider alone, ignoring other colliders.</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            Vector3 point, normal;
            Vector2 uv;
            var localOrigin = transform.InverseTransformPoint(ray.origin);
            var localDirection = transform.InverseTransformPoint(ray.origin + ray.direction) - localOrigin;
            if (!LocalRaycast(localOrigin, localDirection, out point, out normal, out uv))
                return false;
            var worldPoint = transform.TransformPoint(point);
            float distance = Vector3.Distance(ray.origin, worldPoint);
            if (distance > maxDistance)
                return false;
            hitInfo = new RaycastHit
            {
                point = worldPoint,
                normal = transform.TransformDirection(normal).normalized,
                distance = distance,
                textureCoord = uv,
                collider = this,
            };
            return true;
        }

        /// <summary>Hit in local space, ray direction in local space (any length).</summary>
        internal virtual bool LocalRaycast(Vector3 origin, Vector3 direction, out Vector3 point, out Vector3 normal, out Vector2 uv)
        {
            point = normal = Vector3.zero;
            uv = Vector2.zero;
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds { get { return Renderer.TransformBounds(new Bounds(center, size), transform); } }

        /// <summary>Slab test against the local box; a ray starting inside does not hit.</summary>
        internal override bool LocalRaycast(Vector3 origin, Vector3 direction, out Vector3 point, out Vector3 normal, out Vector2 uv)
        {
            point = normal = Vector3.zero;
            uv = Vector2.zero;
            Vector3 lo = center - size * 0.5f, hi = center + size * 0.5f;
            float[] o = { origin.x, origin.y, origin.z }, d = { direction.x, direction.y, direction.z };
            float[] min = { lo.x, lo.y, lo.z }, max = { hi.x, hi.y, hi.z };
            float tNear = float.NegativeInfinity, tFar = float.PositiveInfinity;
            int axisNear = -1;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < min[i] || o[i] > max[i]) return false;
                    continue;
                }
                float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
                if (t1 > t2) { var t = t1; t1 = t2; t2 = t; }
                if (t1 > tNear) { tNear = t1; axisNear = i; }
                if (t2 < tFar) tFar = t2;
                if (tNear > tFar || tFar < 0f) return false;
            }
            if (tNear < 0f || axisNear < 0) return false;
            point = origin + direction * tNear;
            float side = d[axisNear] > 0f ? -1f : 1f;
            var n = new Vector3(axisNear == 0 ? side : 0f, axisNear == 1 ? side : 0f, axisNear == 2 ? side : 0f);
            normal = n;
            return true;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        public override Bounds bounds
        {
            get { return sharedMesh != null ? Renderer.TransformBounds(sharedMesh.bounds, transform) : base.bounds; }
        }

        /// <summary>Nearest front- or back-facing triangle hit, with its interpolated UV.</summary>
        internal override bool LocalRaycast(Vector3 origin, Vector3 direction, out Vector3 point, out Vector3 normal, out Vector2 uv)
        {
            point = normal = Vector3.zero;
            uv = Vector2.zero;
            if (sharedMesh == null) return false;
            var v = sharedMesh.vertices;
            var tris = sharedMesh.triangles;
            var uvs = sharedMesh.uv;
            float best = float.PositiveInfinity;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 a = v[tris[i]], b = v[tris[i + 1]], c = v[tris[i + 2]];
                Vector3 e1 = b - a, e2 = c - a;
                var p = Vector3.Cross(direction, e2);
                float det = Vector3.Dot(e1, p);
                // Back-facing triangles count as hits too, since only near-parallel ones
                // (determinant close to zero, either sign) are skipped. Unity's raycasts skip the
                // back faces of mesh colliders unless Physics.queriesHitBackfaces is set, so a ray
                // from inside a closed mesh hits here where it would miss in Unity.
                if (Mathf.Abs(det) < 1e-12f) continue;
                float inv = 1f / det;
                var s = origin - a;
                float bu = Vector3.Dot(s, p) * inv;
                if (bu < 0f || bu > 1f) continue;
                var q = Vector3.Cross(s, e1);
                float bv = Vector3.Dot(direction, q) * inv;
                if (bv < 0f || bu + bv > 1f) continue;
                float t = Vector3.Dot(e2, q) * inv;
                if (t < 0f || t >= best) continue;
                best = t;
                point = origin + direction * t;
                normal = Vector3.Cross(e1, e2).normalized;
                if (uvs.Length == v.Length)
                    uv = uvs[tris[i]] * (1f - bu - bv) + uvs[tris[i + 1]] * bu + uvs[tris[i + 2]] * bv;
            }
            return best < float.PositiveInfinity;
        }
    }

    /// <summary>Marks an object as a physics body; the stand-in runs no simulation.</summary>
    public sealed class Rigidbody : Component
    {
    }
}
