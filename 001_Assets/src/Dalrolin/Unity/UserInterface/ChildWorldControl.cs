namespace Dalrolin.Unity.UserInterface
{
    using UnityEngine;

    /// <summary>
    /// A world control for part of another control's model. It takes its parent's valid game
    /// states and camera and passes its pointer events to the parent when the parent implements
    /// <see cref="IChildWorldControlParent"/>. With glowParentOnHover the parent glows while the
    /// pointer is over the child.
    /// </summary>
    public class ChildWorldControl : WorldControl
    {
        private WorldControl parentWorldControl;
        private IChildWorldControlParent parentHandler;
        private bool glowParentOnHover;

        /// <summary>
        /// Sealed here so that a child shares its parent's game entity instead of getting one.
        /// </summary>
        protected sealed override void GenerateAndAttachGameEntity()
        {
        }

        public void SetParentWorldControl(WorldControl parent, bool glowParentOnHover = false)
        {
            parentWorldControl = parent;
            parentHandler = parent as IChildWorldControlParent;
            this.glowParentOnHover = glowParentOnHover;
            SetValidGameStates(parent.GetValidGameStates());
            RenderCamera = parent.RenderCamera;
        }

        protected override void OnUserInterfaceObjectMouseEnter()
        {
            base.OnUserInterfaceObjectMouseEnter();
            if (glowParentOnHover && parentWorldControl != null && !parentWorldControl.SuppressGlowLogic)
            {
                parentWorldControl.Glow = true;
            }
            if (parentHandler != null)
            {
                parentHandler.OnChildWorldControlMouseEnter(this);
            }
        }

        protected override void OnUserInterfaceObjectMouseExit()
        {
            base.OnUserInterfaceObjectMouseExit();
            if (glowParentOnHover && parentWorldControl != null && !parentWorldControl.SuppressGlowLogic)
            {
                parentWorldControl.Glow = false;
            }
            if (parentHandler != null)
            {
                parentHandler.OnChildWorldControlMouseExit(this);
            }
        }

        protected override void OnUserInterfaceObjectMouseOver(Vector3 mousePosition, Vector3 localPosition)
        {
            base.OnUserInterfaceObjectMouseOver(mousePosition, localPosition);
            if (parentHandler != null)
            {
                parentHandler.OnChildWorldControlMouseOver(mousePosition, localPosition, this);
            }
        }

        protected override void OnUserInterfaceObjectMouseButtonDown(MouseInputState inputState)
        {
            base.OnUserInterfaceObjectMouseButtonDown(inputState);
            if (parentHandler != null)
            {
                parentHandler.OnChildWorldControlMouseDown(inputState, this);
            }
        }

        protected override void OnUserInterfaceObjectMouseButtonUp(MouseInputState inputState)
        {
            base.OnUserInterfaceObjectMouseButtonUp(inputState);
            if (parentHandler != null)
            {
                parentHandler.OnChildWorldControlMouseUp(inputState, this);
            }
        }
    }
}
