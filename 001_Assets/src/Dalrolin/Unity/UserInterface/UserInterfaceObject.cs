using System;
using System.Collections.Generic;
using System.Linq;
using Dalrolin.Reflection;
using Dalrolin.Unity.GameStates;
using UnityEngine;
using ZafehouseDiaries.Unity.Cameras;

namespace Dalrolin.Unity.UserInterface
{
    /// <summary>
    /// Base for clickable scene objects. It registers with UserInterfaceManager on awake, reacts to
    /// the mouse only while the active game state is one of its valid states, and routes material
    /// changes through a shared MaterialPropertyBlock so the material asset is not edited.
    /// </summary>
    public abstract class UserInterfaceObject : MonoBehaviourBase, IUnityUpdate, IUnityLateUpdate
    {
        /// <summary>
        /// The maximum amount of material properites this script will manage at a time. 
        ///  Use this to manage the total amount of properties managed by a single material.
        /// </summary>
        private int maxUiPropertyCount = 24;

        [SerializeField]
        private Camera renderCamera;

        public Camera RenderCamera
        {
            get
            { return this.renderCamera; }
            set
            { this.renderCamera = value; }
        }

        #region Mouse Input

        public static float MouseWheel
        {
            get { return UserInterfaceManager.MouseWheel; }
        }

        #endregion

        #region Components

        /// <summary>
        /// Adds to <paramref name="results"/> every component of this object and its children,
        /// inactive ones included, that implements <typeparamref name="T"/>.
        /// </summary>
        public void GetInterfaceComponents<T>(List<T> results) where T : class
        {
            foreach (var component in this.GetComponentsInChildren<Component>(true))
            {
                var match = component as T;
                if (match != null)
                {
                    results.Add(match);
                }
            }
        }

        #endregion

        #region Material Properties

        /// <summary>
        /// The Renderer component to manage material properites on.
        /// </summary>
        private Renderer uiRenderer;

        /// <summary>
        /// Shared by every instance. FinaliseAndSetMaterialProperties clears and refills it from
        /// one object's values right before SetPropertyBlock, so nothing one object adds leaks to
        /// another.
        /// </summary>
        private static MaterialPropertyBlock uiPropertyBlock;

        /// <summary>
        /// A dictionary containing all shader properties accessed by the user.
        /// [PropertyName] = [PropertyIndex]
        /// </summary>
        private Dictionary<string, int> uiPropertyIndex;

        /// <summary>
        /// The amount of shader properties currently used.
        /// </summary>
        private int uiPropertyCount = 0;

        /// <summary>
        /// An array containing all material property values.
        /// </summary>
        private MaterialPropertyHolder[] uiPropertyValues;

        /// <summary>
        /// Has this object been given its own copy of the material?
        /// </summary>
        private bool isMaterialCloned;

        /// <summary>
        /// Have the renderer variables been initialised?
        /// </summary>
        private bool initialisedRenderer;

        /// <summary>
        /// The original "Alpha" property of the material at startup.
        /// This is used to determine the "starting alpha" when fading the UI.
        /// </summary>
        private float alpha = -1;
        /// <summary>
        /// -1 means not read yet. InitialiseRendererVariables fills both fields, and startingAlpha
        /// then stays fixed as the default lower bound for Fade.
        /// </summary>
        private float startingAlpha = -1;

        /// <summary>
        /// One stored per-material value. PropertyType selects which value field
        /// FinaliseAndSetMaterialProperties sends; the other fields are ignored. None is skipped
        /// but still holds its slot.
        /// </summary>
        public struct MaterialPropertyHolder
        {
            /// <summary>
            /// The name of the material property.
            /// </summary>
            public string Name;

            /// <summary>
            /// The unique ID of the material property.
            /// </summary>
            public int PropertyID;

            /// <summary>
            /// Determines which material property will be altered.
            /// </summary>
            public Dalrolin.Rendering.MaterialProperties PropertyType;

            /// <summary>
            /// Determines which property will be altered.
            /// </summary>
            public float Float; /*Alpha*/
            public Texture2D Texture;
            public Color Colour;
            public Vector4 Vector;
            public Matrix4x4 Matrix;
        }

        public float StartingMaterialBlockAlpha
        {
            get { InitialiseRendererVariables(); return this.startingAlpha; }
        }

        public float MaterialBlockAlpha
        {
            get { InitialiseRendererVariables(); return this.alpha; }
        }

        private Color originalColour;

        public Color OriginalColour
        {
            get { InitialiseRendererVariables(); return originalColour; }
        }

        /// <summary>
        /// Are we currently queuing uiPropertyBlock material properties?
        /// </summary>
        private bool queuingMaterialProperties = false;

        /// <summary>
        /// Determines whether we need to disable the Renderer Component.
        /// </summary>
        private bool disableRenderer = false;

        /// <summary>
        /// Determines whether the mouse is over the UI object.
        /// </summary>
        private bool isMouseOver = false;

        /// <summary>
        /// Determines whether the mouse is over the UI object.
        /// </summary>
        public bool IsMouseOver
        {
            get { return this.isMouseOver; }
        }

        #endregion

        #region Game States

        [SerializeField]
        [Tooltip("Enable interaction while these game states are active.")]
        private GameStateManager.GameStateFlags validGameStates;

        /// <summary>
        /// Built lazily from the serialized flags. After SetValidGameStates replaces it, the
        /// serialized flags are no longer read.
        /// </summary>
        private HashSet<Type> cachedValidGameStates;

        public HashSet<Type> GetValidGameStates()
        {
            if (this.cachedValidGameStates == null)
            {
                this.cachedValidGameStates = new HashSet<Type>(
                    this.validGameStates.GetGameStateTypes(),
                    ReflectionUtilities.TypeComparer.Comparer);
            }

            return this.cachedValidGameStates;
        }

        public void SetValidGameStates(IEnumerable<Type> gameStates)
        {
            this.cachedValidGameStates = new HashSet<Type>(gameStates, ReflectionUtilities.TypeComparer.Comparer);
        }

        public bool IsValidForActiveGameState
        {
            // Every mouse entry point checks this first, so an object with no valid states never
            // receives mouse events.
            get { return this.GetValidGameStates().Contains(GameStateManager.GetActiveGameStateType()); }
        }

        #endregion

        #region Mouse Events

        public struct MouseInputState
        {
            public bool LeftMouseButton;
            public bool RightMouseButton;
            public bool MiddleMouseButton;

            public Vector3 WorldInputPosition;
            public Vector3 LocalInputPosition;

            public float MouseWheel;

            public bool HasInput
            {
                get { return this.LeftMouseButton || this.RightMouseButton || this.MiddleMouseButton; }
            }
        }

        /// <summary>
        /// These statics record the most recent object for each event across all instances. They
        /// are only overwritten, never cleared, so one can reference a destroyed object.
        /// </summary>
        private static UserInterfaceObject lastMouseOverUIObject;

        private static UserInterfaceObject lastMouseEnterUIObject;

        private static UserInterfaceObject lastMouseExitUIObject;

        private static UserInterfaceObject lastMouseDownUIObject;

        private static UserInterfaceObject lastMouseUpUIObject;

        /// <summary>
        /// Sealed so subclasses can't skip registration. They hook OnUserInterfaceObjectAwake,
        /// which runs after RegisterUserInterfaceObject.
        /// </summary>
        protected sealed override void OnBehaviourAwake()
        {
            base.OnBehaviourAwake();
            UserInterfaceManager.RegisterUserInterfaceObject(this);
            this.OnUserInterfaceObjectAwake();
        }

        private void Start()
        {
            // Once set, every material call becomes a no-op. Because it is only set here, material
            // calls made before Start still try to initialise.
            if (this.GetComponent<Renderer>() == null)
            {
                this.disableRenderer = true;
            }

            // A serialized camera takes precedence. Without any camera, ProcessOnMouseOver still
            // reports hover but never reports clicks.
            if (this.renderCamera == null)
            {
                this.renderCamera = CameraManager.DefaultRenderCamera;
            }

            this.OnUserInterfaceObjectStart();
        }

        private void OnDrawGizmos()
        {
            this.OnUserInterfaceDrawGizmos();
        }

        private void OnDrawGizmosSelected()
        {
            this.OnUserInterfaceDrawGizmosSelected();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            this.OnUserInterfaceEnable();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Cleared without calling OnUserInterfaceObjectMouseExit, so the next
            // ProcessOnMouseEnter after re-enabling fires enter again.
            this.isMouseOver = false;
            this.OnUserInterfaceDisable();
        }

        /// <summary>
        /// Call this to explicitly force the user interface manager to update
        /// its "mouse over this object" state to the assumption that the mouse is on this object.
        /// </summary>
        public void ProcessOnMouseEnter()
        {
            if (!this.IsValidForActiveGameState)
            {
                return;
            }

            // Enter fires once per hover. isMouseOver stays true until ProcessOnMouseExit or
            // OnDisable resets it.
            if (!this.isMouseOver)
            {
                this.isMouseOver = true;
                lastMouseEnterUIObject = this;
                this.OnUserInterfaceObjectMouseEnter();
            }
        }

        private void OnDestroy()
        {
            // Guarded so no registration call runs while the root object is already gone, for
            // example during teardown.
            if (DoesRootObjectExist)
            {
                UserInterfaceManager.UnregisterUserInterfaceObject(this);
            }
        }

        private void OnBecameInvisible()
        {
            this.OnUserInterfaceBecameInvisible();
        }

        private void OnBecameVisible()
        {
            this.OnUserInterfaceBecameVisible();
        }

        #region Mouse Input

        public static UserInterfaceObject LastMouseOverUIObject
        {
            get { return lastMouseOverUIObject; }
        }

        public static UserInterfaceObject LastMouseEnterUIObject
        {
            get { return lastMouseEnterUIObject; }
        }

        public static UserInterfaceObject LastMouseExitUIObject
        {
            get { return lastMouseExitUIObject; }
        }

        public static UserInterfaceObject LastMouseDownUIObject
        {
            get { return lastMouseDownUIObject; }
        }

        public static UserInterfaceObject LastMouseUpUIObject
        {
            get { return lastMouseUpUIObject; }
        }

        private Collider[] allObjectColliders = new Collider[0];
        private bool gotColliders;
        private static List<Collider> sharedColliderList = new List<Collider>();
        private static List<Transform> sharedTransformList = new List<Transform>();

        private static List<Collider> tempColliderList = new List<Collider>();
        private static HashSet<Collider> finalColliderSet = new HashSet<Collider>();

        /// <summary>
        /// This could take a while to compute, so
        /// it is cached in the allObjectColliders array.
        /// Returns all colliders that belong directly to the UI object,
        /// which includes the ones attached to this game object,
        /// and it's children (unless the children contain their own UserInterfaceObject component, Rigidbody or Canvas).
        /// </summary>
        private Collider[] GetAllColliders()
        {
            // A destroyed collider compares equal to null in Unity, so any missing entry forces a
            // full rebuild instead of returning a stale array.
            if (this.gotColliders)
            {
                for (int i = 0; i < this.allObjectColliders.Length; i++)
                {
                    if (this.allObjectColliders[i] == null)
                    {
                        this.gotColliders = false;
                        break;
                    }
                }

                if (this.gotColliders)
                {
                    return this.allObjectColliders;
                }
            }

            // The shared static lists are filled here and cleared before returning, so they must
            // be empty on entry. This method must not run reentrantly.
            this.GetComponentsInChildren(true, sharedColliderList);
            this.GetComponentsInChildren(true, sharedTransformList);

            finalColliderSet.UnionWith(sharedColliderList); // Gets all the colliders of this UI object.

            // The list includes this object's own transform, which the uiObject == this check
            // skips.
            for (int i = 0; i < sharedTransformList.Count; i++)
            {
                Transform child = sharedTransformList[i];
                UserInterfaceObject uiObject = child.GetComponent<UserInterfaceObject>();

                if (uiObject == this)
                    continue;

                // If a child transform contains a UI Object or Rigidbody or Canvas
                // (a.k.a., it is self-functioning and related to a unique user similar to "this" game object)...

                if ((uiObject != null) || child.GetComponent<Rigidbody>() != null || child.GetComponent<Canvas>() != null)
                {

                    tempColliderList.Clear();
                    child.GetComponentsInChildren(true, tempColliderList);

                    finalColliderSet.ExceptWith(tempColliderList); // Remove the "self-functioning" colliders.
                }
            }

            this.allObjectColliders = finalColliderSet.ToArray();

            sharedTransformList.Clear();
            sharedColliderList.Clear();

            tempColliderList.Clear();
            finalColliderSet.Clear();

            this.gotColliders = true;

            return this.allObjectColliders;
        }

        /// <summary>
        /// The guards run in this order: game state, transitions, then the delayed key override.
        /// Only after all three does the object count as hovered and update the static state.
        /// </summary>
        public void ProcessOnMouseOver(Vector3 mousePosition, Vector3 localPosition = new Vector3(), bool skipColliderHitCheck = false)
        {
            if (!this.IsValidForActiveGameState)
            {
                return;
            }

            if (TransitionManager.AreTransitionsRunning)
            {
                return;
            }

            if (UserInterfaceManager.IsKeyOverrideProcessingDelayed)
            {
                return;
            }

            // Set before the camera check, so hover is registered even when clicks can't be
            // resolved.
            UserInterfaceManager.SetOverUserInterfaceElementState(true);

            lastMouseOverUIObject = this;
            this.OnUserInterfaceObjectMouseOver(mousePosition, localPosition);

            if (this.renderCamera == null)
                return;

            // "Down" and "up" are checked separately, and both can fire in the same frame if a
            // press and release land together.
            MouseInputState inputState = new MouseInputState()
            {
                LeftMouseButton = Input.GetMouseButtonDown(0),
                RightMouseButton = Input.GetMouseButtonDown(1),
                MiddleMouseButton = Input.GetMouseButtonDown(2)
            };

            MouseInputState inputState2 = new MouseInputState()
            {
                LeftMouseButton = Input.GetMouseButtonUp(0),
                RightMouseButton = Input.GetMouseButtonUp(1),
                MiddleMouseButton = Input.GetMouseButtonUp(2)
            };

            if (inputState.HasInput || inputState2.HasInput)
            {
                // Skips ray testing. The world point comes from localPosition in this transform's
                // space, for example local (1,0,0) on an object at (5,0,0) with no rotation or
                // scale gives (6,0,0).
                if (skipColliderHitCheck)
                {
                    // If we can't find all the colliders associated with
                    // this UI element, an manual world position will have be calculated
                    // by the UI object subsystem manually.

                    Vector3 manualWorldPosition = this.transform.TransformPoint(localPosition);

                    inputState.WorldInputPosition = manualWorldPosition;
                    inputState.LocalInputPosition = localPosition;

                    inputState2.WorldInputPosition = manualWorldPosition;
                    inputState2.LocalInputPosition = localPosition;

                    if (inputState.HasInput)
                    {
                        lastMouseDownUIObject = this;
                        this.OnUserInterfaceObjectMouseButtonDown(inputState);
                    }

                    if (inputState2.HasInput)
                    {
                        lastMouseUpUIObject = this;
                        this.OnUserInterfaceObjectMouseButtonUp(inputState2);
                    }

                    return;
                }

                // Each collider is ray-tested on its own, so other scene geometry does not block
                // the hit. The first collider in array order that is hit supplies the point.
                Ray ray = this.renderCamera.ScreenPointToRay(mousePosition);

                Collider[] colliders = this.GetAllColliders();

                for (int i = 0; i < colliders.Length; i++)
                {
                    Collider col = colliders[i];

                    if (col == null)
                        continue;

                    if (!col.enabled)
                        continue;

                    RaycastHit hit;

                    // Hits farther than 2048 world units from the camera are ignored.
                    const float maxDist = 2048;

                    if (col.Raycast(ray, out hit, maxDist))
                    {
                        inputState.WorldInputPosition = hit.point;
                        // LocalInputPosition is the caller's value passed through, not one derived
                        // from the hit.
                        inputState.LocalInputPosition = localPosition;

                        inputState2.WorldInputPosition = hit.point;
                        inputState2.LocalInputPosition = localPosition;

                        if (inputState.HasInput)
                        {
                            lastMouseDownUIObject = this;
                            this.OnUserInterfaceObjectMouseButtonDown(inputState);
                        }

                        if (inputState2.HasInput)
                        {
                            lastMouseUpUIObject = this;
                            this.OnUserInterfaceObjectMouseButtonUp(inputState2);
                        }

                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Unlike ProcessOnMouseOver, this uses a scene-wide raycast, so it only returns true when
        /// one of this object's own colliders is the nearest hit.
        /// </summary>
        private static bool IsMouseOverUIObject(UserInterfaceObject uiObject)
        {
            if (uiObject.RenderCamera == null)
                return false;

            Ray ray = uiObject.RenderCamera.ScreenPointToRay(Input.mousePosition);

            Collider[] colliders = uiObject.GetAllColliders();

            for (int i = 0; i < colliders.Length; i++)
            {
                Collider col = colliders[i];

                if (col == null || !col.enabled)
                    continue;

                RaycastHit hit;

                const float maxDist = 2048;

                if (Physics.Raycast(ray, out hit, maxDist))
                {
                    if (col == hit.collider)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Unlike enter, this runs no game-state check and always fires the callback, even if
        /// isMouseOver was already false.
        /// </summary>
        public void ProcessOnMouseExit()
        {
            lastMouseExitUIObject = this;

            UserInterfaceManager.SetOverUserInterfaceElementState(false);
            this.isMouseOver = false;
            this.OnUserInterfaceObjectMouseExit();
        }

        #endregion

        #endregion

        /// <summary>
        /// RenderQueue enumeration associates specified values with RenderQueue to make it more readable.
        /// </summary>
        public enum RenderQueues
        {
            /// <summary>
            /// Default keeps the material's own queue as the base in CreateOwnMaterial; every other
            /// value replaces it.
            /// </summary>
            Default = 0,
            Background = 1000,
            Geometry = 2000,
            AlphaTest = 2450,
            Transparent = 3000,
            Overlay = 4000
        }

        #region Material Properties

        /// <summary>
        /// Creates a Material instance specifically for this object.
        /// This avoids the problem where setting a shader property for this UI object
        /// changes the material being shared with many other UI objects.
        /// </summary>
        public void CreateOwnMaterial(RenderQueues renderQueue, int queueModifier)
        {
            // Makes a clone of this specific uiObject a new material
            // so that setting material properties only affects the specific uiObject
            // instead of a whole set of objects that all share the same material.

            if (!this.isMaterialCloned)
            {
                // The flag is set before the renderer check, so a call made without a renderer is
                // never retried.
                this.isMaterialCloned = true;

                this.InitialiseRendererVariables();

                if (this.Renderer == null)
                    return;

                // After this, sharedMaterial is the per-object copy, so later sharedMaterial
                // reads, such as the Colour getter, see the copy.
                Material copyMaterial = Instantiate<Material>(this.Renderer.sharedMaterial, false);
                this.Renderer.sharedMaterial = copyMaterial;

                // Example: Default with modifier 5 on a material at queue 3000 gives 3005, and
                // Overlay with modifier -10 gives 3990.
                int newRenderQueue = queueModifier;

                if (renderQueue == RenderQueues.Default)
                    newRenderQueue += copyMaterial.renderQueue;
                else
                    newRenderQueue += (int)renderQueue;

                copyMaterial.renderQueue = newRenderQueue;
            }
        }

        /// <summary>
        /// Clears all per-material properites and resets the PropertyBlock.
        /// </summary>
        public void ClearAllPerMaterialProperties()
        {
            // Before initialisation there is nothing to clear, and uiPropertyIndex and
            // uiPropertyValues are still null.
            if (!this.initialisedRenderer)
                return;

            if (disableRenderer)
                return;

            // Only stored values are reset here. The renderer keeps its last block until the next
            // apply.
            uiPropertyCount = 0;
            uiPropertyIndex.Clear();
            uiPropertyBlock.Clear();

            for (int i = 0; i < maxUiPropertyCount; i++)
            {
                this.uiPropertyValues[i] = emptyPropertyHolder;
            }
        }

        /// <summary>
        /// Initialises the lists, dictionaries and Shader property IDs.
        /// </summary>
        private bool InitialiseRendererVariables()
        {
            if (this.disableRenderer)
                return false;

            // initialisedRenderer is set even when no renderer exists, so a missing renderer is
            // not retried and the method returns false from then on.
            if (!this.initialisedRenderer || this.uiPropertyIndex == null)
            {
                if (this.renderer != null)
                {
                    this.uiPropertyCount = 0;
                    this.uiRenderer = this.renderer;

                    if (uiPropertyBlock == null)
                        uiPropertyBlock = new MaterialPropertyBlock();

                    this.uiPropertyIndex = new Dictionary<string, int>(StringComparer.Ordinal);
                    // Static, assigned again on each initialisation. Property IDs are stable for a
                    // name, so the value doesn't change.
                    alphaID = Shader.PropertyToID("_Alpha");

                    this.uiPropertyValues = new MaterialPropertyHolder[maxUiPropertyCount];

                    if (this.uiRenderer.sharedMaterial != null && uiRenderer.sharedMaterial.HasProperty("_Color"))
                    {
                        this.originalColour = uiRenderer.sharedMaterial.color;
                    }
                    else
                    {
                        this.originalColour = Color.white;
                    }

                    // Falls back to the colour's alpha when the shader has no _Alpha, so alpha is
                    // a number between 0 and 1 once a renderer exists.
                    if (this.uiRenderer.sharedMaterial != null && uiRenderer.sharedMaterial.HasProperty(alphaID))
                    {
                        this.alpha = uiRenderer.sharedMaterial.GetFloat(alphaID);
                    }
                    else
                    {
                        this.alpha = originalColour.a;
                    }

                    this.startingAlpha = this.alpha;
                }

                this.initialisedRenderer = true;
            }

            return this.uiRenderer != null;
        }

        /// <summary>
        /// Fades the current alpha of the UI object between
        /// the minimum and maximum alpha.
        /// </summary>
        public void Fade(float delta, float minAlpha = float.NaN, float maxAlpha = float.NaN)
        {
            // Fade bounds: a NaN minAlpha becomes startingAlpha and a NaN maxAlpha becomes 1.
            // Example: alpha 0.4, delta 0.3, starting 0.2 gives 0.7. With delta -0.5, the result
            // is clamped to 0.2.
            this.InitialiseRendererVariables();

            if (this.uiRenderer == null)
                return;

            if (float.IsNaN(minAlpha))
            {
                minAlpha = startingAlpha;
            }

            if (float.IsNaN(maxAlpha))
            {
                maxAlpha = 1;
            }

            // -1 is the unread sentinel. Treating it as 0 makes a fade start from fully
            // transparent.
            if (this.alpha == -1)
            {
                this.alpha = 0;
            }

            float newAlpha = Mathf.Clamp(alpha + delta, minAlpha, maxAlpha);

            // this.alpha is updated in FinaliseAndSetMaterialProperties, not here. While a queue
            // is open, repeated Fade calls all start from the same alpha.
            if (this.alpha != newAlpha)
            {
                this.ApplyPerMaterialProperty("_Alpha", newAlpha);
            }
        }

        /// <summary>
        /// Manually start queue of material properites.
        /// This is to prevent apply material properties more than once per frame.
        /// Using this method is optional, and would only be necessary
        /// to avoid copying the material if more than one property
        /// needs to be changed in a single frame.
        /// </summary>
        public void BeginMaterialPropertyQueue()
        {
            // While this is set, Apply and Remove calls only store values. Nothing reaches the
            // renderer until EndMaterialPropertyQueue.
            this.queuingMaterialProperties = true;
        }

        /// <summary>
        /// Manually end queue of material properites and apply any changes.
        /// This is to prevent apply material properties more than once per frame.
        /// Using this method is optional, and would only be necessary
        /// to avoid copying the material if more than one property
        /// needs to be changed in a single frame.
        /// </summary>
        public void EndMaterialPropertyQueue()
        {
            this.queuingMaterialProperties = false;
            this.FinaliseAndSetMaterialProperties();
        }

        /// <summary>
        /// Applies the managed material properties directly to the renderer.
        /// </summary>
        private void FinaliseAndSetMaterialProperties()
        {
            // With no stored properties, the renderer's existing block is left as it is.
            if (queuingMaterialProperties)
                return;

            if (this.uiPropertyCount == 0)
                return;

            uiPropertyBlock.Clear();

            // Set values in PropertyBlock

            for (int i = 0; i < this.uiPropertyCount; i++)
            {
                MaterialPropertyHolder value = this.uiPropertyValues[i];

                switch (value.PropertyType)
                {
                    case global::Dalrolin.Rendering.MaterialProperties.Float:
                        uiPropertyBlock.AddFloat(value.PropertyID, value.Float);

                        // Keeps the cached alpha in step with whatever value was last sent for
                        // _Alpha, whether it came from Fade or a direct apply.
                        if (value.PropertyID == alphaID)
                        {
                            this.alpha = value.Float;
                        }
                        break;
                    case global::Dalrolin.Rendering.MaterialProperties.Colour:
                        uiPropertyBlock.AddColor(value.PropertyID, value.Colour);
                        break;
                    case global::Dalrolin.Rendering.MaterialProperties.Texture:
                        uiPropertyBlock.AddTexture(value.PropertyID, value.Texture);
                        break;
                    case global::Dalrolin.Rendering.MaterialProperties.Vector:
                        uiPropertyBlock.AddVector(value.PropertyID, value.Vector);
                        break;
                    case global::Dalrolin.Rendering.MaterialProperties.Matrix:
                        uiPropertyBlock.AddMatrix(value.PropertyID, value.Matrix);
                        break;
                }
            }

            // Apply PropertyBlock
            this.uiRenderer.SetPropertyBlock(uiPropertyBlock);
        }

        /// <summary>
        /// Gets the index value of the specified material property, or creates one if it doesn't exist.
        /// </summary>
        private int GetMaterialPropertyIndex(string name)
        {
            int index = 0;

            // If the UI Object doesn't have the material property, store it.
            if (!this.uiPropertyIndex.TryGetValue(name, out index))
            {
                // Slots are assigned in first-use order and are never reused until
                // ClearAllPerMaterialProperties.
                index = this.uiPropertyCount++;
                this.uiPropertyIndex.Add(name, index);
                this.uiPropertyValues[index] = new MaterialPropertyHolder();

                // Also get Shader.PropertyToID and store that as well for efficiency.
                this.uiPropertyValues[index].PropertyID = Shader.PropertyToID(name);
            }

            return index;
        }

        /// <summary>
        /// Removes the specific material property, disabling any effect it had.
        /// </summary>
        public void RemovePerMaterialProperty(string name)
        {
            if (!this.InitialiseRendererVariables())
                return;

            int index = GetMaterialPropertyIndex(name);

            // The slot stays, but None is skipped when building the block, so its effect goes away
            // on the next apply.
            this.uiPropertyValues[index].PropertyType = global::Dalrolin.Rendering.MaterialProperties.None;

            this.FinaliseAndSetMaterialProperties();
        }

        /// <summary>
        /// Returns the colour assigned to the specified per-material property.
        /// </summary>
        public bool GetPerMaterialProperty(string name, out Color value)
        {
            // For a name never set, this returns true with the default colour, which is
            // transparent black.
            value = Color.black;

            if (!this.InitialiseRendererVariables())
                return false;

            int index = GetMaterialPropertyIndex(name);

            value = this.uiPropertyValues[index].Colour;

            return true;
        }

        /// <summary>
        /// Returns the float "value" assigned to the specified per-material property.
        /// </summary>
        public bool GetPerMaterialProperty(string name, out float value)
        {
            // For a name never set, this returns true with 0.
            value = 0f;

            if (!this.InitialiseRendererVariables())
                return false;

            int index = GetMaterialPropertyIndex(name);

            value = this.uiPropertyValues[index].Float;

            return true;
        }

        public bool HasPerMaterialProperty(string name)
        {
            if (!this.InitialiseRendererVariables())
                return false;

            return this.uiPropertyIndex.ContainsKey(name);
        }

        /// <summary>
        /// Sets a float per-material property.
        /// The "name" refers to the name of the float property on a shader (e.g., materialRef.GetFloat(name))
        /// The name is case sensitive, so "hi" and "Hi" are different names.
        /// </summary>
        public void ApplyPerMaterialProperty(string name, float value)
        {
            if (!this.InitialiseRendererVariables())
                return;

            int index = this.GetMaterialPropertyIndex(name);

            this.uiPropertyValues[index].PropertyType = global::Dalrolin.Rendering.MaterialProperties.Float;
            this.uiPropertyValues[index].Float = value;

            this.FinaliseAndSetMaterialProperties();
        }

        /// <summary>
        /// Sets a colour per-material property.
        /// The "name" refers to the name of the colour property on a shader (e.g., materialRef.GetColour(name))
        /// The name is case sensitive, so "hi" and "Hi" are different names.
        /// </summary>
        public void ApplyPerMaterialProperty(string name, Color value)
        {
            if (!this.InitialiseRendererVariables())
                return;

            int index = GetMaterialPropertyIndex(name);

            this.uiPropertyValues[index].PropertyType = global::Dalrolin.Rendering.MaterialProperties.Colour;
            this.uiPropertyValues[index].Colour = value;

            this.FinaliseAndSetMaterialProperties();
        }

        /// <summary>
        /// Sets a texture per-material property.
        /// The "name" refers to the name of the texture property on a shader (e.g., materialRef.GetTexture(name))
        /// The name is case sensitive, so "hi" and "Hi" are different names.
        /// </summary>
        public void ApplyPerMaterialProperty(string name, Texture2D value)
        {
            if (!this.InitialiseRendererVariables())
                return;

            int index = GetMaterialPropertyIndex(name);

            this.uiPropertyValues[index].PropertyType = global::Dalrolin.Rendering.MaterialProperties.Texture;
            this.uiPropertyValues[index].Texture = value;

            this.FinaliseAndSetMaterialProperties();
        }

        /// <summary>
        /// Sets a vector per-material property.
        /// The "name" refers to the name of the vector property on a shader (e.g., materialRef.GetVector(name))
        /// The name is case sensitive, so "hi" and "Hi" are different names.
        /// </summary>
        public void ApplyPerMaterialProperty(string name, Vector4 value)
        {
            if (!this.InitialiseRendererVariables())
                return;

            int index = GetMaterialPropertyIndex(name);

            this.uiPropertyValues[index].PropertyType = global::Dalrolin.Rendering.MaterialProperties.Vector;
            this.uiPropertyValues[index].Vector = value;

            this.FinaliseAndSetMaterialProperties();
        }

        /// <summary>
        /// Sets a matrix per-material property.
        /// The "name" refers to the name of the matrix property on a shader (e.g., materialRef.GetMatrix(name))
        /// The name is case sensitive, so "hi" and "Hi" are different names.
        /// </summary>
        public void ApplyPerMaterialProperty(string name, Matrix4x4 value)
        {
            if (!this.InitialiseRendererVariables())
                return;

            int index = GetMaterialPropertyIndex(name);

            this.uiPropertyValues[index].PropertyType = global::Dalrolin.Rendering.MaterialProperties.Matrix;
            this.uiPropertyValues[index].Matrix = value;

            this.FinaliseAndSetMaterialProperties();
        }

        public Renderer Renderer
        {
            get
            {
                this.InitialiseRendererVariables();
                return this.uiRenderer;
            }
        }

        private static int alphaID;

        public Color Colour
        {
            get
            {
                if (!this.InitialiseRendererVariables())
                    return Color.black;

                // Falls back to the material's colour when _Color was never set on this object.
                if (this.HasPerMaterialProperty("_Color"))
                {
                    Color colour = Color.black;
                    GetPerMaterialProperty("_Color", out colour);
                    return colour;
                }
                else
                    return Renderer.sharedMaterial.color;
            }
            set
            {
                this.ApplyPerMaterialProperty("_Color", value);
            }
        }

        #endregion

        private readonly static MaterialPropertyHolder emptyPropertyHolder = new MaterialPropertyHolder();

        #region Special Effects

        private ActivityList<UserInterfaceObject> uiSpecialEffects;

        public void UpdateSpecialEffects()
        {
            if (uiSpecialEffects != null && uiSpecialEffects.Count > 0)
            {
                uiSpecialEffects.UpdateActivities();
            }
        }

        /// <summary>
        /// Creates (if needed) and Adds the specified special effect for a particular object (perhaps for example a glow or vignette effect for a UI button).
        /// </summary>
        public void PlayUISpecialEffect(Activity<UserInterfaceObject> effect, bool alternateLane = false)
        {
            if (uiSpecialEffects == null)
            {
                // Two lanes: 0 by default and 1 when alternateLane is set. UniqueAndOverwrite
                // governs what happens when a matching effect is already playing.
                uiSpecialEffects = new ActivityList<UserInterfaceObject>(
                    this, Singleton<Events>.Instance, 2);

                this.uiSpecialEffects.OnActivityEnd +=
                    (a) =>
                    {
                    };
            }

            uiSpecialEffects.Add(
                effect,
                alternateLane
                ? 1
                : 0,
                ActivityList<UserInterfaceObject>.AddActivityRules.UniqueAndOverwrite);
        }

        /// <summary>
        /// Stops all special effects on this UI object of the specified type.
        /// Alternatively, the effect can be disabled by fading the special effect using Activity.FinishNextUpdate = true.
        /// </summary>
        public void StopUISpecialEffect<T>()
            where T : Activity<UserInterfaceObject>
        {
            if (uiSpecialEffects == null)
                return;

            uiSpecialEffects.RemoveAllActivitiesOfType<T>();
        }

        /// <summary>
        /// Stops all special effects on this UI object.
        /// Note: This method can interfere with certain effects.
        /// It is recommended to use a effects fade method provided by the
        /// effect class instead by
        /// using this method instead.
        /// </summary>
        public void StopAllUISpecialEffects()
        {
            if (uiSpecialEffects == null || uiSpecialEffects.Count == 0)
                return;

            // Removes effects immediately, without their own fade-out.
            uiSpecialEffects.Clear();
        }

        public bool IsUISpecialEffectPlaying<T>()
            where T : Activity<UserInterfaceObject>
        {
            if (uiSpecialEffects == null)
                return false;

            return uiSpecialEffects.IsPerformingActivity<T>();
        }

        public T GetUISpecialEffect<T>()
            where T : Activity<UserInterfaceObject>
        {
            if (uiSpecialEffects == null)
                return null;

            return uiSpecialEffects.GetPerformingActivity<T>();
        }

        #endregion

        #region Virtual User Interface Methods
        protected virtual void OnUserInterfaceObjectMouseEnter()
        {
        }

        protected virtual void OnUserInterfaceObjectMouseExit()
        {
        }

        protected virtual void OnUserInterfaceObjectMouseOver(Vector3 mousePosition, Vector3 localPosition)
        {
        }

        protected virtual void OnUserInterfaceObjectMouseButtonDown(MouseInputState inputState)
        {
        }

        protected virtual void OnUserInterfaceObjectMouseButtonUp(MouseInputState inputState)
        {
        }

        protected virtual void OnUserInterfaceObjectAwake()
        {
        }

        protected virtual void OnUserInterfaceObjectStart()
        {
        }

        /// <summary>
        /// OnUserInterfaceObjectLateUpdate is called every frame, if the MonoBehaviourBase is enabled.
        /// </summary>
        public virtual void OnUserInterfaceObjectLateUpdate()
        {
        }

        /// <summary>
        /// OnUserInterfaceObjectUpdate is called every frame, if the MonoBehaviourBase is enabled.
        /// </summary>
        public virtual void OnUserInterfaceObjectUpdate()
        {
        }

        protected virtual void OnUserInterfaceObjectValidate()
        {
        }

        protected virtual void OnUserInterfaceDrawGizmos()
        {
        }

        protected virtual void OnUserInterfaceDrawGizmosSelected()
        {
        }

        protected virtual void OnUserInterfaceEnable()
        {
        }

        protected virtual void OnUserInterfaceDisable()
        {
        }

        protected virtual void OnResolutionChange()
        {
        }

        protected virtual void OnUserInterfaceBecameInvisible()
        {
        }

        protected virtual void OnUserInterfaceBecameVisible()
        {
        }

        public virtual bool IsValid
        {
            get { return true; }
        }

        #endregion

        #region Userdata Methods

        public void Select()
        {
            this.OnUserInterfaceObjectSelection();
        }

        public void Deselect()
        {
            this.OnUserInterfaceObjectDeselection();
        }

        protected virtual void OnUserInterfaceObjectSelection()
        {
        }

        protected virtual void OnUserInterfaceObjectDeselection()
        {
        }

        public virtual void ResetUserInterfaceObject()
        {
        }

        public Vector3 WorldPosition
        {
            get { return transform.position; }
        }

        public bool IsActive
        {
            get { return this.isActiveAndEnabled; }
        }

        public bool IsDestroyed
        {
            // Uses Unity's overloaded equality, so this is true once the object has been destroyed
            // even though the C# reference remains.
            get { return this == null; }
        }

        public void OnUnityUpdate()
        {
            this.OnUserInterfaceObjectUpdate();
        }

        public void OnUnityLateUpdate()
        {
            this.OnUserInterfaceObjectLateUpdate();
        }

        #endregion
    }
}
