namespace Dalrolin.Unity
{
    using UnityEngine;

    /// <summary>
    /// An object whose per-frame update is driven by a manager instead of the engine. Managers
    /// skip it while it is inactive and drop it once it is destroyed.
    /// </summary>
    public interface IUnityUpdate
    {
        bool IsActive { get; }

        bool IsDestroyed { get; }

        void OnUnityUpdate();
    }

    /// <summary>
    /// As <see cref="IUnityUpdate"/>, for the late update that follows every update.
    /// </summary>
    public interface IUnityLateUpdate
    {
        bool IsActive { get; }

        bool IsDestroyed { get; }

        void OnUnityLateUpdate();
    }

    /// <summary>
    /// An object that receives mouse enter, over and exit from a manager's raycast instead of the
    /// engine's own mouse messages.
    /// </summary>
    public interface IUnityMouseEventHandler
    {
        bool IsActive { get; }

        void ProcessOnMouseEnter();

        void ProcessOnMouseOver(Vector3 mousePosition, Vector3 localPosition = new Vector3(), bool skipColliderHitCheck = false);

        void ProcessOnMouseExit();
    }
}
