using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using Dalrolin.Unity;
using Dalrolin.Unity.UserInterface;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class MegaBookGraphicRaycasterDelegate : BaseRaycaster
    {
        protected const int kNoEventMaskSet = -1;
        public enum BlockingObjects
        {
            None = 0,
            TwoD = 1,
            ThreeD = 2,
            /// <summary>
            /// All (3) runs both the 3D and the 2D blocking checks.
            /// </summary>
            All = 3,
        }

        [SerializeField]
        private bool m_IgnoreReversedGraphics = true;

        [SerializeField]
        private BlockingObjects m_BlockingObjects = BlockingObjects.None;

        [SerializeField]
        protected LayerMask m_BlockingMask = kNoEventMaskSet;

        protected MegaBookGraphicRaycasterDelegate()
        { }

        private Canvas m_Canvas;

        private Canvas canvas
        {
            get
            {
                if (m_Canvas != null)
                    return m_Canvas;

                m_Canvas = GetComponent<Canvas>();
                return m_Canvas;
            }
        }

        public override int sortOrderPriority
        {
            get
            {
                // We need to return the sorting order here as distance will all be 0 for overlay.
                if (canvas.renderMode == RenderMode.ScreenSpaceOverlay)
                    return canvas.sortingOrder;

                return base.sortOrderPriority;
            }
        }

        public override int renderOrderPriority
        {
            get
            {
                // We need to return the sorting order here as distance will all be 0 for overlay.
                if (canvas.renderMode == RenderMode.ScreenSpaceOverlay)
                    return canvas.renderOrder;

                return base.renderOrderPriority;
            }
        }

        /// <summary>
        /// Is the raycast going to go through the graphics of the Canvas if the backface is in the way.
        /// By Default the Graphics are not pickable from the back.
        /// </summary>
        public bool ignoreReversedGraphics
        {
            get { return m_IgnoreReversedGraphics; }
            set { m_IgnoreReversedGraphics = value; }
        }

        /// <summary>
        /// Which objects will block objects on the Canvas.
        /// </summary>
        public BlockingObjects blockingObjects { get { return m_BlockingObjects; } set { m_BlockingObjects = value; } }

        private static Camera dummyCamera;

        public static Camera MegaBookRaycasterCamera
        {
            get
            {
                // If we don't have a dummy camera we create one. It is shared for the rest of the lifetime.
                if (dummyCamera == null)
                {
                    // Static, so all instances share it; it is rebuilt if destroyed. It stays
                    // disabled, so it never renders.
                    dummyCamera = new GameObject("Dummy Raycast Camera")
                    {
                        hideFlags = HideFlags.HideInHierarchy
                    }.AddComponent<Camera>();
                    // We don't want this camera to render.
                    dummyCamera.enabled = false;
                }

                return dummyCamera;
            }
        }

        public void GetRaycastingCamera(SerializableValueWrapper<Camera> cameraData)
        {
            cameraData.Value = MegaBookRaycasterCamera;
        }

        private Ray pageRaycast;
        private bool raycastAvailable;

        /// <summary>
        /// Only the latest ray given before a Raycast is used.
        /// </summary>
        public void UpdateRaycastData(Ray ray)
        {
            pageRaycast = ray;
            raycastAvailable = true;
        }

        /// <summary>
        /// Static buffer shared by all instances and passed by ref so it can be reassigned; only
        /// the first cachedResultCount entries are valid.
        /// </summary>
        static UIRaycasting.RaycastGraphicCache[] m_RaycastResults = { };

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            if(!raycastAvailable)
            {
                return;
            }

            // Cleared before any early return, so each UpdateRaycastData call feeds at most one
            // Raycast and a stale ray is never reused.
            raycastAvailable = false;

            Canvas c = canvas;
            if (c == null)
            {
                return;
            }

            // Get all of the graphics in the canvas. We then do some light math to determine if they have been hit.
            IList<Graphic> graphics = GraphicRegistry.GetGraphicsForCanvas(c);

            if (graphics.Count == 0)
                return;

            Camera eventCamera = MegaBookRaycasterCamera;

            // At the end our distance needs to match what we expect for non-world space
            Transform trans = eventCamera.transform;

            Vector2 pos;

            Ray ray = pageRaycast;
            // Placing the shared camera at the ray origin and aiming it along the ray lets
            // UIRaycasting test graphics in that camera's screen space.
            trans.position = ray.origin;
            trans.LookAt(ray.origin + ray.direction);

            pos = eventCamera.WorldToViewportPoint(ray.origin + ray.direction);

            // Check that we've hit the viewport. It's an easy way to display nothing when no page is hit.
            if (pos.x < 0 || pos.x > 1 || pos.y < 0 || pos.y > 1)
            {
                return;
            }

            // MaxValue means nothing blocks when blocking is off or no blocker is hit.
            float hitDistance = float.MaxValue;

            Vector3 vPos = eventCamera.ViewportToScreenPoint(pos);

            // Project 2d viewport positions to 3d world positions
            // Find the distance used for layer raycasting and for finding the correct RaycastResult.
            if (((c.renderMode != RenderMode.ScreenSpaceOverlay) && (blockingObjects != BlockingObjects.None)))
            {
                float distanceToClipPlane = eventCamera.farClipPlane - eventCamera.nearClipPlane;

                if (blockingObjects == BlockingObjects.ThreeD || blockingObjects == BlockingObjects.All)
                {
                    RaycastHit hit;
                    // The default mask of -1 sets every bit, so every layer blocks unless it is
                    // narrowed.
                    if (Physics.Raycast(ray, out hit, distanceToClipPlane, m_BlockingMask))
                    {
                        hitDistance = hit.distance;
                    }
                }

                // Do 2d hitscan based on the 3d hitscan by casting a ray forward
                if (blockingObjects == BlockingObjects.TwoD || blockingObjects == BlockingObjects.All)
                {
                    // When All is set and both casts hit, the 2D distance replaces the 3D one.
                    RaycastHit2D hit = Physics2D.Raycast(ray.origin, ray.direction, distanceToClipPlane, m_BlockingMask);

                    if (hit.collider != null)
                    {
                        // Fraction is the share of the cast length, e.g. 0.25 over 1000 gives 250.
                        hitDistance = hit.fraction * distanceToClipPlane;
                    }
                }
            }

            // Get the raycast
            int cachedResultCount;
            UIRaycasting.Raycast(c, eventCamera, vPos, graphics, ref m_RaycastResults, out cachedResultCount);

            // Write basic raycast result data
            var raycastResult = new RaycastResult();
            raycastResult.module = this;
            raycastResult.sortingLayer = c.cachedSortingLayerValue;
            raycastResult.sortingOrder = c.sortingOrder;

            // After LookAt this matches the ray direction.
            Vector3 forward = trans.rotation * Vector3.forward;
            for (int i = 0; i < cachedResultCount; i++)
            {
                UIRaycasting.RaycastGraphicCache hitResult = m_RaycastResults[i];
                var go = hitResult.Graphic.gameObject;

                // If we cannot hit anything, then we don't care about reversed normals.
                bool appendGraphic = true;
                if (ignoreReversedGraphics)
                {
                    // If we have no camera, use the default clip vector.
                    if (eventCamera == null)
                    {
                        Vector3 dir = go.transform.rotation * Vector3.forward;
                        appendGraphic = Vector3.Dot(Vector3.forward, dir) > 0;
                    }
                    else
                    {
                        // Otherwise we need to use the camera direction.
                        Vector3 dir = go.transform.rotation * Vector3.forward;
                        // Keeps a graphic only when it faces the same way as the ray; edge-on (a
                        // dot of 0) is dropped.
                        appendGraphic = Vector3.Dot(forward, dir) > 0;
                    }
                }

                if (appendGraphic)
                {
                    float distance = 0;
                    if (eventCamera != null && c.renderMode != RenderMode.ScreenSpaceOverlay)
                    {
                        Transform trans2 = go.transform;
                        Vector3 transForward = go.transform.forward;
                        // Distance along the ray to the graphic's plane, e.g. a plane 5 ahead with
                        // a unit ray along its normal gives 5.
                        distance = Vector3.Dot(transForward, trans2.position - ray.origin) / Vector3.Dot(transForward, ray.direction);

                        // Check to see if the go is behind the camera.
                        if (distance < 0)
                            continue;
                    }

                    // A graphic exactly at the blocker distance counts as blocked.
                    if (distance >= hitDistance)
                        continue;

                    raycastResult.gameObject = go;
                    raycastResult.distance = distance;
                    // Index is the position in the shared list, so order across raycasters is
                    // kept.
                    raycastResult.index = resultAppendList.Count;
                    raycastResult.depth = hitResult.Depth;
                    resultAppendList.Add(raycastResult);
                }
            }
        }

        public override Camera eventCamera
        {
            get
            {
                Canvas c = canvas;
                // Returns null for overlay, or for camera mode without a camera; otherwise the
                // canvas camera, falling back to Camera.main.
                if (c.renderMode == RenderMode.ScreenSpaceOverlay || (c.renderMode == RenderMode.ScreenSpaceCamera && c.worldCamera == null))
                    return null;

                return c.worldCamera ?? Camera.main;
            }
        }
    }
}
