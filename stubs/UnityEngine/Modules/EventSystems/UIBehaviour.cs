// Stand-in for UnityEngine.EventSystems.UIBehaviour (engine UI module): the base of UI
// components, with the engine's message methods as overridable hooks.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnRectTransformDimensionsChange() { }
        protected virtual void OnTransformParentChanged() { }

        /// <summary>True while the component is enabled on an active object.</summary>
        public virtual bool IsActive() { return isActiveAndEnabled; }

        public bool IsDestroyed() { return this == null; }
    }
}
