/*
 * Copies the inspector's sky, ground and bounce lighting settings into global shader properties
 * that any shader may read by name. OnValidate does the copying, so edits in the editor apply at
 * once. OnEnable calls it so the values are pushed again each time the component is enabled at
 * runtime.
 */
using UnityEngine;
using Dalrolin.Unity;

public class HemisphereAmbientLighting : MonoBehaviourBase
{
    #region Editor Fields

    [SerializeField, Range(0f, 1f)]
    private float globalAmbientLighting = 1;

    [SerializeField]
    private Vector3 skyVector = new Vector3(0f, 1f, 0f);

    [SerializeField]
    private Color skyColour = Color.blue;

    [SerializeField, Range(0f, 1f)]
    private float skyIntensity = 1f;

    [SerializeField]
    private Vector3 groundVector = new Vector3(0f, -1f, 0f);

    [SerializeField]
    private Color groundColour = Color.blue;

    [SerializeField, Range(0f, 1f)]
    private float groundIntensity = 1f;

    [SerializeField]
    private Color bounceModulationColour = Color.white;

    [SerializeField, Range(0f, 1f)]
    private float bounceIntensity = 1f;

    /// <summary>
    /// Unlike the other ranged values this one may go negative, down to -1.
    /// </summary>
    [SerializeField, Range(-1f, 1f), Tooltip("Limits bounce attenuation from directional light sources.")]
    private float directionalBounceAttenuationLimit = 0.2f;

    #endregion Editor Fields

    #region Mono Behaviours Methods

    /// <summary>
    /// OnValidate runs in the editor when the component loads or a value changes; OnEnable also
    /// pushes the globals at runtime.
    /// </summary>
    void OnValidate()
    {
        // Globals are shared by all shaders, so with several of these components the one that last
        // ran OnValidate or OnEnable sets the values.
        Shader.SetGlobalFloat("_HALIntensity", globalAmbientLighting);
        
        Shader.SetGlobalVector("_SkyLightVector", skyVector);
        Shader.SetGlobalColor("_SkyColour", skyColour);
        Shader.SetGlobalFloat("_SkyIntensity", skyIntensity);

        Shader.SetGlobalVector("_GroundVector", groundVector);
        Shader.SetGlobalColor("_GroundColour", groundColour);
        Shader.SetGlobalFloat("_GroundIntensity", groundIntensity);

        Shader.SetGlobalColor("_BounceModColour", bounceModulationColour);
        Shader.SetGlobalFloat("_BounceIntensity", bounceIntensity);
        Shader.SetGlobalFloat("_AttenuationLimit", directionalBounceAttenuationLimit);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // base.OnEnable runs first, then the same push that an inspector edit triggers.
        OnValidate();
    }

    #endregion Mono Behaviours Methods
}
