// Stand-in for Sunshine (volumetric light scattering): the scene component and the camera components
// keep their settings and draw nothing.
using UnityEngine;

public class Sunshine : MonoBehaviour
{
    /// <summary>Strength of the light scattering.</summary>
    public float ScatterIntensity = 1f;

    /// <summary>How fast the overcast pattern drifts across the scattering.</summary>
    public Vector3 ScatterOvercastMovement;
}

/// <summary>Sunshine's camera component, switched on and off with the effect.</summary>
public class SunshineCamera : MonoBehaviour
{
}

/// <summary>Sunshine's post-process pass on the camera, switched on and off with the effect.</summary>
public class SunshinePostprocess : MonoBehaviour
{
}
