// Stand-in for Sonic Ether's Natural Bloom & Dirty Lens (the camera bloom effect): keeps its settings,
// draws nothing.
using UnityEngine;

public class SENaturalBloomAndDirtyLens : MonoBehaviour
{
    /// <summary>Strength of the bloom added to the image.</summary>
    public float bloomIntensity = 0.05f;
}
