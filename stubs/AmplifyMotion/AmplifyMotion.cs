// Stand-in for Amplify Motion (the camera motion-blur effect): the camera effect and the per-object
// component that registers a renderer with it. Registration is kept; nothing is blurred or drawn.
using System.Collections.Generic;
using UnityEngine;

public class AmplifyMotionEffect : MonoBehaviour
{
    /// <summary>The objects whose motion the effect tracks.</summary>
    internal static readonly List<AmplifyMotionObjectBase> RegisteredObjects = new List<AmplifyMotionObjectBase>();
}

/// <summary>Put on a moving renderer so its motion is tracked; it registers itself while enabled.</summary>
public class AmplifyMotionObjectBase : MonoBehaviour
{
    private void OnEnable()
    {
        if (!AmplifyMotionEffect.RegisteredObjects.Contains(this))
            AmplifyMotionEffect.RegisteredObjects.Add(this);
    }

    private void OnDisable()
    {
        UnRegister();
    }

    /// <summary>Stops tracking this object.</summary>
    public void UnRegister()
    {
        AmplifyMotionEffect.RegisteredObjects.Remove(this);
    }
}
