using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UIRaycasting = Dalrolin.Unity.UserInterface.UIRaycasting;

namespace Dalrolin.Unity.UserInterface
{
    /// <summary>
    /// The virtual monitor raycaster class.
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    public class VirtualScreenRaycaster : BaseRaycaster
    {
        /// <summary>
        /// The blocking objects enumeration used by the virtual monitor raycaster system to determine what GUI blocking elements it should use during input events.
        /// </summary>
        /// <remarks>
        /// Blocking objects are objects that obstruct the ray from reaching the user interface in the way that it would otherwise visually appear in the virtual monitor. A good example of this would be
        /// a 3d mesh that obstructs a user's view of the virtual monitor. In this case, we want the raycasts to correspond correctly to user input events; if the user has clicked on the obstruction
        /// mesh, this should not trigger a GUI interaction response with the buttons beyond the mesh.
        /// </remarks>
        public enum BlockingObjects
        {
            /// <summary>
            /// Blocking objects will not be used in raycasts.
            /// </summary>
            None = 0,

            /// <summary>
            /// 2D blocking objects will be used in raycasts.
            /// </summary>
            TwoD = 1,

            /// <summary>
            /// 3D blocking objects will be used in raycasts.
            /// </summary>
            ThreeD = 2,

            /// <summary>
            /// 2D and 3D blocking objects will be used in raycasts.
            /// </summary>
            All = TwoD | ThreeD
        }

        /// <summary>
        /// An array used to store the results of Graphics raycasts.
        /// </summary>
        private static UIRaycasting.RaycastGraphicCache[] m_RaycastResults = new UIRaycasting.RaycastGraphicCache[0];

        /// <summary>
        /// A flag that controls whether the virtual monitor raycasts will ignore graphic elements that are directed away from the camera/monitor. Should be set to true when using a VR headset.
        /// </summary>
        [SerializeField]
        private bool m_IgnoreReversedGraphics = true;

        /// <summary>
        /// A value that indicates to the virtual monitor system what layers should be considered a blocking object during a raycast; that is, if a raycast hits a blocking object in a layer indicated by this value, then any raycast will continue from that point and not onto any graphics beyond it that would otherwise be hit by the ray.
        /// </summary>
        [SerializeField]
        protected LayerMask m_BlockingMask = kNoEventMaskSet;

        /// <summary>
        /// A mask value used to indicated 'no' layer filtering.
        /// </summary>
        protected const int kNoEventMaskSet = -1;

        /// <summary>
        /// A reference to a screen control instance referring to an actual in-game virtual screen.
        /// </summary>
        [SerializeField]
        private VirtualScreenWorldControl virtualScreenWorldControl;

        /// <summary>
        /// A setting that controls how blocking objects are to be considered for raycast results.
        /// </summary>
        [SerializeField]
        private BlockingObjects m_BlockingObjects = BlockingObjects.None;

        /// <summary>
        /// A cached reference to the raycaster's Unity Canvas instance.
        /// </summary>
        private Canvas m_Canvas;

        protected VirtualScreenRaycaster()
        {
        }

        /// <summary>
        /// Overrides the order of the virtual monitor raycaster based on the rendering settings on the attached Unity Canvas.
        /// </summary>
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

        /// <summary>
        /// Overrides the order of the virtual monitor raycaster based on the rendering settings the attached Unity Canvas.
        /// </summary>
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
        /// Gets a reference to the virtual screen instance. A virtual monitor raycaster requires a VirtualScreenWorldControl instance to work correctly. This instance is also available for setting dynamically at runtime.
        /// </summary>
        public VirtualScreenWorldControl VirtualScreen
        {
            get { return virtualScreenWorldControl; }
            set { virtualScreenWorldControl = value; }
        }

        /// <summary>
        /// Gets a flag value that controls whether raycasts will ignore graphic elements that are reverse oriented in 3D space from the camera; that is, they exist strictly on the opposite side of the camera, available through AR or VR. This flag can be changed at runtime.
        /// </summary>
        public bool ignoreReversedGraphics
        {
            get { return m_IgnoreReversedGraphics; }
            set { m_IgnoreReversedGraphics = value; }
        }

        /// <summary>
        /// Gets a value indicating what form of blocking objects this raycaster considers. Blocking objects are used to block the visible graphics of the virtual screen beyond the blocking object. A good example would be a 3D mesh that obstructs the user's view of the virtual screen; anything behind it won't be visible. This value controls what this virtual raycaster considers as blocking objects for raycasting.
        /// </summary>
        public BlockingObjects blockingObjects
        {
            get { return m_BlockingObjects; }
            set { m_BlockingObjects = value; }
        }

        /// <summary>
        /// Gets a reference to the canvas instance attached to the raycaster component.
        /// </summary>
        private Canvas canvas
        {
            get
            {
                // Unity's null comparison also treats a destroyed canvas as null, so a destroyed
                // reference is fetched again.
                if (m_Canvas != null)
                    return m_Canvas;

                m_Canvas = GetComponent<Canvas>();
                return m_Canvas;
            }
        }

        /// <summary>
        /// Virtual Screen Raycasts in the same manner that a Graphic Raycaster does, except with some minor differences.
        /// </summary>
        /// <param name="eventData">The canvas event data instance associated with the raycast operation.</param>
        /// <param name="resultAppendList">A list for capturing raycast results, that may possibly be directed to other code (and not necessarily internal use).</param>
        /// <remarks>
        /// The primary difference is that the raycast position is a 3D space point that needs to be obtained from the Screen instance, and the raycast needs to be projected into the rendering camera of the world space screen. The second notable difference is that at the end, dependent on the results, the screen control instance needs to be informed that input was detected in its space. This will block calls to virtual screen instances that are currently using their virtual screen point data.
        /// </remarks>
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            // No results are added while UserInterfaceManager reports a UI blocking raycast in
            // progress.
            if (UserInterfaceManager.IsPerformingUIBlockingRaycast)
                return;

            if (!isActiveAndEnabled)
                return;

            Canvas myCanvas = canvas;
            if (myCanvas == null)
                return;

            if (virtualScreenWorldControl == null)
                return;

            Camera rayCastingCamera = eventCamera;
            if (rayCastingCamera == null)
                return;

            IList<Graphic> graphicsForCanvas = GraphicRegistry.GetGraphicsForCanvas(myCanvas);
            if (graphicsForCanvas.Count == 0)
                return;

            // Obtain the virtual screen point, and check it to see if it needs to be discarded.
            Vector2 virtualPoint;
            // The control reports no valid point when its last mouse-over pass missed the screen
            // collider, or when the pointer has left the screen.
            if (!virtualScreenWorldControl.GetVirtualScreenPoint(out virtualPoint))
                return;

            // Store the true screen point. We'll use this for ray casting.
            Vector2 trueScreenPoint = virtualPoint;

            // We're going to use the virtual point to determine whether the raycast bounds are valid, so transform the coordinates. We then discard it if they are invalid according to the UI.
            virtualPoint = rayCastingCamera.ScreenToViewportPoint(virtualPoint);
            // Viewport units run from 0 to 1 across the virtual camera's view. A point such as
            // (1.2, 0.5) lies outside it and yields no results.
            if (virtualPoint.x < 0f || virtualPoint.x > 1f || virtualPoint.y < 0f || virtualPoint.y > 1f)
                return;

            // The following section is copied from the Graphic Raycaster. This captures graphical elements that may be obstructed by other 3D objects in space.
            float hitDistance = float.MaxValue;
            Ray ray = new Ray();
            if (rayCastingCamera != null)
                ray = rayCastingCamera.ScreenPointToRay(trueScreenPoint);

            // Overlay canvases have no depth, so blocking objects are not considered for them.
            if (myCanvas.renderMode != RenderMode.ScreenSpaceOverlay && blockingObjects != BlockingObjects.None)
            {
                // The clip range, far minus near, is the length of both blocking rays.
                float distanceToClipPlane = rayCastingCamera.farClipPlane - rayCastingCamera.nearClipPlane;

                if (blockingObjects == BlockingObjects.ThreeD || blockingObjects == BlockingObjects.All)
                {
                    RaycastHit hit;
                    if (Physics.Raycast(ray, out hit, distanceToClipPlane, m_BlockingMask))
                        hitDistance = hit.distance;
                }

                if (blockingObjects == BlockingObjects.TwoD || blockingObjects == BlockingObjects.All)
                {
                    RaycastHit2D hit = Physics2D.Raycast(ray.origin, ray.direction, distanceToClipPlane, m_BlockingMask);
                    if (hit.collider != null)
                        hitDistance = hit.fraction * distanceToClipPlane;
                }
            }

            int noOfRaycastResults;

            // m_RaycastResults is static, so every VirtualScreenRaycaster shares it. It is passed
            // by ref so the call can replace it, and only the first noOfRaycastResults entries
            // belong to this raycast.
            UIRaycasting.Raycast(myCanvas, rayCastingCamera, trueScreenPoint, graphicsForCanvas, ref m_RaycastResults, out noOfRaycastResults);

            bool isUIHit = false;

            // RaycastResult is a struct, so each Add copies the fields and this one value can be
            // reused for every graphic.
            RaycastResult result = new RaycastResult
            {
                module = this,
                sortingLayer = canvas.cachedSortingLayerValue,
                sortingOrder = canvas.sortingOrder
            };

            for (int index = 0; index < noOfRaycastResults; index++)
            {
                var uiRaycastResult = m_RaycastResults[index];
                var go = uiRaycastResult.Graphic.gameObject;
                bool appendGraphic = true;

                var graphicTransform = uiRaycastResult.Graphic.transform;
                if (ignoreReversedGraphics)
                {
                    Quaternion graphicWorldRotation = graphicTransform.rotation;
                    if (rayCastingCamera == null)
                    {
                        // If we have no event camera, and we're ignoring reversals, then make the assumption the the camera has the same foward as the canvas.
                        Vector3 graphicForward = graphicWorldRotation * Vector3.forward;
                        appendGraphic = Vector3.Dot(Vector3.forward, graphicForward) > 0;
                    }
                    else
                    {
                        Vector3 cameraForward = rayCastingCamera.transform.rotation * Vector3.forward;
                        Vector3 graphicForward = graphicWorldRotation * Vector3.forward;
                        // A positive dot product means the graphic faces the same way as the
                        // camera, as UI graphics are seen from behind their forward axis. A
                        // graphic at right angles to the camera gives 0 and is dropped as well.
                        appendGraphic = Vector3.Dot(cameraForward, graphicForward) > 0;
                    }
                }

                if (appendGraphic)
                {
                    // http://geomalgorithms.com/a06-_intersect-2.html
                    float distance = 0;

                    if (rayCastingCamera == null || myCanvas.renderMode == RenderMode.ScreenSpaceOverlay)
                    {
                        distance = 0;
                    }
                    else
                    {
                        Vector3 forward = graphicTransform.forward;
                        // Ray and plane intersection: the plane passes through the graphic's
                        // position with its forward axis as normal, and the result is the distance
                        // along the ray to that plane.
                        distance = Vector3.Dot(forward, graphicTransform.position - ray.origin) / Vector3.Dot(forward, ray.direction);

                        // Check to see if the go is behind the camera.
                        if (distance < 0)
                            continue;
                    }

                    // Graphics at or beyond the nearest blocking hit are dropped. With no blocker,
                    // hitDistance stays at float.MaxValue.
                    if (distance >= hitDistance)
                        continue;

                    result.gameObject = go;
                    result.distance = distance;
                    // The index is the position in the shared list, so it stays unique across
                    // every raycaster appending to it.
                    result.index = resultAppendList.Count;
                    result.depth = uiRaycastResult.Depth;
                    resultAppendList.Add(result);

                    isUIHit = true;
                }
            }

            // Inform the virtual screen, through the control, that it hit some UI elements. This disables usage of the virtual screen input parameters.
            if (isUIHit)
            {
                // This tells the world control that this raycaster reported UI graphics. Its next
                // mouse-over pass still stores the screen point but skips its own
                // UserInterfaceObject hover, and that pass then clears the flag.
                if (virtualScreenWorldControl != null)
                    virtualScreenWorldControl.BlockUserInterfaceObjectInputsThisFrame();
            }
        }

        /// <summary>
        /// Gets the camera instance to use for event triggering.
        /// </summary>
        public override Camera eventCamera
        {
            get
            {
                Canvas canvas = this.canvas;
                var renderMode = canvas.renderMode;
                // A null camera makes Raycast return before adding any results. Overlay canvases,
                // and screen space camera canvases without a world camera, therefore never report
                // hits here.
                if (renderMode == RenderMode.ScreenSpaceOverlay || (renderMode == RenderMode.ScreenSpaceCamera && canvas.worldCamera == null))
                    return null;

                // A world space canvas without a world camera falls back to the main camera.
                return canvas.worldCamera ?? Camera.main;
            }
        }
    }
}
