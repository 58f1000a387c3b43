/*
 * Helpers for Vectrosity lines: one parents lines under a single shared holder object, and the
 * other redraws a line in 3D only when forced or when its points differ from the snapshot kept in
 * the line's previousPoints3. That snapshot is refreshed whenever a change is detected, so
 * repeated calls with the same points skip drawing.
 */
using System;
using System.Linq;
using UnityEngine;
using Vectrosity;

public static class VectrosityExtensions
{
    private static GameObject vectrosityObjectHolder;
    private static Camera previousCamera;

    public static void AttachToVectorLineHolder(this VectorLine vectorLine)
    {
        // Unity's == null is also true once the holder has been destroyed, so a new holder is
        // created then.
        if (vectrosityObjectHolder == null)
        {
            vectrosityObjectHolder = new GameObject();
            vectrosityObjectHolder.name = "VectorLine Holder";
            vectrosityObjectHolder.transform.position = Vector3.zero;
            vectrosityObjectHolder.transform.rotation = Quaternion.identity;
        }

        // Lines that already have a parent keep it.
        if (vectorLine.vectorObject.transform.parent == null)
        {
            vectorLine.vectorObject.transform.parent = vectrosityObjectHolder.transform;
        }
    }

    public static void Draw3D(this VectorLine vectorLine, Camera fromCamera, bool forceDraw = false)
    {
        if (vectorLine == null)
        {
            throw new Exception("VectorLine is null!");
        }

        if (fromCamera == null)
        {
            throw new Exception("Camera is null!");
        }

        var update = true;

        // A forced draw skips the comparison and leaves the snapshot as it was.
        var draw = forceDraw;

        // With no snapshot, or one of a different length, the current points are copied and the
        // line is drawn.
        if (!draw)
        {
            if (vectorLine.previousPoints3 == null || vectorLine.previousPoints3.Length != vectorLine.points3.Length)
            {
                vectorLine.previousPoints3 = vectorLine.points3.ToArray();
                draw = true;
            }
        }

        if (!draw)
        {
            var isEqual = false;

            var points = vectorLine.points3;
            if (points.Length == vectorLine.previousPoints3.Length)
            {
                isEqual = true;

                for (var i = 0; i < points.Length; i++)
                {
                    if (points[i].x != vectorLine.previousPoints3[i].x
                        || points[i].y != vectorLine.previousPoints3[i].y
                        || points[i].z != vectorLine.previousPoints3[i].z)
                    {
                        // At the first differing point the whole snapshot is refreshed and the
                        // line is redrawn, and the loop stops there.
                        Array.Copy(points, vectorLine.previousPoints3, points.Length);
                        isEqual = false;
                        break;
                    }
                }
            }

            if (isEqual)
            {
                update = false;
            }
        }

        if (update)
        {
            if (vectorLine.renderCamera != fromCamera)
            {
                vectorLine.renderCamera = fromCamera;
            }

            vectorLine.Draw3D();
        }
    }
}
