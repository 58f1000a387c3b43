/*
 * Shows an integer as a row of clickable CanvasGroup segments with optional number text. Clicking
 * a segment sets the value, and hovering over a segment dims it. Value clamps its input, redraws
 * through UpdateBar and raises OnValueChanged when the stored value changes and events are
 * enabled. allowZeroMinimum shifts the mapping between segment index and value by one.
 */
using DG.Tweening;
using Dalrolin.Unity.UserInterface;
using TMPro;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using Dalrolin.Unity;

namespace ZafehouseDiaries.Unity.UserInterface {
	public class ValueCounter : UIBehaviourBase {
		[SerializeField]
		[Range(0.01f, 100f)]
		private float counterMultiplier = 1f;
		public float Multiplier {
			get {
				return counterMultiplier;
			}
		}

		public bool DisableChangeEvents { get; set; }

		[System.Serializable]
		public class ValueCounterEvent : UnityEvent<ValueCounter, int> {}
		[SerializeField]
		public ValueCounterEvent OnValueChanged = new ValueCounterEvent();

		[SerializeField]
		private TextMeshProUGUI counterTitle;

		[SerializeField]
		private RectTransform counterContainer;

		[SerializeField]
		private TextMeshProUGUI valueNumberText;

		[SerializeField]
		private bool allowZeroMinimum;

		[SerializeField]
		private List<CanvasGroup> counters;

		/// <summary>
		/// A negative value means the reference alpha has not been read yet. It is taken from the
		/// first segment touched and then used for full, half (hover) and quarter (off) alpha.
		/// </summary>
		private float startingAlpha = -1f;

		protected override void Start() {
			base.Start();

			foreach (var counterAsCanvasGroup in counters) {
				var image = counterAsCanvasGroup.GetComponent<Image>();
				image.OnClick(OnCounterClick);
				image.OnEnter(OnCounterEnter);
				image.OnLeave(OnCounterLeave);
			}
		}

		private void OnCounterClick(PointerEventData eventData) {
			if (!eventData.WasLeftClicked())
				return;

			var counter = eventData.GetTargetComponent<CanvasGroup>();
			if (counter == null)
				return;

			// Index 0 maps to value 1 unless zero is allowed. The third segment sets 3 without
			// allowZeroMinimum and 2 with it.
			int value = counters.IndexOf(counter);
			if (!allowZeroMinimum)
				++value;
			Value = value;
		}

		private void OnCounterEnter(PointerEventData eventData) {
			var counter = eventData.GetTargetComponent<CanvasGroup>();
			if (counter == null)
				return;

			if (startingAlpha < 0f)
				startingAlpha = counter.alpha;
			counter.alpha = startingAlpha * 0.5f;
		}

		private void OnCounterLeave(PointerEventData eventData) {
			var counter = eventData.GetTargetComponent<CanvasGroup>();
			if (counter == null)
				return;

			int index = counters.IndexOf(counter);
			if (index < 0)
				return;

			if (startingAlpha < 0f)
				startingAlpha = counter.alpha;
			// Restores the segment to the same lit or dim alpha that UpdateBar would give it.
			int counterColorThreshold = allowZeroMinimum ? Value : Value - 1;
			counter.alpha = index <= counterColorThreshold ? startingAlpha : startingAlpha * 0.25f;
		}

		private int barValue;
		public int Value {
			get {
				return barValue;
			}
			set {
				// The range is 1, or 0 when allowed, up to the number of segments. The change
				// check compares the clamped value, so an input that clamps to the current value
				// fires no event.
				int clampedValue = Mathf.Clamp(value, allowZeroMinimum ? 0 : 1, counters.Count);
				bool changed = clampedValue != barValue;
				barValue = clampedValue;
				UpdateBar();
				if (!DisableChangeEvents & changed)
					OnValueChanged.Invoke(this, Value);
			}
		}
		public float ValueWithMultiplier {
			get {
				return Value * counterMultiplier;
			}
		}

		public string Title {
			get {
				return counterTitle.text;
			}
			set {
				counterTitle.text = value;
			}
		}

		private void UpdateBar() {
			// With five segments, no zero minimum and Value 3, sanitizedValue is 2, so segments 0
			// to 2 keep full alpha while 3 and 4 drop to a quarter.
			int sanitizedValue = Mathf.Max(0, barValue - (allowZeroMinimum ? 0 : 1));
			for (int i = 0; i < counters.Count; ++i) {
				var counter = counters[i];

				if (startingAlpha < 0f)
					startingAlpha = counter.alpha;
				counter.alpha = i <= sanitizedValue ? startingAlpha : startingAlpha * 0.25f;
            }
			if (valueNumberText != null) {
				float multipliedValue = ValueWithMultiplier;
				// Whole results print without decimals and others with two, so Value 3 with a
				// multiplier of 0.5 shows "1.50".
				if (multipliedValue % 1f == 0f) {
					valueNumberText.text = ((int)multipliedValue).ToString();
				}
				else {
					valueNumberText.text = multipliedValue.ToString("F2");
				}
			}
		}

		/// <summary>
		/// Refreshes the bar in the editor whenever serialized fields change.
		/// </summary>
		private void OnValidate() {
			UpdateBar();
		}
	}
}
