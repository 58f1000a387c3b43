/*
 * Renders the game through a resized virtual screen and drives its glitch effects. Nothing happens
 * until the camera manager raises its post-initialisation event. The handler then fetches the
 * cameras, picks aspect values from the serialized enum, and resizes the screen mesh. It creates a
 * render texture sized from those values, hands a copy of the effects material with that texture
 * to the effects controller, and starts a half-second flag sync plus two endless coroutines. Noise
 * and distortion are written to the copied material on a 0.07-second tick, while a separate
 * per-frame loop decays the signal spike.
 */
using Dalrolin.Unity;
using System.Collections;
using UnityEngine;
using ZafehouseDiaries.Unity.Cameras;

public class VirtualScreenManager : Singleton<VirtualScreenManager>
{
    public static float PassiveNoiseLevel
    {
        get
        {
            return Instance.passiveNoiseLevel;
        }
        set
        {
            Instance.passiveNoiseLevel = value;
        }
    }

    public static float BlackLevel
    {
        get
        {
            return Instance.blackLevel;
        }
        set
        {
            Instance.blackLevel = Mathf.Clamp01(value);
            // Before the camera event replaces visualEffectsMaterial with its copy, this writes to
            // the assigned material itself.
            Instance.visualEffectsMaterial.SetFloat("_Black", Instance.blackLevel);
        }
    }

    #region Serialized Fields

    [SerializeField]
    private bool disableVisualEffects;

    [SerializeField]
    private Material visualEffectsMaterial;

    [SerializeField]
    private Material virtualScreenMaterial;

    [SerializeField]
    private Camera visualEffectsCamera;

    [SerializeField]
    private GameObject virtualScreenGameObject;

    [SerializeField]
    private float virtualScreenWidth = 32f;

    [SerializeField]
    private AspectRatios screenAspectRatio;

    #endregion Serialized Fields

    #region Unserialized Fields

    float currentAspectRatio;

    float reverseAspectRatio;

    /// <summary>
    /// Indexed by the AspectRatios value, so order must match the enum: 16:9, 16:10, 4:3, 1:1; the
    /// second array holds height over width for the same entries.
    /// </summary>
    float[] aspectRatioValues = new float[] { 1.7778f, 16f / 10f, 1.3333f, 1f / 1f };

    float[] reverseAspectRatioValues = new float[] { 9f / 16f, 10f / 16f, 12f / 16f, 1f / 1f };

    #endregion Unserialized Fields

    #region Game Camera Variables

    const int maximumVirtualScreenVerticalResolution = 1080;

    private Camera gameCamera;

    private Camera uiCamera;

    private Camera worldCamera;

    private VisualEffectsController visualEffectsController;

    private RenderTexture virtualScreenRenderTexture;

    private Mesh virtualScreenMesh;

    #endregion Game Camera Variables

    #region Glitch Variables

    [SerializeField]
    Texture2D[] horrorTextures;

    [SerializeField, Range(0f, 1f)]
    float customNoiseValue;

    float spikeSignalValue;

    float noiseStrength = 0f;

    float blackLevel = 0f;

    float passiveNoiseLevel;

    bool horrorTextureActive = false;

    #endregion Glitch Variables

    #region Mono Behaviours Methods

    void Awake()
    {
        // All setup waits for this event because the cameras come from CameraManager.
        CameraManager.OnPostCameraInitialisation += CameraManager_OnPostCameraInitialisation;
    }

    void CameraManager_OnPostCameraInitialisation()
    {
        gameCamera = CameraManager.Camera;
        uiCamera = CameraManager.UserInterfaceCamera;
        worldCamera = CameraManager.WorldCamera;

        // Must run before the next two calls, which read currentAspectRatio and
        // reverseAspectRatio.
        SetScreenCameraAspectRatios();

        ConfigureVirtualScreen();
        CreateVirtualScreenRenderTexture();

        // Get VisualEffectsController and add if not present

        visualEffectsController = visualEffectsCamera.GetComponent<VisualEffectsController>();

        if (visualEffectsController == null)
            visualEffectsController = visualEffectsCamera.gameObject.AddComponent<VisualEffectsController>();

        // Create material instances for visual effects.

        visualEffectsMaterial = Instantiate(visualEffectsMaterial);

        // Pass required parameters to VisualEffectsController.

        visualEffectsController.SetVisualEffectsParameters(visualEffectsMaterial, virtualScreenMaterial, virtualScreenRenderTexture);
        // Marks the controller read-only in the inspector.
        visualEffectsController.hideFlags = HideFlags.NotEditable;

        // Copies the inspector's disable flag to the controller at once and then every half
        // second, so toggling it takes effect within 0.5 seconds.
        InvokeRepeating("CheckVisualEffectsState", 0f, 0.5f);

        // Execute glitch coroutines.

        StartCoroutine(UpdateVirtualScreenGlitching());
        StartCoroutine(DecaySignalSpike());
    }

    void CheckVisualEffectsState()
    {
        visualEffectsController.DisableVisualEffects = disableVisualEffects;
    }

    #endregion Mono Behaviours Methods

    #region Private Methods

    void SetScreenCameraAspectRatios()
    {
        // Casts the enum to an index; with Aspect4x3 this gives 1.3333 and 0.75.
        currentAspectRatio = aspectRatioValues[(int)screenAspectRatio];
        reverseAspectRatio = reverseAspectRatioValues[(int)screenAspectRatio];

        // Set the aspect ratios for the in-game camera and in-game UI camera.

        gameCamera.aspect = currentAspectRatio;
        uiCamera.aspect = currentAspectRatio;
    }

    void CreateVirtualScreenRenderTexture()
    {
        // Calculate resolution of render target.
        // Clamp resolution based on vertical resolution setting.

        int verticalRes = Mathf.Min(maximumVirtualScreenVerticalResolution, (int)worldCamera.pixelHeight);
        // A 1440-pixel-high world camera at 16:9 gives 1080 rows and (int)(1080 × 1.7778) = 1920
        // columns; a 720-pixel one at 16:10 gives 1152 × 720.
        int horizontalRes = (int)((float)verticalRes * currentAspectRatio);

        virtualScreenRenderTexture = new RenderTexture(horizontalRes, verticalRes, 0);

        virtualScreenRenderTexture.filterMode = FilterMode.Trilinear;
        virtualScreenRenderTexture.anisoLevel = 9;
        virtualScreenRenderTexture.Create();
        virtualScreenRenderTexture.name = "Virtual screen RT";
    }

    void ConfigureVirtualScreen()
    {
        // For convenience.

        Transform virtualScreenTransform = virtualScreenGameObject.transform;

        MeshFilter meshFilter = virtualScreenTransform.GetComponent<MeshFilter>();
        Collider virtualScreenCollider = virtualScreenTransform.collider;

        // We keep the width the same, and use thescreen aspect ratio to determine the height of the mesh.

        float virtualScreenMeshWidth = virtualScreenWidth;
        // With the default width of 32 and 4:3, the mesh height is 32 × 0.75 = 24.
        float virtualScreenMeshHeight = virtualScreenMeshWidth * reverseAspectRatio;

        virtualScreenTransform.localScale = Vector3.one;

        // Get the mesh filter on the virtual screen and resize the mesh.

        virtualScreenMesh = Instantiate(meshFilter.sharedMesh);
        virtualScreenMesh.name = "Virtual screen mesh";

        // The copy is scaled, not the shared mesh, so other users of the original mesh keep their
        // size; the reset scale above keeps the object's size equal to the scaled mesh.
        MeshUtilities.ScaleMesh(ref virtualScreenMesh, null, new Vector3(virtualScreenMeshWidth, virtualScreenMeshHeight, 1f));
        meshFilter.mesh = virtualScreenMesh;

        // Replace the virtual screen's collider with a mesh collider,
        // after resizing the mesh so that the collider mesh is correct.

        if (virtualScreenCollider != null)
            Destroy(virtualScreenCollider);

        // Destroy is deferred to the end of the frame, so the old collider and the new
        // MeshCollider briefly coexist.
        virtualScreenGameObject.AddComponent<MeshCollider>();
    }

    /// <summary>
    /// Decays the signal spike.
    /// </summary>
    /// <returns>Delay.</returns>
    IEnumerator DecaySignalSpike()
    {
        while (true)
        {
            if (spikeSignalValue > 0f)
            {
                // Falls by 0.25 times TimeManager.DeltaTime each frame and stops at zero; a spike
                // of 1 is gone once DeltaTime has summed to 4.
                spikeSignalValue = Mathf.Max(0f, spikeSignalValue - 0.25f * TimeManager.DeltaTime);
            }

            yield return null;
        }
    }

    IEnumerator UpdateVirtualScreenGlitching()
    {
        // Cached so each 0.07-second tick reuses one wait object.
        WaitForSeconds wfs = new WaitForSeconds(0.07f);

        while (true)
        {
            Vector4 randomVector = new Vector4(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0f, 0f);

            visualEffectsMaterial.SetVector("_Random4", randomVector);

            if (horrorTextureActive)
            {
                // While a horror texture is active the noise jumps randomly between 0.35 and 0.6,
                // ignoring both other sources.
                visualEffectsMaterial.SetFloat("_Noise", Random.Range(0.35f, 0.6f));
            }
            else
            {
                // If no custom noise value is set, use the noise strength parameter and
                // passive noise parameter to determine the noise setting.
                // Otherwise, use the value set by the editor/programmer.

                if (customNoiseValue == 0f)
                {
                    visualEffectsMaterial.SetFloat("_Noise", noiseStrength + passiveNoiseLevel);

                    // Passive noise only decays on ticks where it is used, by 0.1 times
                    // TimeManager.DeltaTime, never below zero.
                    passiveNoiseLevel = Mathf.Max(0f, passiveNoiseLevel - 0.1f * TimeManager.DeltaTime);
                }
                else
                {
                    visualEffectsMaterial.SetFloat("_Noise", customNoiseValue);
                }
            }

            if (horrorTextureActive)
            {
                visualEffectsMaterial.SetFloat("_DistortionLow", Mathf.Lerp(0f, 3f, Random.Range(0.8f, 1f)));
                visualEffectsMaterial.SetFloat("_DistortionHigh", Mathf.Lerp(0f, 4f, Random.Range(0.8f, 1f)));
                visualEffectsMaterial.SetFloat("_DistortionHorizontalSpeed", Mathf.Lerp(0f, 5f, Random.Range(0.25f, 0.45f)));
                // Random.Range(0, 0) returns 0, so the vertical speed here is always 0.
                visualEffectsMaterial.SetFloat("_DistortionVerticalSpeed", Mathf.Lerp(0f, 3.5f, Random.Range(0f, 0f)));
            }
            else if (spikeSignalValue > 0f)
            {
                // Distortion scales with the spike: at 0.5 these are 1.5, 2, 2.5 and 1.75.
                visualEffectsMaterial.SetFloat("_DistortionLow", Mathf.Lerp(0f, 3f, spikeSignalValue));
                visualEffectsMaterial.SetFloat("_DistortionHigh", Mathf.Lerp(0f, 4f, spikeSignalValue));
                visualEffectsMaterial.SetFloat("_DistortionHorizontalSpeed", Mathf.Lerp(0f, 5f, spikeSignalValue));
                visualEffectsMaterial.SetFloat("_DistortionVerticalSpeed", Mathf.Lerp(0f, 3.5f, spikeSignalValue));
            }
            else
            {
                // With no horror texture and no spike, all distortion is switched off.
                visualEffectsMaterial.SetFloat("_DistortionLow", 0f);
                visualEffectsMaterial.SetFloat("_DistortionHigh", 0f);
                visualEffectsMaterial.SetFloat("_DistortionHorizontalSpeed", 0f);
                visualEffectsMaterial.SetFloat("_DistortionVerticalSpeed", 0f);
            }

            yield return wfs;
        }
    }

    #endregion Private Methods

    #region Enums

    /// <summary>
    /// Values are used as array indices, so the member order must match the aspect tables.
    /// </summary>
    private enum AspectRatios
    {
        Aspect16x9,
        Aspect16x10,
        Aspect4x3,
        Aspect1x1
    }

    #endregion Enums
}
