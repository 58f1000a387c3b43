/*
 * Stateless geometry helpers: ray-plane intersections, an arched path between two points, and
 * circle overlap and circle-segment tests.
 */
using UnityEngine;

public static class PhysicsUtilities
{
    public static readonly Plane WorldPlane = new Plane(Vector3.up, Vector3.zero);

    public static Vector3 GetWorldPlaneIntersection(Vector3 origin, Vector3 direction)
    {
        var ray = new Ray(origin, direction);
        var distance = 2048f;
        // Unity's Plane.Raycast returns false for parallel rays and planes behind the origin; both
        // fall back to the point 2048 units along direction.
        if (!WorldPlane.Raycast(ray, out distance)) distance = 2048f;

        return ray.GetPoint(distance);
    }
    
    public static bool GetPlaneIntersection(Ray ray, Vector3 planePosition, Vector3 planeNormal, out Vector3 hitPoint)
    {
        var distance = 2048f;
        
        Plane plane = new Plane(planeNormal, planePosition);
        var hit = plane.Raycast(ray, out distance);
        // hitPoint is set even on a miss, where Unity leaves distance at zero or negative, so it
        // only marks a hit when the return is true.
        hitPoint = ray.GetPoint(distance);
    
        return hit;
    }

    public static Vector3 GetWorldPlaneIntersection(Transform transform)
    {
        return GetWorldPlaneIntersection(transform.position, transform.forward);
    }

    /// <summary>
    /// t runs from 0 at start to 1 at end, and the arch sin(t*pi)*height peaks at t = 0.5. Level
    /// points arch straight up; otherwise the arch is perpendicular to the line, lying in its
    /// vertical plane and flipped when end is higher.
    /// </summary>
    public static Vector3 Parabola(Vector3 start, Vector3 end, float height, float t)
    {
        if (Mathf.Abs(start.y - end.y) < 0.1f)
        {
            var travelDirection = end - start;
            var result = start + t * travelDirection;
            result.y += Mathf.Sin(t * Mathf.PI) * height;
            return result;
        }

        //start and end are not level, gets more complicated
        var travelDirection1 = end - start;
        var levelDirection = end - new Vector3(start.x, end.y, start.z);
        var right = Vector3.Cross(Vector3.Cross(travelDirection1, levelDirection), travelDirection1);
        if (end.y > start.y) right = -right;
        return start + t * travelDirection1 + Mathf.Sin(t * Mathf.PI) * height * right.normalized;
    }
    
    public static bool Overlaps(Vector2 centre1, float radius1, Vector2 centre2, float radius2, float tolerance = 1f)
    {
        var distx = centre2.x - centre1.x;
        var disty = centre2.y - centre1.y;
        // tolerance scales only radius2, and touching circles do not count as overlapping.
        var radii = radius1 + radius2 * tolerance;
        return distx * distx + disty * disty < radii * radii;
    }
    
    private static Vector2 RightPerp(Vector2 v)
    {
        return new Vector2(v.y, -v.x);
    }

    public static bool LineCircleIntersects(Vector2 origin, float radius, Vector2 p0, Vector2 p1)
    {
        var d = origin - p0;
        var e = p1 - p0;

        var esq = e.SqrMagnitude();
        if (esq <= 0) return false;

        var dot = Vector2.Dot(d, e);
        var t = dot / esq;
        if (t < 0) t = 0;
        else if (t > 1) t = 1;

        var pt = p0 + t * e;
        var f = origin - pt;

        var distSq = f.SqrMagnitude();
        var r2 = radius * radius;
        // The closest point comes from projecting onto the segment with t clamped to 0..1. A
        // zero-length segment, or a centre exactly on the segment, returns false.
        if (distSq > 0 && distSq <= r2) return true;
        return false;
    }
}
