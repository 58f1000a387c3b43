/*
 * Shows a singleton popup with a title and a text input near the mouse pointer, fades it in and
 * out with DOTween, and passes the typed text to a callback from the caller when the user accepts.
 * ShowTooltip registers close-key handlers, blocking handlers for Space, WASD and the arrow keys,
 * and a selection-rectangle listener, and HideTooltip removes them again, so each show is paired
 * with a hide. Update, the accept and cancel pointer handlers and the close keys all end in
 * HideTooltip. Only Enter and the accept handler call the callback first. A fadeState field makes
 * repeated show or hide calls return at once.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Dalrolin.Unity;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ZafehouseDiaries.Unity.UserInterface {
	public class TextInputTooltip : Singleton<TextInputTooltip> {
		/// <summary>
		/// Replaces the whole close-key list, which ShowTooltip and HideTooltip walk to register
		/// and unregister TryCloseInputField for each key.
		/// </summary>
		public void SetCloseKeys(params KeyCode[] keys) {
			closeKeys.Clear();
			closeKeys.AddRange(keys);
		}

		[CacheComponent]
		private RectTransform rectTransform;

		[SerializeField]
		private CanvasGroup tooltipBackground;

		[SerializeField]
		private TextMeshProUGUI tooltipTitle;

		[SerializeField]
		private TextMeshProInputField inputField;

		[SerializeField]
		private TextMeshProUGUI characterLimit;

		/// <summary>
		/// Used by PositionOverMouse: x and y are added to the pointer position, and z and w widen
		/// the right and bottom clamp limits.
		/// </summary>
		[SerializeField]
		private Vector4 borders;

		private List<KeyCode> closeKeys = new List<KeyCode>();

		protected RectTransform RectTransform {
			get {
				if (rectTransform == null)
					rectTransform = GetComponent<RectTransform>();
				return rectTransform;
			}
		}

		private CanvasGroup canvasGroup;
		/// <summary>
		/// If no CanvasGroup exists, one is added with raycast blocking off, so the fades always
		/// have a group to drive.
		/// </summary>
		protected CanvasGroup CanvasGroup {
			get {
				if (canvasGroup == null) {
					canvasGroup = GetComponent<CanvasGroup>();
					if (canvasGroup == null) {
						canvasGroup = gameObject.AddComponent<CanvasGroup>();
						canvasGroup.blocksRaycasts = false;
					}
				}

				return canvasGroup;
			}
		}

		protected Canvas ParentCanvas {
			get {
				return GetComponentInParent<Canvas>();
			}
		}

		private float maxBackgroundAlpha;

		protected virtual void Start() {
			// The background's authored alpha is read before the HideTooltip below fades it to
			// zero, and ShowTooltip fades back up to this value.
			maxBackgroundAlpha = tooltipBackground.alpha;
			inputField.onValueChange.AddListener(OnInputFieldChanged);
			HideTooltip(0f, 0f);
			Dalrolin.Unity.Events.OnResolutionChangedEvent += Events_OnResolutionChangedEvent;
		}

		private Canvas cachedCanvas;
		/// <summary>
		/// CacheComponents caches the canvas and its rect size. Clearing cachedCanvas on a
		/// resolution change makes the next positioning call read them again.
		/// </summary>
		private Rect cachedRect;

		private void Events_OnResolutionChangedEvent() {
			cachedCanvas = null;
		}

		protected virtual void Update() {
			if (!IsVisible)
				return;
			// A left or right click outside the tooltip's rect dismisses it without calling the
			// callback.
			if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1)) {
				var camera = ParentCanvas.worldCamera;
				if (!RectTransformUtility.RectangleContainsScreenPoint(RectTransform, Input.mousePosition, camera)) {
					HideTooltip(0f, 0.1f);
				}
			}
			else if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return)) {
				// The callback is called before hiding because HideTooltip sets it to null.
				if (callback != null)
					callback(inputField.text);
				HideTooltip(0f, 0.1f);
			}
		}

		private void CacheComponents() {
			if (cachedCanvas == null) {
				cachedCanvas = ParentCanvas;
				cachedRect = cachedCanvas.GetComponent<RectTransform>().rect;
			}
		}

		public void PositionOver(GameObject obj) {
			CacheComponents();
			var pos = UI.WorldToCanvasPoint(cachedCanvas, obj.transform.position);
			RectTransform.anchoredPosition = pos;
		}

		/// <summary>
		/// Converts the pointer to canvas space, adds offset and borders, and clamps the result to
		/// the cached canvas rect. With a 1920 by 1080 canvas, a 400 by 200 tooltip and zero
		/// borders, x ranges from 0 to 1520 and y from -880 to 0, so a pointer x of 1800 lands at
		/// 1520.
		/// </summary>
		public void PositionOverMouse(Vector2 offset = new Vector2()) {
			CacheComponents();
			var pos = UI.ScreenToCanvasPoint(cachedCanvas, Input.mousePosition) + offset;
			var rect = RectTransform.rect;
			var canvasRect = cachedRect;
			pos.x = Mathf.Clamp(pos.x + borders.x, 0f, canvasRect.width - (rect.width - borders.z));
			pos.y = Mathf.Clamp(pos.y + borders.y, -(canvasRect.height - (rect.height - borders.w)), 0f);
			RectTransform.anchoredPosition = pos;
		}

		private enum FadeStates {
			FadingIn,
			Visible,
			FadingOut,
			Invisible
		}

		/// <summary>
		/// Starts as Visible so the HideTooltip call in Start passes its guard and actually fades
		/// out and deactivates the object.
		/// </summary>
		private FadeStates fadeState = FadeStates.Visible;

		private Sequence fadeTween;

		public void ShowTooltip(string title, string text, Action<string> inputFieldValueCallback, float fadeInDelay = 0f, float fadeDuration = 0.1f) {
			// Returns while the tooltip is already fading in or shown, or while TransitionManager
			// reports running transitions.
			if (fadeState == FadeStates.FadingIn || fadeState == FadeStates.Visible)
				return;
			if (TransitionManager.AreTransitionsRunning)
				return;

			foreach (var key in closeKeys) {
				UserInterfaceManager.AddToKeyQueue(key, TryCloseInputField);
			}

			// Space gets a blocking handler only when it is not already a close key.
			if (!closeKeys.Contains(KeyCode.Space)) {
				UserInterfaceManager.AddToKeyQueue(KeyCode.Space, BlockSpace);
			}
			UserInterfaceManager.AddToKeyQueue(KeyCode.W, BlockSpace);
			UserInterfaceManager.AddToKeyQueue(KeyCode.A, BlockSpace);
			UserInterfaceManager.AddToKeyQueue(KeyCode.S, BlockSpace);
			UserInterfaceManager.AddToKeyQueue(KeyCode.D, BlockSpace);

			UserInterfaceManager.AddToKeyQueue(KeyCode.LeftArrow, BlockSpace);
			UserInterfaceManager.AddToKeyQueue(KeyCode.RightArrow, BlockSpace);
			UserInterfaceManager.AddToKeyQueue(KeyCode.UpArrow, BlockSpace);
			UserInterfaceManager.AddToKeyQueue(KeyCode.DownArrow, BlockSpace);

			// Every registration here is matched by a removal in HideTooltip.
			SelectionRectangle.OnTryDrawSelection.AddListener(OnTryDrawSelection);

			tooltipTitle.text = title;
			inputField.text = text;
			UpdateCharacterLimitText();
			callback = inputFieldValueCallback;

			TweenUtilities.NullTween(ref fadeTween);
			var canvasGroup = CanvasGroup;

			// The background alpha is zeroed so that it fades in alongside the canvas group, both
			// after fadeInDelay.
			tooltipBackground.alpha = 0f;

			tooltipBackground.gameObject.Activate();
			gameObject.Activate();
			// Places the tooltip left of and above the pointer by 45% of its width and 35% of its
			// height, which is (-180, 70) for a 400 by 200 tooltip, before PositionOverMouse
			// clamps it.
			PositionOverMouse(new Vector2(-RectTransform.rect.width * 0.45f, RectTransform.rect.height * 0.35f));

			fadeTween = DOTween.Sequence();
			fadeTween.Append(canvasGroup.DOFade(1f, fadeDuration).SetDelay(fadeInDelay));
			fadeTween.Join(tooltipBackground.DOFade(maxBackgroundAlpha, fadeDuration).SetDelay(fadeInDelay));
			fadeTween.OnComplete(() => {
				fadeTween = null;
				fadeState = FadeStates.Visible;

			});
			inputField.ActivateInputField();
			// Set after the sequence is built. OnComplete moves it to Visible when both fades end.
			fadeState = FadeStates.FadingIn;
		}

		/// <summary>
		/// Even with zero delay and duration, deactivation waits for the sequence's OnComplete.
		/// </summary>
		public void HideTooltip(float fadeOutDelay = 0f, float fadeDuration = 0.1f) {
			if (fadeState == FadeStates.FadingOut || fadeState == FadeStates.Invisible)
				return;

			foreach (var key in closeKeys) {
				UserInterfaceManager.RemoveFromKeyQueue(key, TryCloseInputField);
			}

			UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Space, BlockSpace);
			UserInterfaceManager.RemoveFromKeyQueue(KeyCode.W, BlockSpace);
			UserInterfaceManager.RemoveFromKeyQueue(KeyCode.A, BlockSpace);
			UserInterfaceManager.RemoveFromKeyQueue(KeyCode.S, BlockSpace);
			UserInterfaceManager.RemoveFromKeyQueue(KeyCode.D, BlockSpace);

			UserInterfaceManager.RemoveFromKeyQueue(KeyCode.LeftArrow, BlockSpace);
			UserInterfaceManager.RemoveFromKeyQueue(KeyCode.RightArrow, BlockSpace);
			UserInterfaceManager.RemoveFromKeyQueue(KeyCode.UpArrow, BlockSpace);
			UserInterfaceManager.RemoveFromKeyQueue(KeyCode.DownArrow, BlockSpace);

			SelectionRectangle.OnTryDrawSelection.RemoveListener(OnTryDrawSelection);

			// After this, a later accept cannot reach the previous caller.
			callback = null;
			TweenUtilities.NullTween(ref fadeTween);
			var canvasGroup = CanvasGroup;
			fadeTween = DOTween.Sequence();
			fadeTween.Append(canvasGroup.DOFade(0f, fadeDuration).SetDelay(fadeOutDelay));
			fadeTween.Join(tooltipBackground.DOFade(0f, fadeDuration).SetDelay(fadeOutDelay));
			fadeTween.OnComplete(() => {
				fadeTween = null;
				fadeState = FadeStates.Invisible;
				tooltipBackground.gameObject.Deactivate();
				gameObject.Deactivate();
			});
			fadeState = FadeStates.FadingOut;
		}

		public bool IsVisible {
			get {
				// The fade-in phase counts as visible and a fade-out does not, so Update stops
				// reacting as soon as a hide starts.
				return gameObject.activeSelf && (fadeState == FadeStates.FadingIn || fadeState == FadeStates.Visible);
			}
		}

		/// <summary>
		/// Registered for Space, WASD and the arrow keys while the tooltip is shown. It does
		/// nothing and returns false to the key queue.
		/// </summary>
		private bool BlockSpace() {
			return false;
		}
		private void OnTryDrawSelection(Dalrolin.Core.TryBool tb) {
			// Adds false to the TryBool raised by SelectionRectangle, for as long as the listener
			// attached in ShowTooltip stays on.
			tb += false;
		}

		private bool TryCloseInputField() {
			HideTooltip(0f, 0.1f);
			// Hides without calling the callback, then returns true to the key queue.
			return true;
		}

		private void OnInputFieldChanged(string text) {
			UpdateCharacterLimitText();
		}

		private void UpdateCharacterLimitText() {
			// Shows the current length against the field's limit, such as "12 / 40".
			characterLimit.text = string.Format("{0} / {1}", inputField.text.Length, inputField.characterLimit);
		}

		private Action<string> callback;
		public void OnAcceptMouseDown(PointerEventData eventData) {
			if (callback != null)
				callback(inputField.text);
			HideTooltip(0f, 0.1f);
		}

		public void OnCancelMouseDown(PointerEventData eventData) {
			HideTooltip(0f, 0.1f);
		}
	}
}
