using UnityEngine;
using Dalrolin.Unity;
using Dalrolin.Unity.UserInterface;

/// <summary>
/// Full-screen pass that draws fading highlights on the left and right edges in highlightColour.
/// </summary>
[ExecuteInEditMode]
public class EdgeHighlightEffect : MonoBehaviourBase
{
    [SerializeField]
    Shader effectShader;

    [SerializeField]
    Color highlightColour = UserInterfaceManager.Colours.Cyan;

    [SerializeField]
    float solidColourRange = 0.1f;

    [SerializeField, Range(0f, 1f)]
    float leftAlpha = 1f;

    [SerializeField, Range(0f, 1f)]
    float rightAlpha = 1f;

    [SerializeField]
    float fadeSpeed = 7.5f;

    [SerializeField, HideInInspector]
    Material effectMaterial;

    public bool ShowRightHighlight;
    public bool ShowLeftHighlight;

    /// <summary>
    /// The alphas are animated inside OnRenderImage, so the fades only advance while this camera
    /// renders.
    /// </summary>
    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        // Instiate the effect shader to the effect material if it is null.

        if (effectMaterial == null)
            effectMaterial = new Material(effectShader);

        // Animate alpha values for left and right.

        if (ShowLeftHighlight)
        {
            // At the default fadeSpeed of 7.5, a full fade from 0 to 1 takes about 0.13 s.
            leftAlpha = Mathf.MoveTowards(leftAlpha, 1f, fadeSpeed * Time.deltaTime);
        }
        else
        {
            leftAlpha = Mathf.MoveTowards(leftAlpha, 0f, fadeSpeed * Time.deltaTime);
        }

        if (ShowRightHighlight)
        {
            rightAlpha = Mathf.MoveTowards(rightAlpha, 1f, fadeSpeed * Time.deltaTime);
        }
        else
        {
            rightAlpha = Mathf.MoveTowards(rightAlpha, 0f, fadeSpeed * Time.deltaTime);
        }

        // Push the instance properties to the effect shader material.

        effectMaterial.SetColor("_HighlightColor", highlightColour);
        effectMaterial.SetFloat("_HighlightRange", solidColourRange);
        effectMaterial.SetFloat("_LeftAlpha", leftAlpha);
        effectMaterial.SetFloat("_RightAlpha", rightAlpha);

        // Run the material through the effect shader to produce the final render.

        Graphics.Blit(source, destination, effectMaterial);
    }

    /// <summary>
    /// Uses DestroyImmediate because this runs in edit mode. Nulling the field makes the next
    /// render build a new material.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();

        // Destroy the material temporary material if it is not null.

        if (effectMaterial != null)
            DestroyImmediate(effectMaterial);

        effectMaterial = null;
    }
}
