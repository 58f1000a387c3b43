namespace Dalrolin.Unity.UserInterface
{
    using UnityEngine;

    /// <summary>
    /// An interface object on a virtual screen that is told where the pointer's hit lies on the
    /// screen's surface: the hit point, the object's centre mapped onto the surface, and the
    /// surface normal there.
    /// </summary>
    public interface IVirtualScreenUserInterfaceObject
    {
        void SetVirtualScreenInputParameters(Vector3 virtualScreenHitPosition, Vector3 virtualScreenTransformPosition, Vector3 virtualScreenNormal);
    }
}
