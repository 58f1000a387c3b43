/*
 * Passes Unity's mouse-over and mouse-exit callbacks for this object's collider on to delegates
 * supplied through the two setters. Until a setter has been called, the matching callback does
 * nothing.
 */
using Dalrolin.Unity;
using UnityEngine;

public class MegaBookChildColliderLogic : MonoBehaviourBase
{
    private MBComplexPage.OnChildColliderMouseEvent mouseOverEvent;
    private MBComplexPage.OnChildColliderMouseEvent mouseExitEvent;

    public void SetOnMouseOverEvent(MBComplexPage.OnChildColliderMouseEvent mouseEvent)
    {
        mouseOverEvent = mouseEvent;
    }

    public void SetOnMouseExitEvent(MBComplexPage.OnChildColliderMouseEvent mouseEvent)
    {
        mouseExitEvent = mouseEvent;
    }

    /// <summary>
    /// Unity calls this every frame while the pointer stays over the collider, so the delegate
    /// fires repeatedly.
    /// </summary>
    private void OnMouseOver()
    {
        if (mouseOverEvent != null)
            mouseOverEvent.Invoke();
    }

    private void OnMouseExit()
    {
        if (mouseExitEvent != null)
            mouseExitEvent.Invoke();
    }
}
