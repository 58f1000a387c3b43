/*
 * Exposes the base class's mouse callbacks as UnityEvents that can be set in the Inspector. Each
 * sealed override first calls a virtual hook for subclasses, even when the object is inactive.
 * Only afterwards, and only if IsActive, does it invoke the serialized event.
 * HasActiveMouseEventHandler reports whether any of the five events has persistent listeners. Two
 * debug methods log input and can be used as event targets.
 */
using System;
using Dalrolin.Unity.UserInterface;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

public class UnityUserInterfaceObject : UserInterfaceObject
{
	[Serializable]
	public class MouseEventsContainer
	{
		[Serializable]
		public class OnMouseDownEvent : UnityEvent<MouseInputState> { }

		[Serializable]
		public class OnMouseUpEvent : UnityEvent<MouseInputState> { }

		[Serializable]
		public class OnMouseOverEvent : UnityEvent<Vector3, Vector3> { }

		[Serializable]
		public class OnMouseEnterEvent : UnityEvent { }

		[Serializable]
		public class OnMouseExitEvent : UnityEvent { }

		[SerializeField] public OnMouseDownEvent OnMouseDown = new OnMouseDownEvent();
		[SerializeField] public OnMouseUpEvent OnMouseUp = new OnMouseUpEvent();
		[SerializeField] public OnMouseOverEvent OnMouseOver = new OnMouseOverEvent();
		[SerializeField] public OnMouseEnterEvent OnMouseEnter = new OnMouseEnterEvent();
		[SerializeField] public OnMouseExitEvent OnMouseExit = new OnMouseExitEvent();
	}

	/// <summary>
	/// Saved data under the old field name mouseEvents still loads into this field.
	/// </summary>
	[SerializeField, FormerlySerializedAs("mouseEvents")]
	public MouseEventsContainer MouseEvents = new MouseEventsContainer();

	/// <summary>
	/// Marks whether the check in HasActiveMouseEventHandler has run. hasActiveHandlers holds a
	/// real value only once this is true.
	/// </summary>
	private bool eventHandlersChecked = false;
	private bool hasActiveHandlers = true;

	/// <summary>
	/// Counts only persistent, Inspector-set listeners, not ones added with AddListener. The answer
	/// is cached after the first read, so later changes to the events are not seen.
	/// </summary>
	public bool HasActiveMouseEventHandler
	{
		get
		{
			if (!eventHandlersChecked)
			{
				hasActiveHandlers = MouseEvents.OnMouseDown.GetPersistentEventCount() > 0
									|| MouseEvents.OnMouseUp.GetPersistentEventCount() > 0
									|| MouseEvents.OnMouseOver.GetPersistentEventCount() > 0
									|| MouseEvents.OnMouseEnter.GetPersistentEventCount() > 0
									|| MouseEvents.OnMouseExit.GetPersistentEventCount() > 0;
				eventHandlersChecked = true;
			}
			return hasActiveHandlers;
		}
	}

	/// <summary>
	/// Sealed, so a subclass changes this behaviour through OnUnityMouseDownEvent.
	/// </summary>
	protected sealed override void OnUserInterfaceObjectMouseButtonDown(MouseInputState inputState)
	{
		OnUnityMouseDownEvent(inputState);

		if (!IsActive)
		{
			return;
		}

		MouseEvents.OnMouseDown.Invoke(inputState);
	}

	protected virtual void OnUnityMouseDownEvent(MouseInputState inputState) {}

	protected sealed override void OnUserInterfaceObjectMouseButtonUp(MouseInputState inputState)
	{
		OnUnityMouseUpEvent(inputState);

		if (!IsActive)
		{
			return;
		}

		MouseEvents.OnMouseUp.Invoke(inputState);
	}

	protected virtual void OnUnityMouseUpEvent(MouseInputState inputState) {}

	protected sealed override void OnUserInterfaceObjectMouseOver(Vector3 mousePosition, Vector3 localPosition)
	{
		OnUnityMouseOverEvent(mousePosition, localPosition);

		if (!IsActive)
		{
			return;
		}

		MouseEvents.OnMouseOver.Invoke(mousePosition, localPosition);
	}

	protected virtual void OnUnityMouseOverEvent(Vector3 mousePosition, Vector3 localPosition) {}

	protected sealed override void OnUserInterfaceObjectMouseExit()
	{
		OnUnityMouseExitEvent();

		if (!IsActive)
		{
			return;
		}

		MouseEvents.OnMouseExit.Invoke();
	}

	protected virtual void OnUnityMouseExitEvent() {}

	protected sealed override void OnUserInterfaceObjectMouseEnter()
	{
		OnUnityMouseEnterEvent();

		if (!IsActive)
		{
			return;
		}

		MouseEvents.OnMouseEnter.Invoke();
	}

	protected virtual void OnUnityMouseEnterEvent() {}

	public void DebugMouseInputEvent(MouseInputState inputState)
	{
		// If both buttons are set, only the left one is logged. With neither set, nothing is
		// logged.
		if (inputState.LeftMouseButton)
		{
			Debug.Log("Left mouse input");
		}
		else if (inputState.RightMouseButton)
		{
			Debug.Log("Right mouse input");
		}
	}

	public void DebugMouseMoveEvent(Vector3 worldPosition, Vector3 localPosition)
	{
		// Logs only the world position.
		Debug.Log(worldPosition);
	}
}
