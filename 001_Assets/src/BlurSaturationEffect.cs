using UnityEngine;
using Dalrolin.Unity;

/// <summary>
/// Full-screen pass that applies saturation, brightness and blur through effectShader. It also runs
/// in the editor.
/// </summary>
[ExecuteInEditMode]
public class BlurSaturationEffect : MonoBehaviourBase
{
    #region Public Properties

    /// <summary>
    /// Gets or sets the saturation level.
    /// </summary>
    /// <value>The saturation.</value>
    public float Saturation
    {
        get
        {
            return saturation;
        }

        set
        {
            saturation = value;
        }
    }

    /// <summary>
    /// Gets or sets the blur level.
    /// </summary>
    /// <value>The blur.</value>
    public float Blur
    {
        get
        {
            return blur;
        }

        set
        {
            blur = value;
        }
    }

    /// <summary>
    /// Gets or sets the brightness level.
    /// </summary>
    /// <value>The brightness.</value>
    public float Brightness
    {
        get
        {
            return brightness;
        }

        set
        {
            brightness = value;
        }
    }

    #endregion Public Properties

    #region Serialized Fields

    [SerializeField]
    Shader effectShader;

    [SerializeField, Range(0f, 1f)]
    float saturation = 1f;

    [SerializeField, Range(0f, 1f)]
    float brightness = 1f;

    [SerializeField, Range(0f, 1f)]
    float blur;

    /// <summary>
    /// Serialized but hidden, so the instance created at render time stays with the component in
    /// edit mode.
    /// </summary>
    [SerializeField, HideInInspector]
    Material effectMaterial;

    #endregion Serialized Fields

    #region Mono Behaviours Methods

    /// <summary>
    /// The material is created lazily here because this runs in edit mode too, where Awake-time
    /// setup may not have happened.
    /// </summary>
    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        // Instiate the effect shader to the effect material if it is null.

        if (effectMaterial == null)
            effectMaterial = new Material(effectShader);

        // Push the instance properties to the effect shader material.

        effectMaterial.SetFloat("_Saturation", saturation);
        effectMaterial.SetFloat("_Brightness", brightness);
        effectMaterial.SetFloat("_Blur", blur);

        // Run the material through the effect shader to produce the final render.

        Graphics.Blit(source, destination, effectMaterial);
    }

    /// <summary>
    /// DestroyImmediate is used because Destroy is not allowed in edit mode. The field is nulled so
    /// the next render recreates the material.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();

        // Destroy the material temporary material if it is not null.

        if (effectMaterial != null)
            DestroyImmediate(effectMaterial);

        effectMaterial = null;
    }

    #endregion Mono Behaviours Methods
}
