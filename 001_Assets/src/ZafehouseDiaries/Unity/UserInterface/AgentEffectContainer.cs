/*
 * Shows a scrolling window of at most effectsToShow effect entries among this object's children,
 * moved by the arrow images or by the mouse wheel while the pointer is over it.
 * UpdateEffectListCache collects the children currently showing an effect, ordered by their place
 * in the hierarchy, and resets the window to the top. Until it is called, the cached list is empty
 * and scrolling changes nothing visible. UpdateScroll then clamps the index, toggles each entry
 * and both arrows, and requests a layout rebuild.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using Dalrolin.Linq;

using Dalrolin.Unity;
using static Dalrolin.Unity.GameObjects;
using Dalrolin.Unity.UserInterface;


namespace ZafehouseDiaries.Unity.UserInterface
{
	public class AgentEffectContainer : UIBehaviourBase, IPointerEnterHandler, IPointerExitHandler
	{
		[CacheComponent] private RectTransform rectTransform;
		
		[SerializeField] private int effectsToShow = 10;

		[SerializeField] private Image upArrow;
		[SerializeField] private Image downArrow;

		private int lastEffectListIndex;
		private int effectListIndex;
		private bool isOver;

		private List<AgentEffectUserInterfaceObject> cachedEffectList = new List<AgentEffectUserInterfaceObject>();

		protected override void Start()
		{
			base.Start();
			
			upArrow.OnClick(this.OnUpArrowClick, true);
			downArrow.OnClick(this.OnDownArrowClick, true);
		}

		private void OnUpArrowClick(PointerEventData eventData)
		{
			if (!eventData.WasLeftClicked())
			{
				return;
			}

			effectListIndex--;
			this.UpdateScroll();
		}

		private void OnDownArrowClick(PointerEventData eventData)
		{
			if (!eventData.WasLeftClicked())
			{
				return;
			}

			effectListIndex++;
			this.UpdateScroll();
		}
		
		private void Update()
		{
			if (this.isOver)
			{
				float wheel = UserInterfaceManager.MouseWheel;

				// A negative wheel value scrolls down, toward later entries.
				if (wheel < 0.0f)
				{
					effectListIndex++;
					this.UpdateScroll();
				}
				else if (wheel > 0.0f)
				{
					effectListIndex--;
					this.UpdateScroll();
				}
			}
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			this.isOver = true;
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			this.isOver = false;
		}

		protected override void OnDisable()
		{
			base.OnDisable ();
			// Clear the hover flag so a re-enabled container ignores the wheel until the pointer
			// enters again.
			this.isOver = false;
		}

		public void UpdateEffectListCache()
		{
			this.effectListIndex = 0;

			// Inactive children are included because entries scrolled out of view are deactivated
			// and must still be found.
			this.cachedEffectList = this.GetComponentsInChildren<AgentEffectUserInterfaceObject> (true)
				.Where (x => x.IsShowingEffect)
				.OrderBy (x => x.transform.GetSiblingIndex ())
				.ToList (true);

			this.UpdateScroll ();
		}

		private void UpdateScroll()
		{
			// The largest index keeps the window full, e.g. 13 effects with 10 shown gives a
			// maximum of 3, and entries 3 to 12 show. With 4 effects, Max gives 0.
			effectListIndex = Mathf.Clamp (effectListIndex, 0, Mathf.Max (0, this.cachedEffectList.Count - effectsToShow));

			for (int i = 0; i < this.cachedEffectList.Count; i++)
			{
				AgentEffectUserInterfaceObject eff = this.cachedEffectList [i];

				if (i < effectListIndex || i >= effectListIndex + effectsToShow)
				{
					eff.gameObject.Deactivate ();
				}
				else
				{
					eff.gameObject.Activate ();
				}
			}

			// The up arrow shows only when entries are hidden above, and the down arrow only when
			// entries are hidden below.
			this.upArrow.gameObject.SetActiveChecked (effectListIndex > 0);
			this.downArrow.gameObject.SetActiveChecked (this.cachedEffectList.Count > effectListIndex + effectsToShow);

			LayoutRebuilder.MarkLayoutForRebuild(this.rectTransform);
		}
	}
}
