/*
 * Each event-system raycast of a canvas passes its pointer position to UIRaycasting.Raycast with
 * the canvas's registered graphics, then filters the returned hits and appends the ones left to
 * both the caller's list and the shared static list. The per-frame list, its frame number and the
 * hit buffer are static, so every instance of this raycaster writes to the same state.
 * Screen-space overlay canvases have no camera, so their hits keep a distance of zero.
 */
namespace Dalrolin.Unity.UserInterface
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    /// <summary>
    /// The raycaster of the interface canvases: finds the canvas's graphics under the pointer,
    /// front-most first, skipping graphics seen from behind. The hits of every such raycaster in
    /// the current frame are kept in <see cref="LastRaycastResults"/>, so scene raycasts can tell
    /// when an interface element covers what they hit.
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    public class DalrolinGraphicRaycaster : BaseRaycaster
    {
        /// <summary>
        /// When set, graphics turned away from the view are skipped in Raycast.
        /// </summary>
        [SerializeField]
        private bool ignoreReversedGraphics = true;

        /// <summary>
        /// Starts at -1 so that the first Raycast ever run clears the list.
        /// </summary>
        private static readonly List<RaycastResult> lastResults = new List<RaycastResult>();
        private static int lastResultsFrame = -1;
        /// <summary>
        /// Passed by ref to UIRaycasting.Raycast, which can hand back a different array; only the
        /// first count entries belong to the current call.
        /// </summary>
        private static UIRaycasting.RaycastGraphicCache[] graphicHits = new UIRaycasting.RaycastGraphicCache[0];

        private Canvas canvas;

        public static IList<RaycastResult> LastRaycastResults
        {
            get { return lastResults; }
        }

        private Canvas Canvas
        {
            get
            {
                if (canvas == null)
                {
                    canvas = GetComponent<Canvas>();
                }
                return canvas;
            }
        }

        /// <summary>
        /// Null means positions are taken as plain screen coordinates. A canvas that is neither
        /// overlay nor screen-space-camera and has no camera of its own uses Camera.main.
        /// </summary>
        public override Camera eventCamera
        {
            get
            {
                Canvas c = Canvas;
                if (c.renderMode == RenderMode.ScreenSpaceOverlay || (c.renderMode == RenderMode.ScreenSpaceCamera && c.worldCamera == null))
                {
                    return null;
                }
                return c.worldCamera != null ? c.worldCamera : Camera.main;
            }
        }

        public override int sortOrderPriority
        {
            // Only overlay canvases give their own sorting order; other render modes use the base
            // value.
            get { return Canvas.renderMode == RenderMode.ScreenSpaceOverlay ? Canvas.sortingOrder : base.sortOrderPriority; }
        }

        public override int renderOrderPriority
        {
            get { return Canvas.renderMode == RenderMode.ScreenSpaceOverlay ? Canvas.renderOrder : base.renderOrderPriority; }
        }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            // The first raycaster to run in a frame clears the list. For example, if two canvases
            // raycast in frame 10, the first clears it and then both append their hits.
            if (lastResultsFrame != Time.frameCount)
            {
                lastResults.Clear();
                lastResultsFrame = Time.frameCount;
            }

            Canvas c = Canvas;
            if (c == null)
            {
                return;
            }
            IList<Graphic> graphics = GraphicRegistry.GetGraphicsForCanvas(c);
            if (graphics.Count == 0)
            {
                return;
            }

            Camera camera = eventCamera;
            // With no camera the default ray is never used, because distance stays zero.
            Ray ray = camera != null ? camera.ScreenPointToRay(eventData.position) : new Ray();
            int count;
            UIRaycasting.Raycast(c, camera, eventData.position, graphics, ref graphicHits, out count);

            // RaycastResult is a struct, so each Add stores a copy and this one value is reused.
            var result = new RaycastResult { module = this, sortingLayer = c.cachedSortingLayerValue, sortingOrder = c.sortingOrder };
            for (int i = 0; i < count; i++)
            {
                Transform graphicTransform = graphicHits[i].Graphic.transform;
                if (ignoreReversedGraphics)
                {
                    Vector3 viewForward = camera != null ? camera.transform.forward : Vector3.forward;
                    // A graphic facing the camera points the same way the view does, giving a dot
                    // of 1. Turned 180 degrees gives -1, and edge-on gives 0; both are skipped.
                    if (Vector3.Dot(viewForward, graphicTransform.forward) <= 0)
                    {
                        continue;
                    }
                }

                float distance = 0;
                if (camera != null && c.renderMode != RenderMode.ScreenSpaceOverlay)
                {
                    // Distance along the ray to the graphic's plane; graphics behind the camera
                    // are dropped.
                    Vector3 normal = graphicTransform.forward;
                    // Ray-plane intersection. With normal (0,0,1), the graphic at z = 5 and a ray
                    // from z = 0 along (0,0,1), the distance is 5.
                    distance = Vector3.Dot(normal, graphicTransform.position - ray.origin) / Vector3.Dot(normal, ray.direction);
                    if (distance < 0)
                    {
                        continue;
                    }
                }

                result.gameObject = graphicHits[i].Graphic.gameObject;
                result.distance = distance;
                result.index = resultAppendList.Count;
                result.depth = graphicHits[i].Depth;
                result.screenPosition = eventData.position;
                resultAppendList.Add(result);
                lastResults.Add(result);
            }
        }
    }
}
