/*
 * Base class for scripts that react to a WorldControl. Subclasses implement OnInteraction and may
 * override OnStart, which Unity's Start calls. IsInteractionValid returns true by default.
 */
using Dalrolin.Unity;
using Dalrolin.Unity.UserInterface;
using UnityEngine;

public abstract class WorldControlInteractionScript : MonoBehaviourBase
{
	public abstract void OnInteraction(WorldControl sender, UserInterfaceObject.MouseInputState inputState, object arguments);

	private void Start()
	{
		OnStart();
	}

	public virtual void OnStart() { }

	public virtual void OnInteractionMouseUp(WorldControl sender, UserInterfaceObject.MouseInputState inputState) { }

	public virtual bool IsInteractionValid()
	{
		return true;
	}
}
