/*
 * Exposes the cached pointer event data for the left mouse button from Unity's standalone input
 * module.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Dalrolin.Unity.UserInterface
{
	public class DalrolinInputModule : StandaloneInputModule
	{
		public PointerEventData GetCurrentPointerEventData()
		{
			PointerEventData eventData;
			// Passing create: true adds an entry when none is cached yet, so this never returns
			// null.
			GetPointerData(kMouseLeftId, out eventData, create: true);
			return eventData;
		}
	}
}
