/*
 * Draws a drag-selection rectangle on a plane defined by this object's transform and reports the
 * selected area as a world-space Bounds. Each frame, Update tracks a left-button drag and projects
 * the start and current mouse positions onto that plane. It reshapes a filled mesh and a
 * five-point VectorLine border, and raises OnSelectionDuring with the current bounds. On release
 * it raises OnSelection, where listeners add picked objects to a shared list, then
 * OnSelectionGroup with that list. If drawing becomes disallowed mid-drag, the drag is cancelled
 * without reporting a selection. Game-state and mission-map events move the plane and restore its
 * starting transform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrolin;
using Dalrolin.Core;
using Dalrolin.Unity;
using Dalrolin.Unity.GameStates;
using UnityEngine;
using Dalrolin.Unity.Entities;
using ZafehouseDiaries.Unity.Entities;
using UnityEngine.Events;
using ZafehouseDiaries.GameStates;
using Dalrolin.Unity.UserInterface;
using Vectrosity;

namespace ZafehouseDiaries.Unity.UserInterface
{
    public class SelectionRectangle : Singleton<SelectionRectangle>
    {
        [Serializable]
        public class SelectionRectangleEvent : UnityEvent<Bounds>
        {
        }

        [Serializable]
        public class SelectionCollectRectangleEvent : UnityEvent<Bounds, List<object>>
        {
        }

        [Serializable]
        public class SelectionGroupRectangleEvent : UnityEvent<List<object>>
        {
        }

        [Serializable]
        public class SelectionTryEvent : UnityEvent<TryBool>
        {
        }

        [SerializeField]
        private Camera renderCamera;
        [SerializeField]
        private Mesh rectangleMesh;
        [SerializeField]
        private Material rectangleMaterial;
        [SerializeField]
        private Color rectangleColour = Color.red.WithAlpha(0.5f);
        [SerializeField]
        private Color borderColour = Color.white;

        /// <summary>
        /// Working copy of the mesh vertices. The drag writes indices 0 to 3, so the mesh needs at
        /// least four vertices.
        /// </summary>
        private Vector3[] rectangleVertices;

        private VectorLine selectionBorder;
        private bool selectionActive, isMouseDown;
        private Vector3 lastPosition, startingPosition;
        private Rect lastSelectionRect;
        private MaterialPropertyBlock propertyBlock;
        /// <summary>
        /// Shared buffer that OnSelection listeners fill. It is cleared right after
        /// OnSelectionGroup, so listeners must not keep the reference.
        /// </summary>
        private List<object> allSelectedObjects = new List<object>();
        private Vector3 originalPosition;
        private Quaternion originalRotation;
        /// <summary>
        /// True for the frame after a drag ends. It blocks a new drag from starting on that frame.
        /// </summary>
        private bool selectionCooldown;

        private Bounds debugBounds;

        public static SelectionRectangleEvent OnSelectionDuring = new SelectionRectangleEvent();
        public static SelectionCollectRectangleEvent OnSelection = new SelectionCollectRectangleEvent();
        public static SelectionGroupRectangleEvent OnSelectionGroup = new SelectionGroupRectangleEvent();
        public static SelectionTryEvent OnTryDrawSelection = new SelectionTryEvent();

        /// <summary>
        /// Reads true between the frame a drag ends and this component's next Update, which clears
        /// the flag.
        /// </summary>
        public static bool WasSelectionDroppedThisFrame => Instance.selectionCooldown;

        /// <summary>
        /// Restores the transform recorded in Start, undoing the move made for the mission map.
        /// </summary>
        public static void ResetTransformData()
        {
            Instance.transform.position = Instance.originalPosition;
            Instance.transform.rotation = Instance.originalRotation;
        }

        void Start()
        {
            // Works on a copy of the mesh so that rewriting its vertices leaves the serialized
            // asset unchanged.
            rectangleMesh = Instantiate(rectangleMesh, false);
            rectangleMesh.name = "Selection Mesh";
            rectangleVertices = rectangleMesh.vertices;
            propertyBlock = new MaterialPropertyBlock();

            // Five points close the border back onto its first corner.
            selectionBorder = new VectorLine("Selection Border", new Vector3[5], rectangleMaterial, 1f, LineType.Continuous, Joins.Fill);
            selectionBorder.renderCamera = renderCamera;
            selectionBorder.layer = gameObject.layer;
            selectionBorder.SetColor(borderColour);
            originalPosition = transform.position;
            originalRotation = transform.rotation;
            GameStateManager.OnGameStateDeactivation += GameStateManager_OnGameStateDeactivation;
            MissionPlanningMapWorldControl.OnPostMissionMapPositionChange.AddListener(OnPostMissionMapChanged);
            ShowRectangle();
        }

        private void GameStateManager_OnGameStateDeactivation(GameState gameState)
        {
            if (gameState is MissionPlanningWorldGameState)
            {
                ResetTransformData();
            }
        }

        /// <summary>
        /// On reaching the Planning position, the selection plane sits 0.025 units above the map
        /// controller, so mouse rays are projected just over the map.
        /// </summary>
        private void OnPostMissionMapChanged(MissionPlanningMapWorldControl.MissionMapPositions position)
        {
            if (position == MissionPlanningMapWorldControl.MissionMapPositions.Planning)
            {
                var mapController = Dalrolin.Unity.UserInterface.UserInterfaceManager.Controller<MissionPlanningMapWorldControl>.Instance;
                Instance.transform.position = mapController.transform.position + (Vector3.up * 0.025f);
            }
        }

        void Update()
        {
            PerformSelectionRectangleUpdate();
        }

        private bool CanDrawSelectionRectangle()
        {
            if (!GameStateManager.IsGameStateActive<MapWorldGameState, OrderDetailWorldGameState, ItemDetailWorldGameState, MissionPlanningWorldGameState>())
                return false;

            if (TransitionManager.AreTransitionsRunning)
                return false;

            // Drawing is refused when the TryBool check over OnTryDrawSelection's listeners fails.
            if (TryBool.Fails(OnTryDrawSelection.Invoke))
                return false;

            return true;
        }

        /// <summary>
        /// A drag cannot start while any agent token's interface reports it is animating.
        /// </summary>
        private bool AreTokensAnimating =>
            GameEntityManager.GetEntitiesOfType<AgentTokenGameEntity>().Any(x => x.UserInterface.IsTokenAnimating);

        private void PerformSelectionRectangleUpdate()
        {
            if (!selectionActive)
                return;
            
            // A drag starts only on a fresh left press, when no drag is in progress, not on the
            // release-cooldown frame, with no token animating, and when CanDrawSelectionRectangle
            // allows it.
            if (!isMouseDown && Input.GetMouseButtonDown(0) && !selectionCooldown && !AreTokensAnimating && CanDrawSelectionRectangle())
            {
                isMouseDown = true;
                startingPosition = Input.mousePosition;
                // Offsetting by one unit makes the first frame pass the movement check below, so
                // the shapes are built immediately.
                lastPosition = startingPosition + Vector3.one;
            }
            
            if (isMouseDown)
            {
                var newMousePos = Input.mousePosition;
                var rectTransform = gameObject.transform;
                var rectPosition = rectTransform.position;
                var rectUpVector = rectTransform.up;

                // Shapes are rebuilt only when the mouse has moved. The fill is still drawn every
                // frame, because Graphics.DrawMesh renders for a single frame.
                if (Vector3.Distance(newMousePos, lastPosition) > 0.0001f)
                {
                    var angledPlaneStart = Vector3.zero;
                    var angledPlaneEnd = Vector3.zero;

                    // Both the drag start and the current mouse position are cast as camera rays
                    // onto the plane through this transform's position, with its up vector as the
                    // normal.
                    PhysicsUtilities.GetPlaneIntersection(renderCamera.ScreenPointToRay(startingPosition), rectPosition, rectUpVector, out angledPlaneStart);
                    PhysicsUtilities.GetPlaneIntersection(renderCamera.ScreenPointToRay(newMousePos), rectPosition, rectUpVector, out angledPlaneEnd);

                    var startRayPosition = rectTransform.InverseTransformPoint(angledPlaneStart);
                    var endRayPosition = rectTransform.InverseTransformPoint(angledPlaneEnd);

                    // The rectangle is kept in the plane's local X/Z, stored as Rect x/y. The
                    // starting corner goes in as min and the current corner as max, and the signs
                    // are sorted out below.
                    lastSelectionRect.xMin = startRayPosition.x;
                    lastSelectionRect.yMin = startRayPosition.z;

                    lastSelectionRect.xMax = endRayPosition.x;
                    lastSelectionRect.yMax = endRayPosition.z;

                    // After these swaps, xMin is never more than xMax, and yMin is never less than
                    // yMax. For example, a start of (1,2) and an end of (3,5) gives x from 1 to 3,
                    // with yMin 5 and yMax 2.
                    if (lastSelectionRect.width < 0f)
                    {
                        var currentXMinimum = lastSelectionRect.xMin;
                        lastSelectionRect.xMin = lastSelectionRect.xMax;
                        lastSelectionRect.xMax = currentXMinimum;
                    }

                    if (lastSelectionRect.height > 0f)
                    {
                        var currentYMinimum = lastSelectionRect.yMin;
                        lastSelectionRect.yMin = lastSelectionRect.yMax;
                        lastSelectionRect.yMax = currentYMinimum;
                    }

                    rectangleVertices[0] = new Vector3(lastSelectionRect.xMin, lastSelectionRect.yMax, 0.0f);
                    rectangleVertices[1] = new Vector3(lastSelectionRect.xMax, lastSelectionRect.yMin, 0.0f);
                    rectangleVertices[2] = new Vector3(lastSelectionRect.xMax, lastSelectionRect.yMax, 0.0f);
                    rectangleVertices[3] = new Vector3(lastSelectionRect.xMin, lastSelectionRect.yMin, 0.0f);
                    
                    // We are not modifying the tris. The indices of the vertices in the tris array should be the same even with a changed array.
                    rectangleMesh.vertices = rectangleVertices;

                    selectionBorder.active = true;
                    selectionBorder.points3[0] = angledPlaneStart;
                    selectionBorder.points3[1] = new Vector3(angledPlaneEnd.x, angledPlaneStart.y, angledPlaneStart.z);
                    selectionBorder.points3[2] = angledPlaneEnd;
                    selectionBorder.points3[3] = new Vector3(angledPlaneStart.x, angledPlaneEnd.y, angledPlaneEnd.z);
                    selectionBorder.points3[4] = angledPlaneStart;

                    selectionBorder.DrawFixed3D(rectUpVector, 0.002f , 1f);
                   
                    lastPosition = newMousePos;
                }

                // The fill mesh is drawn at the plane's position, turned 90 degrees about X so the
                // mesh's Y axis lies along world Z, and tinted through the property block.
                propertyBlock.Clear();
                propertyBlock.SetColor("_Color", rectangleColour);

                Graphics.DrawMesh(rectangleMesh, rectPosition, Quaternion.Euler(90f, 0f, 0f), rectangleMaterial, gameObject.layer, renderCamera, 0, propertyBlock);

                // Re-checks the drawing conditions. If they now fail, the drag is cancelled below
                // without reporting a selection.
                bool wasTransitionRunningDuringSelection = !CanDrawSelectionRectangle();
                // Converts the local rectangle centre back to world space, with an absolute size
                // and a fixed height of 0.25. Expand adds 0.02 to every dimension, so a 2 by -3
                // rectangle becomes a size of (2.02, 0.27, 3.02).
                var bounds = new Bounds(rectTransform.TransformPoint(new Vector3(lastSelectionRect.center.x, 0f, lastSelectionRect.center.y)), new Vector3(Mathf.Abs(lastSelectionRect.width), 0.25f, Mathf.Abs(lastSelectionRect.height)));
                bounds.Expand(0.02f);

                OnSelectionDuring.Invoke(bounds);

                if (Input.GetMouseButtonUp(0) || wasTransitionRunningDuringSelection)
                {
                    isMouseDown = false;
                    selectionBorder.active = false;
                    if (!wasTransitionRunningDuringSelection)
                    {
                        debugBounds = bounds;
                        // OnSelection listeners add their picks to the list first, then
                        // OnSelectionGroup receives the full list before it is cleared.
                        OnSelection.Invoke(bounds, allSelectedObjects);
                        OnSelectionGroup.Invoke(allSelectedObjects);
                        allSelectedObjects.Clear();
                    }

                    // Set on both release and cancel, so the button press that ended the drag
                    // cannot immediately start another one.
                    selectionCooldown = true;
                }
            }
            else
            {
                // Runs on the first Update after a drag ends, which limits
                // WasSelectionDroppedThisFrame to one frame.
                selectionCooldown = false;
            }
        }

        private void ShowRectangle()
        {
            selectionActive = true;
            isMouseDown = false;
        }

        private void HideRectangle()
        {
            selectionActive = false;
            isMouseDown = false;
        }
    }
}
