namespace Dalrolin.Unity.UserInterface
{
    using UnityEngine;

    /// <summary>
    /// A world control that receives the pointer events of its <see cref="ChildWorldControl"/>s.
    /// </summary>
    public interface IChildWorldControlParent
    {
        void OnChildWorldControlMouseDown(UserInterfaceObject.MouseInputState inputState, ChildWorldControl child);

        void OnChildWorldControlMouseUp(UserInterfaceObject.MouseInputState inputState, ChildWorldControl child);

        void OnChildWorldControlMouseOver(Vector3 mousePosition, Vector3 localPosition, ChildWorldControl child);

        void OnChildWorldControlMouseEnter(ChildWorldControl child);

        void OnChildWorldControlMouseExit(ChildWorldControl child);
    }
}
