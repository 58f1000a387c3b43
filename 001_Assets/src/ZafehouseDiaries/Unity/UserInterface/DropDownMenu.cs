/*
 * A drop-down list control that reuses a pool of TextMeshPro labels cloned from the box's own
 * label. Start pre-creates hidden option slots. UpdateDropDown fills the slots with text and
 * reference pairs, grows the pool if needed, optionally sorts it, restores the previous selection
 * by reference and sizes the panels. Clicking the box opens a window of at most maxOptions rows.
 * The mouse wheel and scroll bar move dropDownScrollIndex, and UpdateScroll redraws the window and
 * grip. A slot whose OptionReference is null counts as empty, and picking a different option
 * raises OnDropDownOptionChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Dalrolin.Unity;
using Dalrolin.Unity.UserInterface;
using Dalrolin.Linq;
using Dalrolin.Collections.Generic;

namespace ZafehouseDiaries.Unity.UserInterface
{
	public class DropDownMenu : UIBehaviourBase
	{
		[SerializeField]
		bool expandUp;
		[SerializeField]
		Image box;
		[SerializeField]
		TextMeshProUGUI boxTextMesh;
		[SerializeField]
		RectTransform expandedBox;
		[SerializeField]
		RectTransform dropDownButton;
		[SerializeField]
		Image selector;
		[SerializeField]
		Image scrollGrip;
		[SerializeField]
		Image scrollBar;
		[SerializeField, Range(1, 16)]
		int maxOptions = 8;

		[SerializeField]
		ElementOrdering itemOrder;

		[SerializeField]
		public OnDropDownOptionEvent OnDropDownOptionChanged = new OnDropDownOptionEvent();

		/// <summary>
		/// Filled slots come first, because UpdateDropDown fills slots from index 0. Slots beyond
		/// the current item count keep a null reference.
		/// </summary>
		List<DropDownOption> dropDownOptions = new List<DropDownOption>();

		bool initialised;
		bool dropdownActive;
		bool isOverOption;
		DropDownOption selectedDropDownOption;
		/// <summary>
		/// Index of the first visible row, kept between 0 and AvailableOptions - maxOptions.
		/// </summary>
		int dropDownScrollIndex;

		RectTransform rectTransform
		{
			get
			{
				return GetComponent<RectTransform>();
			}
		}

		public string SelectedText
		{
			get
			{
				if(selectedDropDownOption == null)
					return string.Empty;

				return selectedDropDownOption.TextMesh.text;
			}
		}

		public object SelectedOption
		{
			get
			{
				if(selectedDropDownOption == null)
					return null;
				else return selectedDropDownOption.OptionReference;
			}
			set
			{
				DropDownOption option = dropDownOptions.FirstOrDefault((x) => x.OptionReference == value);
				UpdateSelectedOption(option);
			}
		}

		int AvailableOptions
		{
			get
			{
				// Counts only filled slots, so spare pooled labels never count as choices.
				return dropDownOptions.CountOf((x) => x.OptionReference != null, true);
			}
		}

		protected override void Start()
		{
			base.Start();
			Initialise();

			// Creating twice the visible row count up front means short lists need no new labels
			// later.
			GenerateOptions(maxOptions * 2);
		}

		void Initialise()
		{
			// UpdateDropDown also calls this, possibly before Start, so the setup runs only once.
			if(initialised)
				return;

			boxTextMesh.text = " ";
			box.OnClick(OnDropDownClick);
			expandedBox.gameObject.Deactivate();
			scrollBar.OnClick(OnScrollBarClick);

			// Anchors the selector at the parent's top-left corner, so anchoredPosition values
			// copied from hovered option labels are read from that corner.
			selector.rectTransform.anchorMin = new Vector2(0.0f, 1.0f);
			selector.rectTransform.anchorMax = new Vector2(0.0f, 1.0f);
			selector.gameObject.Deactivate();

			initialised = true;
		}

		void Update()
		{
			if(!dropdownActive)
				return;

			// A left press outside the box, the expanded list and the scroll bar closes the list.
			// Presses inside are left to the pointer handlers. The wheel is only read on frames
			// without a left press.
			if(Input.GetMouseButtonDown(0))
			{
				Camera cam = box.canvas.worldCamera;
				if(!RectTransformUtility.RectangleContainsScreenPoint(box.rectTransform, Input.mousePosition, cam) && 
				   !RectTransformUtility.RectangleContainsScreenPoint(expandedBox, Input.mousePosition, cam) &&
				    !RectTransformUtility.RectangleContainsScreenPoint(scrollBar.rectTransform, Input.mousePosition, cam))

				{
					HideDropDown();
					return;
				}
			}
			else if(UserInterfaceManager.MouseWheel != 0.0f)
			{
				if(UserInterfaceManager.MouseWheel > 0.0f)
				{
					ScrollUp();
					return;
				}
				else if(UserInterfaceManager.MouseWheel < 0.0f)
				{
					ScrollDown();
					return;
				}

			}
		}

		void OnScrollBarClick(PointerEventData eventData)
		{
			if(!eventData.WasLeftClicked())
				return;

			Vector2 localPoint;
			// Maps the click to 0 at the bar's top and 1 at its bottom, then into the grip's
			// travel range, which is positive at the top. A point below the grip pages down by
			// maxOptions and a point above pages up. For example, with 20 options, 8 rows and
			// index 0, clicking below gives min(8, 12) = 8, and a second click gives 12.
			RectTransformUtility.ScreenPointToLocalPointInRectangle(scrollBar.rectTransform, eventData.position, eventData.pressEventCamera, out localPoint);

			float y = Mathf.InverseLerp(scrollBar.rectTransform.rect.yMax, scrollBar.rectTransform.rect.yMin, localPoint.y);

			Vector2 bounds = ScrollGripBounds;
			float value = Mathf.Lerp(bounds.x, bounds.y, y);

			if(value < scrollGrip.rectTransform.anchoredPosition.y)
				dropDownScrollIndex = Mathf.Min(dropDownScrollIndex + maxOptions, Mathf.Max(0, AvailableOptions - maxOptions));
			else if(value > scrollGrip.rectTransform.anchoredPosition.y)
				dropDownScrollIndex = Mathf.Max(0, dropDownScrollIndex - maxOptions);
			UpdateScroll();
		}

		void OnDropDownClick(PointerEventData eventData)
		{
			// Has no button check. ShowDropDown ignores the call if the list is already open.
			ShowDropDown();
		}

		void OnDropDownOptionClick(PointerEventData eventData)
		{
			if(!eventData.WasLeftClicked())
				return;

			TextMeshProUGUI tm = eventData.GetTargetComponent<TextMeshProUGUI>();
			if(tm == null)
				return;

			// The clicked label identifies its slot by object identity.
			DropDownOption option = dropDownOptions.FirstOrDefault((x) => x.TextMesh == tm);
			if(option == null)
				return;

			UpdateSelectedOption(option);
			HideDropDown();
		}

		void OnDropDownOptionMouseEnter(PointerEventData eventData)
		{
			TextMeshProUGUI tm = eventData.GetTargetComponent<TextMeshProUGUI>();
			if(tm == null)
				return;

			selector.gameObject.Activate();
			selector.rectTransform.anchoredPosition = tm.rectTransform.anchoredPosition;
		}

		void OnDropDownOptionMouseLeave(PointerEventData eventData)
		{
			selector.gameObject.Deactivate();
		}

		void GenerateOptions(int count)
		{
			for(int i = 0; i < count; ++i)
			{
				// The box label is the template, so it must carry a CanvasGroup. The clone is made
				// interactive and raycast-blocking so it receives the click, enter and leave
				// handlers.
				TextMeshProUGUI newText = Instantiate(boxTextMesh);
				newText.rectTransform.SetParent(expandedBox);
				newText.rectTransform.anchoredPosition3D = Vector3.zero;
				newText.rectTransform.localRotation = Quaternion.identity;
				newText.rectTransform.localScale = Vector3.one;

				CanvasGroup cg = newText.GetComponent<CanvasGroup>();
				cg.interactable = true;
				cg.blocksRaycasts = true;

				DropDownOption option = new DropDownOption();
				option.TextMesh = newText;

				option.TextMesh.OnClick(OnDropDownOptionClick);
				option.TextMesh.OnEnter(OnDropDownOptionMouseEnter);
				option.TextMesh.OnLeave(OnDropDownOptionMouseLeave);

				option.OptionReference = null;
				option.Hide();

				dropDownOptions.Add(option);
			}
		}

		void UpdateSelectedOption(DropDownOption option)
		{
			// Compared before assigning, so the event fires only when the selected slot changes.
			// The box text is refreshed in every case, because the slot's text may have changed.
			bool notTheSame = selectedDropDownOption != option;
			selectedDropDownOption = option;
			boxTextMesh.text = option == null ? "" : selectedDropDownOption.TextMesh.text;
			boxTextMesh.ForceMeshUpdate(true);

			if(notTheSame)
				OnDropDownOptionChanged.Invoke(option != null ? option.TextMesh.text : string.Empty, option != null ? option.OptionReference : null);
		}

		public void UpdateDropDown()
		{
			// Passing two nulls hides and empties every slot but leaves the current selection
			// alone.
			UpdateDropDown(null, null);
		}

		public void UpdateDropDown(IList<object> references)
		{
			// Uses each reference's ToString as its label. The pooled list is returned when the
			// using block ends.
			using(PooledList<string> list = PooledList<string>.GetFreeCollection(8))
			{
				for(int i = 0; i < references.Count; ++i)
					list.Add(references[i].ToString());
				UpdateDropDown(list, references);
			}
		}

		public void UpdateDropDown(IList<string> text, IList<object> references)
		{
			Initialise();

			if(text == null && references == null)
			{
				foreach(DropDownOption option in dropDownOptions)
					option.Clear();
			}
			else
			{
				if(text.Count != references.Count)
					throw new ArgumentException("Text and Count lists cannot have different sizes!");

				int amount = text.Count;

				// Grows the pool when it is no larger than the item count, plus two spare slots.
				// For example, 16 slots and 20 items give diff = 6, which makes 22 slots.
				if(amount >= dropDownOptions.Count)
				{
					int diff = amount - dropDownOptions.Count + 2;
					GenerateOptions(diff);
				}

				var actualSize = Vector2.zero;
				object lastSelection = selectedDropDownOption != null ? selectedDropDownOption.OptionReference : null;

				// Fills the first amount slots and empties the rest. Width tracks the widest
				// label, while height sums only the first maxOptions labels, since that is how
				// many rows are shown.
				for(int i = 0; i < dropDownOptions.Count; ++i)
				{
					DropDownOption option = dropDownOptions[i];

					if(i >= amount)
					{
						option.Clear();
					}
					else
					{
						option.Set(text[i], references[i]);
						actualSize.x = Mathf.Max(actualSize.x, option.OptionSize.x);

						if(i < maxOptions)
							actualSize.y += option.OptionSize.y;
					}
				}

				
				// Alphabetical rebuilds the list with filled slots sorted by label text, followed
				// by the empty slots. Default keeps the input order.
				switch(itemOrder)
				{
				case ElementOrdering.Alphabetical:

					using(var nones = dropDownOptions.ToQuery().Where((x) => x.OptionReference == null))
					using(var some = dropDownOptions.ToQuery().Where((x) => x.OptionReference != null).OrderBy((x) => x.TextMesh.text))
					{
						dropDownOptions.Clear();
						
						dropDownOptions.AddRange(some);
						dropDownOptions.AddRange(nones);
					}
					break;
				}

				
				// The selection is matched again by reference because slots may now hold different
				// items or order. If the old item is gone the selection is cleared. With no prior
				// selection, the first slot is chosen.
				if(lastSelection != null)
				{
					DropDownOption newSelectedOption = dropDownOptions.FirstOrDefault((x) => x.OptionReference == lastSelection);

					if(newSelectedOption != null)
						UpdateSelectedOption(newSelectedOption);
					else UpdateSelectedOption(null);
				}
				else
				{
					UpdateSelectedOption(dropDownOptions[0]);
				}

				// The expanded panel is inset by this height from the parent's top or bottom edge,
				// so it sits below the box or, with expandUp, above it.
				float boxHeight = boxTextMesh.preferredHeight * 2.0f;

				var verticalLayout = expandedBox.GetComponent<VerticalLayoutGroup>();
				float horizontalPadding = (verticalLayout.padding.left + verticalLayout.padding.right) * 0.5f;
				// Adds top and bottom padding plus two spacing gaps to the row heights.
				float verticalPadding = verticalLayout.padding.top + verticalLayout.padding.bottom + verticalLayout.spacing * 2.0f;

				actualSize.x += dropDownButton.rect.width;
				actualSize.y += verticalPadding;

				rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, boxHeight);

				if(expandUp)
					expandedBox.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, boxHeight, actualSize.y);
				else expandedBox.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, boxHeight, actualSize.y);

				// The selector loses half the horizontal padding in width and is three quarters of
				// the box height tall.
				selector.rectTransform.SetSizeWithCurrentAnchors(expandedBox.rect.width - horizontalPadding, boxHeight * 0.75f);

				// The scroll bar appears only when filled options exceed the visible rows. The
				// button appears only when there is more than one choice, matching the guard in
				// ShowDropDown.
				scrollBar.gameObject.SetActiveChecked(AvailableOptions > maxOptions);
				
				dropDownButton.gameObject.SetActiveChecked(AvailableOptions > 1);
			}

			LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
			LayoutRebuilder.MarkLayoutForRebuild(box.rectTransform);
			LayoutRebuilder.MarkLayoutForRebuild(expandedBox);
		}

		void ScrollDown()
		{
			// For example, with 20 options and 8 rows the index stops at 12.
			dropDownScrollIndex = Mathf.Min(dropDownScrollIndex + 1, Mathf.Max(0, AvailableOptions - maxOptions));
			UpdateScroll();
		}

		void ScrollUp()
		{
			dropDownScrollIndex = Mathf.Max(dropDownScrollIndex - 1, 0);
			UpdateScroll();
		}

		Vector2 ScrollGripBounds
		{
			get
			{
				// The grip centre travels between +limit at the top and -limit at the bottom. For
				// example, a 200-high bar with a 50-high grip gives 95 - 25 = 70, so the bounds
				// are (70, -70).
				float limit = scrollBar.rectTransform.rect.height * 0.475f - scrollGrip.rectTransform.rect.height * 0.5f;
				return new Vector2(limit, -limit);
			}
		}

		void UpdateScroll()
		{
			int size = AvailableOptions;
			int x = maxOptions;

			// When every option fits, the rows shown by ShowDropDown stay as they are and the grip
			// is untouched.
			if(size <= x)
				return;

			float availableSpace = scrollBar.rectTransform.rect.height;

			// The grip is sized in proportion to the visible share, but never below 15% of the
			// bar. For example, 8 of 20 options on a 200-high bar gives 80.
			float fraction = ((float)x / (float)size);
			float computedGripSize = availableSpace * fraction;
			float minSize = availableSpace * 0.15f;
			float maxSize = availableSpace;
			computedGripSize = Mathf.Clamp(computedGripSize, minSize, maxSize);
			scrollGrip.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, computedGripSize);

			// For example, index 6 out of a maximum of 12 gives 0.5, which puts the grip at the
			// middle of its travel.
			float scrollValueOffset = Mathf.Clamp01((float)dropDownScrollIndex / (float)Mathf.Max(0, size - maxOptions));
			Vector2 bounds = ScrollGripBounds;
			scrollGrip.rectTransform.anchoredPosition = new Vector2(0.0f, Mathf.Lerp(bounds.x, bounds.y, scrollValueOffset));
			
			for(int i = 0; i < dropDownOptions.Count; ++i)
			{
				DropDownOption option = dropDownOptions[i];

				// Only slots in the range [index, index + maxOptions) stay visible.
				if(i < dropDownScrollIndex || i >= dropDownScrollIndex + x)
					option.Hide();
				else option.Show();
			}
		}

		void ShowDropDown()
		{
			if(dropdownActive)
				return;

			// With one option or none there is nothing to choose, so the list does not open.
			if(AvailableOptions <= 1)
				return;

			// Escape closes the list. HideDropDown removes this entry, so each open registers it
			// once and each close unregisters it once.
			UserInterfaceManager.AddToKeyQueue(KeyCode.Escape, HideDropDown);
			
			
			dropdownActive = true;

			int displayItemCount = Mathf.Min(maxOptions, AvailableOptions);
			for(int i = 0; i < dropDownOptions.Count; ++i)
			{
				if(i < displayItemCount)
					dropDownOptions[i].Show();
				else dropDownOptions[i].Hide();
			}

			expandedBox.gameObject.Activate();

			if(selectedDropDownOption != null)
			{
				// Scrolls so the selected row is on top, clamped so the window stays full. For
				// example, a selection at index 15 of 20 with 8 rows gives min(15, 12) = 12.
				dropDownScrollIndex = Mathf.Max(0, dropDownOptions.IndexOf(selectedDropDownOption));
				dropDownScrollIndex = Mathf.Min(dropDownScrollIndex, Mathf.Max(0, AvailableOptions - maxOptions));
			}
			else
			{
				dropDownScrollIndex = 0;
			}
			UpdateScroll();

			LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
			LayoutRebuilder.MarkLayoutForRebuild(box.rectTransform);
			LayoutRebuilder.MarkLayoutForRebuild(expandedBox);
		}

		bool HideDropDown()
		{
			// Returns true in every case, whether the list was open or not.
			if(!dropdownActive)
				return true;

			UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Escape, HideDropDown);
			dropdownActive = false;

			for(int i = 0; i < dropDownOptions.Count; ++i)
				dropDownOptions[i].Hide();
			
			selector.gameObject.Deactivate();
			expandedBox.gameObject.Deactivate();

			return true;
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			// Closing on disable also drops the Escape entry and the open state.
			HideDropDown();
		}

		public enum ElementOrdering
		{
			Default,
			Alphabetical,
		}

		[Serializable]
		public class OnDropDownOptionEvent : UnityEvent<string, object> { }

		/// <summary>
		/// Pairs a pooled label with the object it stands for. A null reference marks an unused
		/// slot.
		/// </summary>
		class DropDownOption
		{
			public TextMeshProUGUI TextMesh;
			public object OptionReference;

			public Vector2 OptionSize
			{
				get
				{
					return new Vector2(TextMesh.preferredWidth, TextMesh.preferredHeight);
				}
			}

			public void Set(string text, object reference)
			{
				// The mesh is rebuilt only on a text change. OptionSize reads preferred sizes,
				// which follow the updated text.
				if(TextMesh.text != text)
				{
					TextMesh.text = text;
					TextMesh.ForceMeshUpdate(true);
				}

				OptionReference = reference;
			}

			public void Show()
			{
				TextMesh.gameObject.Activate();
			}

			public void Hide()
			{
				TextMesh.gameObject.Deactivate();
			}

			/// <summary>
			/// Hides the slot and drops its reference but leaves the old label text in place.
			/// </summary>
			public void Clear()
			{
				Hide();
				OptionReference = null;
			}
		}
	}
}
