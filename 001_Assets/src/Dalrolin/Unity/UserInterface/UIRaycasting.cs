namespace Dalrolin.Unity.UserInterface
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Graphic hit testing shared by the custom raycasters: finds the raycast-target graphics of a
    /// canvas under a screen point, front-most (highest depth) first.
    /// </summary>
    public static class UIRaycasting
    {
        public struct RaycastGraphicCache
        {
            public Graphic Graphic;
            public int Depth;
        }

        private static readonly List<RaycastGraphicCache> hits = new List<RaycastGraphicCache>();

        /// <summary>
        /// Writes the hits into <paramref name="results"/>, growing it when needed, and their
        /// number into <paramref name="count"/>. Graphics that are not drawn (depth -1), not
        /// raycast targets, beyond the camera's far plane or that refuse the point are skipped.
        /// </summary>
        public static void Raycast(Canvas canvas, Camera eventCamera, Vector2 pointerPosition, IList<Graphic> graphics, ref RaycastGraphicCache[] results, out int count)
        {
            hits.Clear();
            for (int i = 0; i < graphics.Count; i++)
            {
                Graphic graphic = graphics[i];
                if (graphic == null || graphic.depth == -1 || !graphic.raycastTarget || !graphic.isActiveAndEnabled)
                {
                    continue;
                }
                if (!RectTransformUtility.RectangleContainsScreenPoint(graphic.rectTransform, pointerPosition, eventCamera))
                {
                    continue;
                }
                if (eventCamera != null && eventCamera.WorldToScreenPoint(graphic.rectTransform.position).z > eventCamera.farClipPlane)
                {
                    continue;
                }
                if (graphic.Raycast(pointerPosition, eventCamera))
                {
                    hits.Add(new RaycastGraphicCache { Graphic = graphic, Depth = graphic.depth });
                }
            }
            hits.Sort((a, b) => b.Depth.CompareTo(a.Depth));

            count = hits.Count;
            if (results == null || results.Length < count)
            {
                results = new RaycastGraphicCache[count];
            }
            hits.CopyTo(results);
            hits.Clear();
        }
    }
}
