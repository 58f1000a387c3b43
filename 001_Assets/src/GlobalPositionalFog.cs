using UnityEngine;
using Dalrolin.Unity;

/// <summary>
/// Image effect that fogs the scene by distance and/or height, using rays rebuilt every frame from
/// the camera's frustum corners.
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class GlobalPositionalFog : MonoBehaviourBase
{
    public FogModes FogMode = FogModes.Distance;

    public Shader FogShader;

    [HideInInspector]
    public float Height;

    #region Private Members

    Material fogMaterial;

    Camera fogCamera;

    Transform fogCameraTransform;

    float cameraNear = 0.5f;

    float cameraFar = 50.0f;

    float cameraFOV = 60.0f;

    float cameraAspectRatio = 1.333333f;

    #endregion Private Members

    #region Public Fields

    public float StartDistance = 200.0f;

    public float GlobalDensity = 1.0f;

    public float AmbientFog = 0.4f;

    [HideInInspector]
    public float HeightScale = 100.0f;

    public Color GlobalFogColour = Color.grey;

    #endregion Public Fields

    private bool CheckResources()
    {
        if (fogMaterial != null)
            DestroyImmediate(fogMaterial);

        // Load shader from reference and create material.

        fogMaterial = new Material(FogShader);

        // Get Transform and Camera components.

        if (fogCamera == null || fogCameraTransform == null)
        {
            // Initialise Camera field and Transform field.
            fogCamera = GetComponent<Camera>();
            fogCameraTransform = fogCamera.transform;
        }

        return true;
    }

    #region Mono Behaviour Methods

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        if (!CheckResources())
        {
            Graphics.Blit(source, destination);
            return;
        }

        // Get camera's properties.

        cameraNear = fogCamera.nearClipPlane;
        cameraFar = fogCamera.farClipPlane;
        cameraFOV = fogCamera.fieldOfView;
        cameraAspectRatio = fogCamera.aspect;

        // Set frustum corners matrix from the camera vectors.

        Matrix4x4 frustumCorners = Matrix4x4.identity;

        float halfFov = cameraFOV * 0.5f;

        // Calculate forward, up and right vectors which will be shared by all four frustum corners.

        Vector3 forwardVector = fogCameraTransform.right * cameraNear * Mathf.Tan(halfFov * Mathf.Deg2Rad) * cameraAspectRatio;
        Vector3 upVector = fogCameraTransform.up * cameraNear * Mathf.Tan(halfFov * Mathf.Deg2Rad);

        Vector3 tl = fogCameraTransform.forward * cameraNear - forwardVector + upVector;
        // Scales the corner rays from the near-plane length out to far-plane length. For example,
        // near 0.5 and far 50 give a factor of 100.
        float scale = tl.magnitude * cameraFar / cameraNear;

        tl.Normalize();
        tl *= scale;

        Vector3 tr = fogCameraTransform.forward * cameraNear + forwardVector + upVector;

        tr.Normalize();
        tr *= scale;

        Vector3 br = fogCameraTransform.forward * cameraNear + forwardVector - upVector;

        br.Normalize();
        br *= scale;

        Vector3 bl = fogCameraTransform.forward * cameraNear - forwardVector - upVector;

        bl.Normalize();
        bl *= scale;

        // The row order tl, tr, br, bl matches the vertex z values 0..3 in CustomGraphicsBlit,
        // which select each corner's ray.
        frustumCorners.SetRow(0, tl);
        frustumCorners.SetRow(1, tr);
        frustumCorners.SetRow(2, br);
        frustumCorners.SetRow(3, bl);

        fogMaterial.SetMatrix("_FrustumCornersWS", frustumCorners);
        fogMaterial.SetVector("_CameraWS", fogCameraTransform.position);

        // Finish calculations. ----------------------------------------------------------------------------

        // Move things to shader.

        // Adjust values as supplied by editor.

        fogMaterial.SetVector("_StartDistance", new Vector4(1f / StartDistance, scale - StartDistance));
        fogMaterial.SetVector("_Y", new Vector4(Height, 1f / HeightScale));
        // The inspector value is scaled down, so 1.0 reaches the shader as 0.01.
        fogMaterial.SetFloat("_GlobalDensity", GlobalDensity * 0.01f);
        fogMaterial.SetFloat("_AmbientFog", AmbientFog);
        fogMaterial.SetColor("_FogColor", GlobalFogColour);

        // Ready for render.

        CustomGraphicsBlit(source, destination, fogMaterial, (int)FogMode);
    }

    /// <summary>
    /// Custom graphics blit.
    /// Creates a fullscreen quad for the render texture.
    /// </summary>
    /// <param name="source">Render texture source.</param>
    /// <param name="destination">Render texture destination.</param>
    /// <param name="fxMaterial">fx material to use for the quad.</param>
    /// <param name="passNumber">pass number to use in the shader.</param>
    static void CustomGraphicsBlit(RenderTexture source, RenderTexture destination, Material fxMaterial, int passNumber)
    {
        // The destination must be the active target before the GL quad is drawn.
        RenderTexture.active = destination;

        fxMaterial.SetTexture("_MainTex", source);

        GL.PushMatrix();
        GL.LoadOrtho(); // Note: setup orthogonal projection

        fxMaterial.SetPass(passNumber); // set the pass

        GL.Begin(GL.QUADS);

        GL.MultiTexCoord2(0, 0.0f, 0.0f);
        // The z value carries the frustumCorners row for this corner rather than depth:
        // bottom-left is row 3.
        GL.Vertex3(0.0f, 0.0f, 3.0f);

        GL.MultiTexCoord2(0, 1.0f, 0.0f);
        GL.Vertex3(1.0f, 0.0f, 2.0f);

        GL.MultiTexCoord2(0, 1.0f, 1.0f);
        GL.Vertex3(1.0f, 1.0f, 1.0f);

        GL.MultiTexCoord2(0, 0.0f, 1.0f);
        GL.Vertex3(0.0f, 1.0f, 0.0f);

        GL.End();

        GL.PopMatrix();
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        if (fogMaterial != null)
            DestroyImmediate(fogMaterial);

        fogMaterial = null;
    }

    #endregion Mono Behaviour Methods

    #region Enums

    /// <summary>
    /// Explicit values because each one is a shader pass index.
    /// </summary>
    public enum FogModes
    {
        AbsoluteYAndDistance = 0,
        AbsoluteY = 1,
        Distance = 2,
        RelativeYAndDistance = 3,
    }

    #endregion Enums
}
