// Stand-in for UnityEngine.Physics2D, Collider2D and RaycastHit2D (engine 2D physics module):
// casts are tested for real against the enabled 2D colliders of active objects.
namespace UnityEngine
{
    public struct RaycastHit2D
    {
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        /// <summary>Share of the cast length at which the hit happened.</summary>
        public float fraction { get; set; }
        public Collider2D collider { get; set; }
    }

    /// <summary>A box in the object's x/y plane: offset and size in local units.</summary>
    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
        public Vector2 size { get; set; } = Vector2.one;
    }

    public static class Physics2D
    {
        /// <summary>The nearest 2D collider the segment from origin along direction (up to distance) enters.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = Physics.DefaultRaycastLayers)
        {
            var best = default(RaycastHit2D);
            var dir = direction.normalized;
            foreach (var col in Object.FindObjectsOfType<Collider2D>())
            {
                if (!col.enabled || !col.gameObject.activeInHierarchy || (layerMask & (1 << col.gameObject.layer)) == 0)
                    continue;
                Vector3 p = col.transform.position, s = col.transform.lossyScale;
                Vector2 centre = new Vector2(p.x + col.offset.x * s.x, p.y + col.offset.y * s.y);
                Vector2 half = new Vector2(Mathf.Abs(col.size.x * s.x), Mathf.Abs(col.size.y * s.y)) * 0.5f;
                float[] o = { origin.x, origin.y }, d = { dir.x, dir.y };
                float[] min = { centre.x - half.x, centre.y - half.y }, max = { centre.x + half.x, centre.y + half.y };
                float tNear = 0f, tFar = distance;
                int axis = -1;
                bool miss = false;
                for (int i = 0; i < 2 && !miss; i++)
                {
                    if (Mathf.Abs(d[i]) < 1e-12f) { miss = o[i] < min[i] || o[i] > max[i]; continue; }
                    float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
                    if (t1 > t2) { var t = t1; t1 = t2; t2 = t; }
                    if (t1 > tNear) { tNear = t1; axis = i; }
                    tFar = Mathf.Min(tFar, t2);
                    miss = tNear > tFar;
                }
                if (miss || (best.collider != null && tNear >= best.distance)) continue;
                var n = axis < 0 ? Vector2.zero : axis == 0 ? new Vector2(d[0] > 0f ? -1f : 1f, 0f) : new Vector2(0f, d[1] > 0f ? -1f : 1f);
                best = new RaycastHit2D
                {
                    point = origin + dir * tNear,
                    normal = n,
                    distance = tNear,
                    fraction = float.IsInfinity(distance) ? 0f : tNear / distance,
                    collider = col,
                };
            }
            return best;
        }
    }
}
