/*
 * Copies the Inspector-edited SpineFlipModifier onto the sibling MegaBookBuilder whenever Unity
 * validates this component, caching the builder on first use.
 */
using Dalrolin.Unity;
using UnityEngine;

public class MegaBookEditorHelper : MonoBehaviourBase
{
    public float SpineFlipModifier;
    private MegaBookBuilder mb;

    private void OnValidate()
    {
        if (mb == null)
        {
            mb = (MegaBookBuilder)GetComponent<MegaBookBuilder>();
        }

        mb.spineFlipModifier = SpineFlipModifier;
    }
}
