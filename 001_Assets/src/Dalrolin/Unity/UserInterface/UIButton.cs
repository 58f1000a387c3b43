/*
 * Adds button behaviour on top of the pointer handler's events. Pointer enter and exit reapply the
 * opacity and show or hide the tooltip, while presses must pass AcceptsPress before the base class
 * raises its down and up events. ApplyOpacity picks its value from IsMouseOver, so it runs after
 * the base enter, exit and disable have updated the hover state. Enabling and disabling set a
 * flag, and grey the drawing when the target graphic is a DalrolinImage.
 */
namespace Dalrolin.Unity.UserInterface
{
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;
    using ZafehouseDiaries.Unity.UserInterface;

    /// <summary>
    /// A pointer handler used as a button. Its graphic shows BaseOpacity at rest and
    /// HoverOpacity under the pointer (a negative value leaves the graphic's alpha alone), it can
    /// answer the left button only, and it can carry a tooltip shown while the pointer is over
    /// it. A disabled button still shows its tooltip but passes no presses on.
    /// </summary>
    public class UIButton : UnityUIMouseInputHandler
    {
        [SerializeField]
        private Graphic targetGraphic;

        [SerializeField]
        private float baseOpacity = -1f;

        [SerializeField]
        private float hoverOpacity = -1f;

        [SerializeField]
        private bool leftButtonOnly;

        /// <summary>
        /// Only AcceptsPress reads this, so hover, opacity and tooltip keep working while it is
        /// false.
        /// </summary>
        private bool buttonEnabled = true;
        private bool hasTooltip;
        private string tooltipTitle;
        private string tooltipText;

        public float BaseOpacity
        {
            get { return baseOpacity; }
            set { baseOpacity = value; ApplyOpacity(); }
        }

        public float HoverOpacity
        {
            get { return hoverOpacity; }
            set { hoverOpacity = value; ApplyOpacity(); }
        }

        public bool LeftButtonOnly
        {
            get { return leftButtonOnly; }
            set { leftButtonOnly = value; }
        }

        private Graphic TargetGraphic
        {
            get
            {
                // Falls back to a Graphic on this object when none was serialised; the result may
                // still be null, which ApplyOpacity checks for.
                if (targetGraphic == null)
                {
                    targetGraphic = GetComponent<Graphic>();
                }
                return targetGraphic;
            }
        }

        /// <summary>
        /// With keepOpen, a tooltip already open over this button shows the new text at once
        /// instead of at the next enter.
        /// </summary>
        public void SetTooltip(string title, string text, bool keepOpen = false)
        {
            hasTooltip = true;
            tooltipTitle = title;
            tooltipText = text;
            // Without the pointer over the button, the new text waits for the next OnPointerEnter,
            // which reads these fields.
            if (keepOpen && IsMouseOver)
            {
                GenericTooltip.Show(tooltipTitle, tooltipText);
            }
        }

        public void ClearTooltip()
        {
            // Hides only while the pointer is over the button, when its tooltip may be showing.
            if (hasTooltip && IsMouseOver)
            {
                GenericTooltip.Hide(true);
            }
            hasTooltip = false;
            tooltipTitle = null;
            tooltipText = null;
        }

        public void EnableButton()
        {
            SetButtonEnabled(true);
        }

        public void DisableButton()
        {
            SetButtonEnabled(false);
        }

        private void SetButtonEnabled(bool state)
        {
            buttonEnabled = state;
            // Other graphics keep their look when disabled, and only presses stop.
            var image = TargetGraphic as DalrolinImage;
            if (image != null)
            {
                image.ShowAsDisabled = !state;
            }
        }

        private void ApplyOpacity()
        {
            // Example: with base 0.5 and hover 1, alpha is 1 while hovered and 0.5 after exit.
            // With hover -1 the method returns early, so hovering keeps the 0.5 set at rest.
            float opacity = IsMouseOver ? hoverOpacity : baseOpacity;
            Graphic graphic = TargetGraphic;
            if (opacity < 0f || graphic == null)
            {
                return;
            }
            // Only alpha is replaced, so the graphic's RGB stays as set elsewhere.
            Color colour = graphic.color;
            colour.a = opacity;
            graphic.color = colour;
        }

        private bool AcceptsPress(PointerEventData eventData)
        {
            // Example: with leftButtonOnly set, a right press returns false and no base event
            // fires; a disabled button refuses every button.
            return buttonEnabled && (!leftButtonOnly || eventData.button == PointerEventData.InputButton.Left);
        }

        protected override void OnBehaviourAwake()
        {
            base.OnBehaviourAwake();
            ApplyOpacity();
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);
            if (!isActiveAndEnabled)
            {
                return;
            }
            ApplyOpacity();
            if (hasTooltip)
            {
                GenericTooltip.Show(tooltipTitle, tooltipText);
            }
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);
            if (!isActiveAndEnabled)
            {
                return;
            }
            ApplyOpacity();
            if (hasTooltip)
            {
                GenericTooltip.Hide(false);
            }
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (AcceptsPress(eventData))
            {
                base.OnPointerDown(eventData);
            }
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            // Up is filtered like down, so a press that begins while enabled and is released after
            // disabling raises no up event.
            if (AcceptsPress(eventData))
            {
                base.OnPointerUp(eventData);
            }
        }

        protected override void OnDisable()
        {
            // Read before base.OnDisable clears the hover state, which would otherwise hide that
            // the tooltip needs closing.
            bool wasOver = IsMouseOver;
            base.OnDisable();
            if (wasOver && hasTooltip)
            {
                GenericTooltip.Hide(true);
            }
            // Runs after the hover state is cleared, so the graphic returns to the rest opacity.
            ApplyOpacity();
        }
    }
}
