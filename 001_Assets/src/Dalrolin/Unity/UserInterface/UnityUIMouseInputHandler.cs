namespace Dalrolin.Unity.UserInterface
{
    using System;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.Events;

    /// <summary>
    /// Turns the event system's pointer messages for this object into events that scripts
    /// subscribe to. While the pointer is over the object, OnMouseOver fires every frame with the
    /// event data of the enter. A disabled handler passes nothing on, and disabling it while the
    /// pointer is over the object ends the hover without a leave.
    /// </summary>
    public class UnityUIMouseInputHandler : MonoBehaviourBase, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
    {
        [Serializable]
        public class PointerEvent : UnityEvent<PointerEventData>
        {
        }

        public PointerEvent OnMouseEnter = new PointerEvent();
        public PointerEvent OnMouseLeave = new PointerEvent();
        public PointerEvent OnMouseOver = new PointerEvent();
        public PointerEvent OnMouseButtonDown = new PointerEvent();
        public PointerEvent OnMouseButtonUp = new PointerEvent();

        private PointerEventData hoverData;

        protected bool IsMouseOver
        {
            get { return hoverData != null; }
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            if (!isActiveAndEnabled)
            {
                return;
            }
            hoverData = eventData;
            OnMouseEnter.Invoke(eventData);
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            if (!isActiveAndEnabled)
            {
                return;
            }
            hoverData = null;
            OnMouseLeave.Invoke(eventData);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (isActiveAndEnabled)
            {
                OnMouseButtonDown.Invoke(eventData);
            }
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (isActiveAndEnabled)
            {
                OnMouseButtonUp.Invoke(eventData);
            }
        }

        protected virtual void Update()
        {
            if (hoverData != null)
            {
                OnMouseOver.Invoke(hoverData);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            hoverData = null;
        }
    }
}
