using System;
using System.Collections.Generic;
using Dalrolin.Collections.Generic;
using Dalrolin.Linq;
using Dalrolin.Unity;
using UnityEngine;
using UnityEngine.Events;

namespace Dalrolin.Unity.UserInterface
{
    /// <summary>
    /// The virtual screen world control subtype. This control is used to instance a virtual in-game screen that renders from a camera to a render texture, which is then used as a texture on a material on the associated mesh geometry.
    /// </summary>
    public class VirtualScreenWorldControl : WorldControl
    {
        /// <summary>
        /// A UnityEvent subtype that can be invoked after the virtual screen controller has initialised the virtual screen.
        /// </summary>
        [Serializable]
        public class OnRenderVirtualScreenEvent : UnityEvent<Material>
        {
        }

        /// <summary>
        /// The aspect ratio settings to be used by the virtual monitor.
        /// </summary>
        /// <remarks>
        /// These are common aspect ratios that you may use to set the aspect of the virtual monitor; the virtual monitor will be created to be approximately this ratio. It should not be used as a size reference simply because each ratio will be scaled to its current width on screen.
        /// </remarks>
        public enum AspectRatios
        {
            /// <summary>
            /// Values 0 to 3 index aspectRatioValues in this order. Custom must stay after them
            /// because it has no entry there and is handled separately.
            /// </summary>
            Aspect16x9 = 0,
            Aspect16x10,
            Aspect4x3,
            Aspect1x1,
            Custom
        }
        
        /// <summary>
        /// A value that controls whether the screen is enabled. Most of the time, this will be true, although there are situations where the virtual screen rendering should be stopped for an entity that has a virtual screen. A good example would be when we're hiding an object.
        /// </summary>
        private bool screenEnabled = true;

        /// <summary>
        /// Should only be changed in the inspector on start up, determines if we use our own mesh or the mesh already attached to the model.
        /// </summary>
        /// <remarks>
        /// This may be useful if the implementing entity has must use functionality from other scripts that use a meshfilter/renderer pairing, and it is not possible for them to be moved to the attached screen mesh in the child bone.
        /// </remarks>
        [SerializeField]
        private bool useOwnMesh = false;

        /// <summary>
        /// The camera instance that is used to render to the virtual screen.
        /// </summary>
        [SerializeField]
        private Camera virtualCamera;

        /// <summary>
        /// A reference to the virtual screen's renderer.
        /// </summary>
        private Renderer virtualScreenRenderer;

        /// <summary>
        /// The camera instance that is used on screen to render the world, as viewed by the player.
        /// </summary>
        [SerializeField]
        private Camera worldCamera;

        /// <summary>
        /// The material instance from the virtual screen world control's game object renderer that is used to display the virtual screen. The graphical contents of the virtual screen appear on this material, which comes into effect on-screen.
        /// </summary>
        [SerializeField]
        private Material virtualScreenMaterial;

        /// <summary>
        /// The number of frames between renders of the virtual screen.
        /// </summary>
        [SerializeField]
        [Range(0, 60)]
        private int updateRate;

        /// <summary>
        /// The shader propertey for the material texture of the virtual screen.
        /// </summary>
        /// <remarks>
        /// If the virtual screen cannot obtain the virtual screen material property you have selected, it will use the _MainTex (Unity material's default). 
        /// </remarks>
        [SerializeField]
        private string materialTextureProperty;

        /// <summary>
        /// A reference to the virtual screen rendering texture.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        private RenderTexture virtualScreenRenderTexture;

        /// <summary>
        /// A reference to the virtual screen's mesh.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        private Mesh virtualScreenMesh;

        /// <summary>
        /// A virtual screen can accept input in the form of mouse clicks. This value controls such behaviour. If set to true, the virtual screen script will create a mesh collider (if it doesn't exist) for raycasting against. If false, the component will attempt to remove the mesh collider if it exists.
        /// </summary>
        [SerializeField]
        [Tooltip("Allow the virtual screen to accept input.")]
        private bool enableMouseInputRaycasts = false;
        /// <summary>
        /// We can use existing mesh renderer settings on a mesh, so the virtual screen script doesn't override them on start up.
        /// </summary>
        [SerializeField]
        private bool maintainMeshRendererSettings = false;

        /// <summary>
        /// Any in-game entity that has a virtual screen has its virtual screen camera disabled unless it is visible. This is an optimisation toggle to ensure the virtual cameras remain active regardless if another camera sees the entity or not. If the other camera considers the entity occluded, the virtual graphics will look incorrect.
        /// </summary>
        [SerializeField]
        [Tooltip("If enabled, the virtual camera will remain active even when the world control is not visible.")]
        private bool disableCameraOptimisations = false;

        /// <summary>
        /// If true, the width and height will each be a power of two, set to the closest power of two and capped at 2048.
        /// </summary>
        [SerializeField]
        private bool forcePowerOfTwo = false;

        /// <summary>
        /// The aspect ratio (width/height) of the virtual screen, should the virtual screen be set to custom.
        /// </summary>
        [SerializeField]
        private float customAspectRatio = 1f;

        /// <summary>
        /// The current aspect ratio of the virtual screen.
        /// </summary>
        private float currentAspectRatio;

        /// <summary>
        /// A cached screen value used to avoid unnecessary computations. 1/currentAspectRatio
        /// </summary>
        private float reverseAspectRatio;

        /// <summary>
        /// A flag value indicating whether the current screen point data is valid.
        /// </summary>
        private bool isScreenPointValid;

        /// <summary>
        /// A value that contains the current virtual screen point in screen space.
        /// </summary>
        private Vector3 virtualScreenPoint;

        /// <summary>
        /// A setting used to control whether the virtual screen will allow input per frame.
        /// </summary>
        /// <remarks>
        /// Used in the raycaster canvas object to indicate to the virtual screen that inputs should be disabled this frame, because the raycast collided with a UI object.
        /// </remarks>
        private bool blockInputs;

        /// <summary>
        /// A flag that informs the rendering system that the virtual screen texture should NOT be used in the virtual screen. This will be useful to other applications should they require custom behaviour using similar features.
        /// </summary>
        private bool disableVirtualScreenTexture;

        /// <summary>
        /// A value that contains the number of screen frames until the virtual processing operations are enabled.
        /// </summary>
        private int frames;

        /// <summary>
        /// The virtual monitor mesh vertices, used for performing mesh position collections.
        /// </summary>
        private Vector3[] meshVertices;

        /// <summary>
        /// The virtual monitor mesh UV coordinates, used for performing mesh position collections.
        /// </summary>
        private Vector2[] meshUVs;

        /// <summary>
        /// The virtual monitor mesh triangles, used for performing mesh position collections.
        /// </summary>
        private int[] meshTriangles;

        /// <summary>
        /// The previously applied aspect ratio, used to detect whether the virtual monitor rendering aspect ratio has changed.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        private AspectRatios previousAspectRatio = AspectRatios.Aspect16x9;

        /// <summary>
        /// The virtual screen aspect ratio that will be applied to the virtual screen
        /// </summary>
        [SerializeField]
        AspectRatios screenAspectRatio = AspectRatios.Aspect16x9;

        /// <summary>
        /// A cached reference to the world control's mesh collider. Used for raycasting operations.
        /// </summary>
        private MeshCollider cachedCollider;

        /// <summary>
        /// A flag value that controls whether raycasts are allowed to occur.
        /// </summary>
        private bool allowMouseRaycasts = true;

        /// <summary>
        /// A read-only collection instance that contains a collection of all current user interface objects that are being acted on by the virtual screen.
        /// </summary>
        private ReadOnlyHashSet<UserInterfaceObject> readOnlyOverUIObjects;

        /// <summary>
        /// The user interface objects that the virtual screen input was over during the previous frame.
        /// </summary>
        private HashSet<UserInterfaceObject> overUIObjects = new HashSet<UserInterfaceObject>();

        /// <summary>
        /// The user interface objects that the virtual screen input is over during the current frame.
        /// </summary>
        private HashSet<UserInterfaceObject> currentOverUIObjects = new HashSet<UserInterfaceObject>();

        /// <summary>
        /// The user interface objects that are awaiting a mouse enter call.
        /// </summary>
        private HashSet<UserInterfaceObject> todoMouseEnter = new HashSet<UserInterfaceObject>();

        /// <summary>
        /// Gets a value that indicates whether the virtual screen is enabled.
        /// </summary>
        public bool IsScreenEnabled
        {
            get { return screenEnabled; }
        }

        /// <summary>
        /// Gets a reference to the virtual screen's rendering camera instance.
        /// </summary>
        public Camera VirtualCamera
        {
            get { return virtualCamera; }
        }

        /// <summary>
        /// Gets a reference to the virtual screen's material instance.
        /// </summary>
        public Material VirtualScreenMaterial
        {
            get { return virtualScreenMaterial; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the virtual screen is allowed to raycast against mouse/touch inputs.
        /// </summary>
        public bool MouseRaycastsEnabled
        {
            get
            {
                return allowMouseRaycasts;
            }
            set
            {
                allowMouseRaycasts = value;
            }
        }

        /// <summary>
        /// A function that can be used to indicate that the user interface elements on the virtual screen should not receive any inputs during the current frame. This value is reset at the end of each frame so must be re-enabled in relevant raycasting systems.
        /// </summary>
        public void BlockUserInterfaceObjectInputsThisFrame()
        {
            // The flag is read and cleared by the next OnUserInterfaceObjectMouseOver, so the
            // block lasts for a single pass.
            blockInputs = true;
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not the virtual screen render texture should be used in the virtual screen. This flag can be changed at runtime to achieve complex effects on the virtual screen.
        /// </summary>
        public bool DisableVirtualScreenTexture
        {
            get
            {
                return disableVirtualScreenTexture;
            }
            set
            {
                disableVirtualScreenTexture = value;
                // This reapplies the material texture; the change only shows in play mode.
                UpdateVirtualScreenParameters();
            }
        }

        /// <summary>
        /// A function that can be used by an external source to obtain the current virtual screen point. This operation is primarily used by the raycast system.
        /// </summary>
        /// <param name="point">The out 2D virtual screen point, represented as viewport point in screen space.</param>
        /// <returns>A value indicating whether the virtual screen point is valid.</returns>
        public bool GetVirtualScreenPoint(out Vector2 point)
        {
            // The point is in the virtual camera's pixels, as set by ViewportToScreenPoint. The
            // stored Vector3 loses its z here.
            point = virtualScreenPoint;
            return isScreenPointValid;
        }

        /// <summary>
        /// Gets a value indicating what the current aspect ratio of the screen is. If the screen is set to by a custom aspect ratio, it will use the registered custom aspect.
        /// </summary>
        public float VirtualAspectRatio
        {
            get
            {
                if (screenAspectRatio == AspectRatios.Custom)
                    return customAspectRatio;

                // Custom is checked first because its index, 4, is past the end of
                // aspectRatioValues.
                return aspectRatioValues[(int)screenAspectRatio];
            }
        }

        /// <summary>
        /// The event that is invoked with the virtual screen material after the virtual screen has been initialised.
        /// </summary>
        [SerializeField]
        public OnRenderVirtualScreenEvent OnPostVirtualScreenInitialisation = new OnRenderVirtualScreenEvent();

        /// <summary>
        /// An array of aspect ratio values that are able to be set by the virtual monitor system.
        /// </summary>
        private float[] aspectRatioValues = { 1.7778f, 1.6f, 1.3333f, 1f };

        /// <summary>
        /// Sets the virtual monitor's rendering aspect ratio.
        /// </summary>
        /// <param name="aspectRatio">The desired aspect ratio.</param>
        /// <param name="customRatio">The custom aspect ratio, if set by the aspectRatio value. This value is ignored if the aspectRatio parameter is not set to custom.</param>
        public void SetVirtualScreenParameters(AspectRatios aspectRatio, float customRatio = 1f)
        {
            // This rebuilds the mesh, camera aspect and render texture, then notifies listeners on
            // every call, even when the values are unchanged.
            screenAspectRatio = aspectRatio;
            customAspectRatio = customRatio;
            InitialiseVirtualScreen();
            OnPostVirtualScreenInitialisation.Invoke(virtualScreenMaterial);
        }

        /// <summary>
        /// A previous value cache for the virtual screen width. If changed, the screen adjusts accordingly.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        private float previousVirtualScreenWidth = -1f;

        /// <summary>
        /// Gets or sets a value that controls the width of the virtual screen. Alternatively use the height (by dividing the aspect ratio).
        /// </summary>
        [SerializeField]
        private float virtualScreenWidth = 1f;

        /// <summary>
        /// The vertical rendering resolution of the virtual screen. The horizontal resolution is calculated from the aspect ratio.
        /// </summary>
        [SerializeField]
        private int screenVerticalResolution = 1080;

        /// <summary>
        /// A flag indicating whether or not the virtual screen texture coordinates should be clamped at edge extents. Although disabling this will produce some rendering artefacts on areas of lower relevance on the texture (which may show through on close-up), the usage of this is to allow texture stretching to occur.
        /// </summary>
        [SerializeField]
        private bool clampVirtualTexture = true;

        /// <summary>
        /// A function that can be used to enable the rendering of the virtual screen.
        /// </summary>
        public void EnableVirtualScreen()
        {
            // The camera is only switched on here when the update countdown allows a render;
            // otherwise OnUserInterfaceObjectUpdate enables it later.
            screenEnabled = true;
            
            if (frames <= 0)
                virtualCamera.enabled = true;

            // An empty or unknown property name falls back to mainTexture.
            if(string.IsNullOrEmpty(materialTextureProperty) || !virtualScreenMaterial.HasProperty(materialTextureProperty))
                virtualScreenMaterial.mainTexture = virtualScreenRenderTexture;
            else
                virtualScreenMaterial.SetTexture(materialTextureProperty, virtualScreenRenderTexture);
        }

        /// <summary>
        /// A function that can be used to disable the rendering of the virtual screen
        /// </summary>
        public void DisableVirtualScreen()
        {
            screenEnabled = false;
            // The camera is switched off at once, whatever the countdown, and the material is left
            // without the render texture.
            virtualCamera.enabled = false;

            if (string.IsNullOrEmpty(materialTextureProperty) || !virtualScreenMaterial.HasProperty(materialTextureProperty))
                virtualScreenMaterial.mainTexture = null;
            else
                virtualScreenMaterial.SetTexture(materialTextureProperty, null);
        }

        /// <summary>
        /// Initialises the virtual screen when the world control starts.
        /// </summary>
        protected override void OnWorldControlStart()
        {
            InitialiseVirtualScreen();
            OnPostVirtualScreenInitialisation.Invoke(virtualScreenMaterial);
        }

        /// <summary>
        /// Callback method executed when a Screen Resolution Change event occurs. This causes a virtual screen re-initialisation procedure.
        /// </summary>
        private void UnityEvents_OnResolutionChangedEvent()
        {
            InitialiseVirtualScreen();
        }

        /// <summary>
        /// Initialises and configures the virtual screen.
        /// </summary>
        private void InitialiseVirtualScreen()
        {
            if (virtualScreenRenderer == null)
                virtualScreenRenderer = GetComponent<Renderer>();

            // The camera drops the old render texture before CreateVirtualScreenRenderTexture
            // releases and destroys it, so it never targets a destroyed texture.
            virtualCamera.targetTexture = null;

            // The aspect ratio is set before the mesh is rebuilt and the texture created, since
            // the mesh height uses reverseAspectRatio and the texture width uses the same ratio.
            SetScreenCameraAspectRatios();

            UpdateVirtualScreenParameters(true);
            
            CreateVirtualScreenRenderTexture();

            // This is only assigned after Create, so the camera renders at the new size.
            virtualCamera.targetTexture = virtualScreenRenderTexture;

            // An empty or unknown property name falls back to mainTexture. When
            // disableVirtualScreenTexture is set, the material is left without the render texture.
            if (string.IsNullOrEmpty(materialTextureProperty) || !virtualScreenMaterial.HasProperty(materialTextureProperty))
                virtualScreenMaterial.mainTexture = disableVirtualScreenTexture ? null : virtualScreenRenderTexture;
            else
                virtualScreenMaterial.SetTexture(materialTextureProperty, disableVirtualScreenTexture ? null : virtualScreenRenderTexture);

            MeshCollider collider = GetComponent<MeshCollider>();
            if (enableMouseInputRaycasts)
            {
                if (collider == null)
                    collider = gameObject.AddComponent<MeshCollider>(); 

                // Clearing first makes the collider rebuild from the mesh even when the same mesh
                // instance is assigned again.
                collider.sharedMesh = null;
                if (virtualScreenRenderer is SkinnedMeshRenderer)
                    collider.sharedMesh = (virtualScreenRenderer as SkinnedMeshRenderer).sharedMesh;
                else
                    collider.sharedMesh = GetComponent<MeshFilter>().sharedMesh;
            }
            else
            {
                SmartDestroy(collider);
            }

            if (!maintainMeshRendererSettings)
            {
                virtualScreenRenderer.receiveShadows = false;
                virtualScreenRenderer.castShadows = false;
            }
        }

        /// <summary>
        /// Callback implementation for when a user interface object is updated at runtime each frame.
        /// </summary>
        public override void OnUserInterfaceObjectUpdate()
        {
            // Determines when the screen rendering process should begin and process frames.
            frames--;
            
            // This is the countdown between virtual camera renders. With updateRate 3, frames
            // reads -1, then 2, 1, 0, so the camera is on for one update in three. An updateRate
            // of 0 or 1 keeps it on every update.
            if (frames <= 0)
            {
                // The camera renders when the screen renderer is visible, or always when
                // disableCameraOptimisations is set. While the countdown is above zero, or while
                // the renderer is hidden with optimisations on, the camera is switched off below.
                if (!disableCameraOptimisations && virtualScreenRenderer.isVisible || disableCameraOptimisations)
                {
                    if (!virtualCamera.enabled)
                        virtualCamera.enabled = true;

                    frames = updateRate;
                    return;
                }
            }

            if (virtualCamera.enabled)
                virtualCamera.enabled = false;
        }

        /// <summary>
        /// Sets the aspect ratios of all cameras involved in rendering the virtual screen.
        /// </summary>
        private void SetScreenCameraAspectRatios()
        {
            // A customAspectRatio of 0 makes reverseAspectRatio infinite.
            currentAspectRatio = screenAspectRatio == AspectRatios.Custom ? customAspectRatio : aspectRatioValues[(int)screenAspectRatio];
            reverseAspectRatio = 1f / currentAspectRatio;

            // Sets the virtual camera rendering aspect ratio to the virtual monitor.
            if (virtualCamera != null)
                virtualCamera.aspect = currentAspectRatio;
        }

        /// <summary>
        /// A function that updates the virtual monitor's parameters, including its aspect ratio and its UV coordinates. This function applies changes when the virtual monitor has detected changes.
        /// </summary>
        private void UpdateVirtualScreenParameters(bool forceUpdate = false)
        {
            // This also runs from enable and validation, before InitialiseVirtualScreen, so the
            // renderer is fetched here as well.
            if(virtualScreenRenderer == null)
                virtualScreenRenderer = GetComponent<Renderer>();
            
            bool isSkinnedRenderer = virtualScreenRenderer is SkinnedMeshRenderer;
            if (isSkinnedRenderer && useOwnMesh == false)
            {
                useOwnMesh = false;
                Debugging.Log("Virtual screen with skinned mesh must use own mesh!", Debugging.MessageTypes.Warning);
            }

            MeshFilter filter = GetComponent<MeshFilter>();
            if (!useOwnMesh)
            {
                if (filter == null)
                    filter = gameObject.AddComponent<MeshFilter>();

                if (virtualScreenMesh == null)
                    virtualScreenMesh = SpecialEffectsManager.GetQuadMesh();
            }

            virtualScreenRenderer.sharedMaterial = virtualScreenMaterial;

            // The previous values are serialised, so the mesh is only rebuilt when the width or
            // aspect ratio has changed, or when InitialiseVirtualScreen forces it.
            if (forceUpdate || virtualScreenWidth != previousVirtualScreenWidth || screenAspectRatio != previousAspectRatio)
            {
                SetScreenCameraAspectRatios();

                // Width is kept at 0.01 or more so the mesh never collapses. Height follows the
                // ratio: a width of 2 at 16:9 gives 2 × 0.5625 = 1.125.
                virtualScreenWidth = Mathf.Max(0.01f, virtualScreenWidth);
                previousVirtualScreenWidth = virtualScreenWidth;
                previousAspectRatio = screenAspectRatio;

                float normalisedVirtualScreenWidth = virtualScreenWidth;
                float normalisedVirtualScreenHeight = normalisedVirtualScreenWidth * reverseAspectRatio;

                if (!useOwnMesh)
                {
                    Mesh ghostMesh = filter.sharedMesh;             
                    // The filter's current mesh is destroyed before a fresh copy of the template
                    // is made. Repeated rebuilds therefore do not pile up meshes, and the template
                    // itself is never scaled.
                    SmartDestroy(ghostMesh);

                    ghostMesh = Instantiate(virtualScreenMesh);
                    ghostMesh.name = "Virtual screen mesh";

                    // Scale the mesh to the appropriate size. Done here because the transforms are not correctly setup yet when we scale them. Scaling a scalable/deforming mesh will not appear correctly.
                    MeshUtilities.ScaleMesh(ref ghostMesh, scale: new Vector3(normalisedVirtualScreenWidth, normalisedVirtualScreenHeight, 1f));

                    filter.sharedMesh = ghostMesh;
                }
            }

            // Cache the screen mesh data used for virtual position lookups.
            Mesh screenMesh = null;
            if (isSkinnedRenderer)
            {
                screenMesh = (virtualScreenRenderer as SkinnedMeshRenderer).sharedMesh;
            }
            else if(filter != null)
            {
                screenMesh = filter.sharedMesh;
            }

            if (screenMesh != null)
            {
                // Mesh.vertices, uv and triangles each return a new array, so they are read once
                // here instead of on every position lookup.
                meshVertices = screenMesh.vertices;
                meshUVs = screenMesh.uv;
                meshTriangles = screenMesh.triangles;
            }

            // The material texture is only written in play mode; outside it the material keeps
            // whatever texture it already has.
            if (Application.isPlaying)
            {
                if (string.IsNullOrEmpty(materialTextureProperty) || !virtualScreenMaterial.HasProperty(materialTextureProperty))
                    virtualScreenMaterial.mainTexture = disableVirtualScreenTexture ? null : virtualScreenRenderTexture;
                else
                    virtualScreenMaterial.SetTexture(materialTextureProperty, disableVirtualScreenTexture ? null : virtualScreenRenderTexture);
            }
        }

        public void GetVirtualScreenSize(out int width, out int height)
        {
            // With forcePowerOfTwo, each side snaps to the nearest power of two. At 4:3, 1080 rows
            // give 1440 × 1080, which becomes 1024 × 1024. A side that is already a power of two
            // is kept, even above 2048.
            if (forcePowerOfTwo)
            {
                height = screenVerticalResolution;
                width = Mathf.CeilToInt(height * VirtualAspectRatio);
                
                // If height is not power of two, use the closest power of two.
                if (!Mathf.IsPowerOfTwo(height))
                    height = Mathf.Min(2048, Mathf.ClosestPowerOfTwo(height));

                if (!Mathf.IsPowerOfTwo(width))
                    width = Mathf.Min(2048, Mathf.ClosestPowerOfTwo(width));
            }
            else
            {
                // Calculate the horizontal resolution
                height = screenVerticalResolution;
                // At 4:3, 1080 rows give CeilToInt(1080 × 1.3333) = 1440 columns.
                width = Mathf.CeilToInt(height * VirtualAspectRatio);
            }
        }

        /// <summary>
        /// Creates the render texture for the virtual monitor, depending on the screen resolution.
        /// </summary>
        private void CreateVirtualScreenRenderTexture()
        {
            // The old texture's GPU memory is released before the object is destroyed.
            if (!IsNullOrDestroyed(virtualScreenRenderTexture))
            {
                virtualScreenRenderTexture.Release();
                SmartDestroy(virtualScreenRenderTexture);
            }

            int screenWidth = 0;
            int screenHeight = 0;
            GetVirtualScreenSize(out screenWidth, out screenHeight);

            // A depth argument of 0 creates the texture without a depth buffer.
            virtualScreenRenderTexture = new RenderTexture(screenWidth, screenHeight, 0, RenderTextureFormat.ARGB32);
            virtualScreenRenderTexture.filterMode = FilterMode.Trilinear;
            virtualScreenRenderTexture.anisoLevel = 16;
            virtualScreenRenderTexture.wrapMode = clampVirtualTexture ? TextureWrapMode.Clamp : TextureWrapMode.Repeat;
            
            virtualScreenRenderTexture.Create();
            virtualScreenRenderTexture.name = "Virtual screen RT";
        }

        /// <summary>
        /// Gets a read only hash set to current over user interface objects.
        /// </summary>
        /// <remarks>
        /// This HashSet cannot be changed, so don't try.
        /// </remarks>
        public ReadOnlyHashSet<UserInterfaceObject> CurrentOverUIObjects
        {
            get
            {
                // The wrapper is built once over overUIObjects. That set is only cleared and
                // refilled in place, never replaced.
                if (readOnlyOverUIObjects == null)
                    readOnlyOverUIObjects = new ReadOnlyHashSet<UserInterfaceObject>(overUIObjects);

                return readOnlyOverUIObjects;
            }
        }

        /// <summary>
        /// Converts virtual UVs to a coordinate offset by the material's texture offset.
        /// </summary>
        /// <param name="coord">The coordinate to convert.</param>
        /// <param name="rotate">A value that indicates whether to reverse the offset or not.</param>
        private Vector3 ConvertCoordinates(Vector3 coord, bool rotate)
        {
            // Apply the virtual monitor's position.
            Vector3 offset = Vector3.zero;

            // Without a property name no texture offset is applied, even if the main texture has
            // one.
            if (string.IsNullOrEmpty(materialTextureProperty))
                return coord;
            
            offset = (Vector3)virtualScreenMaterial.GetTextureOffset(materialTextureProperty);
            if (offset == Vector3.zero)
                return coord;

            // rotate flips the direction. With an offset of (0.1, 0), UV 0.3 maps to viewport 0.4
            // on the way in, and viewport 0.4 maps back to UV 0.3 on the way out.
            if(rotate)
                offset = -offset;

            // Translate the virtual image onto the external image.
            return coord + offset;
        }

        /// <summary>
        /// Triggers when the user's mouse is over the virtual monitor. This emulates raycasting across a textured virtual monitor.
        /// </summary>
        /// <param name="mousePosition">The mouse position in screen space.</param>
        /// <param name="localPosition">The mouse's local position in the virtual monitor's space.</param>
        protected override void OnUserInterfaceObjectMouseOver(Vector3 mousePosition, Vector3 localPosition)
        {
            if (!enableMouseInputRaycasts)
                return;

            if (!allowMouseRaycasts)
                return;

            if(cachedCollider == null)
                cachedCollider = GetComponent<MeshCollider>();

            // Raycast against the virtual monitor's case
            Ray ray = worldCamera.ScreenPointToRay(mousePosition);

            RaycastHit hit;

            // The ray length is the world camera's clip range, far minus near.
            if (cachedCollider.Raycast(ray, out hit, worldCamera.farClipPlane - worldCamera.nearClipPlane))
            {
                // The set is only cleared on a hit. On a miss it keeps the last frame's objects,
                // so no exits are sent here; exits for a pointer leaving the screen come from
                // OnUserInterfaceObjectMouseExit.
                currentOverUIObjects.Clear();

                // Store screen point for use with GetVirtualScreenPoint()
                Vector3 virtualCoordinates = ConvertCoordinates(new Vector3(hit.textureCoord.x, hit.textureCoord.y, 0), false);
                // The hit UV becomes a viewport point, then a pixel in the virtual camera's
                // target. UV (0.5, 0.5) on a 1440 × 1080 texture gives (720, 540).
                Vector3 virtualPoint = virtualCamera.ViewportToScreenPoint(virtualCoordinates);

                // Undo the perspective projection that will occur in the virtual space. Since this is on a virtual surface, there's different perspective that we need to apply.
                ray = virtualCamera.ScreenPointToRay(virtualPoint);

                // Only layers the virtual camera renders can be hit. While blockInputs is set no
                // object is hovered, but the screen point is still stored below for the raycaster.
                if (Physics.Raycast(ray, out hit, virtualCamera.farClipPlane - virtualCamera.nearClipPlane, virtualCamera.cullingMask) && !blockInputs)
                {
                    UserInterfaceObject uiObject = hit.transform.GetComponent<UserInterfaceObject>();

                    if (uiObject != null && uiObject.IsActive && uiObject.IsValidForActiveGameState)
                    {
                        // Only objects not hovered in the last frame get an enter call. They are
                        // queued so that enters run after this frame's exits.
                        if (!overUIObjects.Contains(uiObject))
                            todoMouseEnter.Add(uiObject);

                        // Pass returned virtual screen co-ordinates and normal to any child UI components
                        var child = uiObject as IVirtualScreenUserInterfaceObject;
                        if (child != null)
                        {
                            // Get the normal
                            Vector3 normal = Vector3.zero;
                            Vector3 point = GetWorldPositionAndNormalForVirtualPosition(hit.point, out normal);
                            // The hit object's position is mapped through the virtual camera onto
                            // the screen surface and passed on as its centre.
                            Vector3 VirtualScreenCenter = GetWorldPositionForVirtualPosition(hit.transform.position);

                            child.SetVirtualScreenInputParameters(point, VirtualScreenCenter, normal);
                        }
                        // The object receives the point in virtual camera pixels and the hit in
                        // its own local space.
                        uiObject.ProcessOnMouseOver(virtualPoint, uiObject.transform.InverseTransformPoint(hit.point), true);

                        currentOverUIObjects.Add(uiObject);
                    }
                }

                // Store this for returning to the other functions.
                virtualScreenPoint = virtualPoint;
                isScreenPointValid = true;
            }
            else
            {
                virtualScreenPoint = Vector3.zero;
                isScreenPointValid = false;
            }

            // Wherever we haven't collided with past frame, we need to call mouse Exit function.
            foreach (UserInterfaceObject userInterfaceObject in overUIObjects)
            {
                // Destroyed objects compare equal to null in Unity and are skipped.
                if (userInterfaceObject == null)
                    continue;

                if (!currentOverUIObjects.Contains(userInterfaceObject))
                {
                    userInterfaceObject.ProcessOnMouseExit();
                }
            }

            // Call mouseEnters
            foreach (UserInterfaceObject interfaceObject in todoMouseEnter)
            {
                if (interfaceObject != null)
                    interfaceObject.ProcessOnMouseEnter();
            }

            todoMouseEnter.Clear();

            // Update hit targets
            overUIObjects.Clear();
            // This frame's set becomes the reference for the next frame's exit and enter checks.
            // blockInputs is then cleared, so a block covers a single pass.
            overUIObjects.UnionWith(currentOverUIObjects);

            // Reset input blockage flag.
            blockInputs = false;
        }

        /// <summary>
        /// Triggers when the user's mouse has exited the virtual monitor.
        /// </summary>
        protected override void OnUserInterfaceObjectMouseExit()
        {
            if (!enableMouseInputRaycasts)
                return;

            if (!allowMouseRaycasts)
                return;

            // Custom mouse exit, to handle when clicky
            if (overUIObjects.Count > 0)
            {
                // Go through the last things that we were hitting, and then call the exit function for them
                foreach (UserInterfaceObject uiElement in overUIObjects)
                {
                    // Every object still hovered gets an exit call when the pointer leaves the
                    // screen.
                    uiElement.ProcessOnMouseExit();
                }
            }

            overUIObjects.Clear();
            currentOverUIObjects.Clear();

            // The raycaster stops using the point; virtualScreenPoint keeps its last value.
            isScreenPointValid = false;
        }

        /// <summary>
        /// Triggers when a property value of the user interface object has been changed in a Unity MonoBehaviour Inspector window.
        /// </summary>
        protected override void OnUserInterfaceObjectValidate()
        {
            // Respond to changes
            UpdateVirtualScreenParameters();
        }

        protected override void OnUserInterfaceEnable()
        {
            UpdateVirtualScreenParameters();

            // The handler is added on enable and removed on disable, so repeated enabling does not
            // add it twice.
            Events.OnResolutionChangedEvent += UnityEvents_OnResolutionChangedEvent;
        }

        protected override void OnUserInterfaceDisable()
        {
            base.OnUserInterfaceDisable();
            Events.OnResolutionChangedEvent -= UnityEvents_OnResolutionChangedEvent;
        }

        protected override void OnUserInterfaceBecameVisible()
        {
            if (!screenEnabled)
                return;

            // When the screen becomes visible again, the camera only restarts if the countdown
            // allows a render. While the screen is disabled, neither visibility change touches the
            // camera.
            if (virtualCamera != null && frames <= 0)
                virtualCamera.enabled = true;
        }

        protected override void OnUserInterfaceBecameInvisible()
        {
            if (!screenEnabled)
                return;

            // With disableCameraOptimisations set, the camera keeps rendering while hidden.
            if (!disableCameraOptimisations && virtualCamera != null)
                virtualCamera.enabled = false;
        }

        /// <summary>
        /// An immutable pair of world position and normal on the screen surface, returned by
        /// GetWorldPositionAndNormalForVirtualPosition.
        /// </summary>
        public struct VirtualScreenPositionData
        {
            public VirtualScreenPositionData(Vector3 pos, Vector3 norm)
            {
                WorldPosition = pos;
                Normal = norm;
            }

            public readonly Vector3 WorldPosition;
            public readonly Vector3 Normal;
        }

        public Vector3 GetWorldPositionForVirtualPosition(Vector3 position)
        {
            Vector3 localNormal;
            return GetWorldPositionAndNormalForVirtualPosition(position, out localNormal);
        }

        public Vector3 GetWorldPositionAndNormalForVirtualPosition(Vector3 position, out Vector3 normal)
        {
            // This maps a point in the virtual scene onto the screen mesh. It goes through the
            // virtual camera viewport, removes the texture offset, finds the mesh position with
            // that UV, then converts it to world space.
            Vector3 viewportPosition = ConvertCoordinates(virtualCamera.WorldToViewportPoint(position), true);

            Vector3 localPositionOnMesh = Vector3.zero;
            normal = Vector3.zero;

            MeshUtilities.GetLocalPositionForUV(meshTriangles, meshUVs, meshVertices, viewportPosition, out localPositionOnMesh, out normal);
            localPositionOnMesh = transform.TransformPoint(localPositionOnMesh);
            // TransformVector applies the transform's scale, so the normal's length follows that
            // scale.
            normal = transform.TransformVector(normal);

            return localPositionOnMesh;
        }

        /// <summary>
        /// This is the same mapping as the out parameter overload, with the position and normal
        /// returned together.
        /// </summary>
        public VirtualScreenPositionData GetWorldPositionAndNormalForVirtualPosition(Vector3 position)
        {
            Vector3 viewportPosition = ConvertCoordinates(virtualCamera.WorldToViewportPoint(position), true);

            Vector3 localPositionOnMesh = Vector3.zero;
            Vector3 normal = Vector3.zero;

            MeshUtilities.GetLocalPositionForUV(meshTriangles, meshUVs, meshVertices, viewportPosition, out localPositionOnMesh, out normal);
            localPositionOnMesh = transform.TransformPoint(localPositionOnMesh);
            normal = transform.TransformVector(normal);

            return new VirtualScreenPositionData(localPositionOnMesh, normal);
        }
    }

    /// <summary>
    /// A world control sub-type that is bound to a strongly-typed game entity on the same game object.
    /// </summary>
    public abstract class WorldControl<TGameEntity> : WorldControl where TGameEntity : Entities.GameEntity
    {
        private TGameEntity entity;

        /// <summary>
        /// Sealed here so that subtypes do not generate and attach a game entity.
        /// </summary>
        protected sealed override void GenerateAndAttachGameEntity()
        {

        }

        /// <summary>
        /// Gets the game entity attached to this world control's game object.
        /// </summary>
        public TGameEntity Entity
        {
            get
            {
                // Unity's null check also treats a destroyed component as null, so it is fetched
                // again.
                if (entity == null)
                    entity = GetComponent<TGameEntity>();

                return entity;
            }
        }
    }
}
