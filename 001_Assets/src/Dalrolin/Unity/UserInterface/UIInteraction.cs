namespace Dalrolin.Unity.UserInterface
{
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    /// <summary>
    /// Pointer callbacks for any graphic (images, text meshes). They go through the graphic's
    /// <see cref="UnityUIMouseInputHandler"/>, which is added when missing. With
    /// <c>replaceExisting</c> the callbacks the graphic already had for that event are dropped,
    /// so registering again does not call twice; without it the callback is added beside them.
    /// </summary>
    public static class UIInteraction
    {
        private static UnityUIMouseInputHandler GetInputHandler(Graphic graphic)
        {
            var handler = graphic.GetComponent<UnityUIMouseInputHandler>();
            if (handler == null)
            {
                handler = graphic.gameObject.AddComponent<UnityUIMouseInputHandler>();
            }
            // Pointer events only reach graphics that take part in raycasts.
            graphic.raycastTarget = true;
            return handler;
        }

        private static void Register(UnityUIMouseInputHandler.PointerEvent pointerEvent, UnityAction<PointerEventData> action, bool replaceExisting)
        {
            if (replaceExisting)
            {
                pointerEvent.RemoveAllListeners();
            }
            pointerEvent.AddListener(action);
        }

        public static void OnClick(this Graphic graphic, UnityAction<PointerEventData> action, bool replaceExisting = true)
        {
            Register(GetInputHandler(graphic).OnMouseButtonDown, action, replaceExisting);
        }

        public static void OnEnter(this Graphic graphic, UnityAction<PointerEventData> action, bool replaceExisting = true)
        {
            Register(GetInputHandler(graphic).OnMouseEnter, action, replaceExisting);
        }

        public static void OnLeave(this Graphic graphic, UnityAction<PointerEventData> action, bool replaceExisting = true)
        {
            Register(GetInputHandler(graphic).OnMouseLeave, action, replaceExisting);
        }

        /// <summary>
        /// Called every frame while the pointer is over the graphic.
        /// </summary>
        public static void OnHover(this Graphic graphic, UnityAction<PointerEventData> action, bool replaceExisting = true)
        {
            Register(GetInputHandler(graphic).OnMouseOver, action, replaceExisting);
        }

        public static bool WasLeftClicked(this PointerEventData eventData)
        {
            return eventData.button == PointerEventData.InputButton.Left;
        }

        /// <summary>
        /// The component of type T on the object the pointer is over (or on its nearest parent
        /// that has one), which is the object an enter, leave or click callback was raised for.
        /// </summary>
        public static T GetTargetComponent<T>(this PointerEventData eventData) where T : Component
        {
            GameObject target = eventData.pointerEnter != null ? eventData.pointerEnter : eventData.pointerCurrentRaycast.gameObject;
            return target != null ? target.GetComponentInParent<T>() : null;
        }
    }
}
