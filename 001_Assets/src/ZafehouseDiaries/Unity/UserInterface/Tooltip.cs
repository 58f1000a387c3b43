/*
 * Gives tooltips a generic singleton base that fades a CanvasGroup in and out with DOTween and can
 * place the tooltip over a world object or at the mouse pointer. A fadeState field tracks the fade
 * phase so that repeated show or hide calls return at once. Fade completion callbacks set the
 * final state and deactivate the object. Any game state activation or reactivation first calls the
 * OnGameStateActivation hook for subclasses, then hides the tooltip at once.
 */
using System;
using DG.Tweening;
using UnityEngine;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity;
using Dalrolin.Unity.UserInterface;

namespace ZafehouseDiaries.Unity.UserInterface {
	public abstract class Tooltip<TTooltip> : Singleton<TTooltip> where TTooltip : MonoBehaviourBase {
		[CacheComponent]
		private RectTransform rectTransform;

		[SerializeField]
		private Vector4 borders;

		/// <summary>
		/// When set, LateUpdate moves the tooltip to the pointer every frame until it is Invisible,
		/// including during a fade-out.
		/// </summary>
		public bool DockToMousePointer;

		protected RectTransform RectTransform {
			get {
				if (rectTransform == null)
					rectTransform = GetComponent<RectTransform>();
				return rectTransform;
			}
		}

		private CanvasGroup canvasGroup;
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

		protected virtual void Start() {
			GameStateManager.OnGameStateActivation += GameStateManager_OnGameStateActivation;
			GameStateManager.OnGameStateReactivation += GameStateManager_OnGameStateActivation;
			Dalrolin.Unity.Events.OnResolutionChangedEvent += Events_OnResolutionChangedEvent;
			// Skips deactivation if ShowTooltip already ran before Start.
			if (fadeState == FadeStates.FadingIn || fadeState == FadeStates.Visible)
				return;
			gameObject.Deactivate();
		}

		private Canvas cachedCanvas;
		private Rect cachedRect;

		private void Events_OnResolutionChangedEvent() {
			cachedCanvas = null;
		}

		private void GameStateManager_OnGameStateActivation(GameState gameState) {
			OnGameStateActivation(gameState);
			// Zero delay and zero duration take the immediate path in HideTooltip.
			HideTooltip(0f, 0f);
		}

		protected virtual void OnGameStateActivation(GameState gameState) {
		}

		protected virtual void LateUpdate() {
			// Runs in LateUpdate, so the position is set after Update code has run in the same
			// frame.
			if (DockToMousePointer && fadeState != FadeStates.Invisible) {
				PositionOverMouse();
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

		public void PositionOverMouse() {
			CacheComponents();
			var pos = UI.ScreenToCanvasPoint(cachedCanvas, Input.mousePosition);
			var rect = RectTransform.rect;
			var canvasRect = cachedRect;
			// Adds borders.x and borders.y to the pointer position. It then keeps x between 0 and
			// canvas width minus tooltip width plus borders.z, and y between 0 and minus canvas
			// height plus tooltip height minus borders.w.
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
		/// Starts Invisible, so a HideTooltip call before any show returns at once and the first
		/// ShowTooltip proceeds.
		/// </summary>
		private FadeStates fadeState = FadeStates.Invisible;

		public void ShowTooltip(float fadeInDelay = 0f, float fadeDuration = 0.1f) {
			if (fadeState == FadeStates.FadingIn || fadeState == FadeStates.Visible)
				return;
			if (TransitionManager.AreTransitionsRunning)
				return;

			TweenUtilities.NullTween(ref fadeTween);
			var canvasGroup = CanvasGroup;
			gameObject.Activate();
			fadeTween = DOTween.Sequence();
			fadeTween.Append(canvasGroup.DOFade(1f, fadeDuration).SetDelay(fadeInDelay));
			fadeTween.OnComplete(() => {
				fadeTween = null;
				fadeState = FadeStates.Visible;
			});
			// Set after the sequence is built. OnComplete later moves it to Visible.
			fadeState = FadeStates.FadingIn;
		}

		[NonSerialized]
		private Sequence fadeTween;
		public void HideTooltip(float fadeOutDelay = 0.1f, float fadeDuration = 0.1f) {
			if (fadeState == FadeStates.FadingOut || fadeState == FadeStates.Invisible)
				return;

			TweenUtilities.NullTween(ref fadeTween);
			var canvasGroup = CanvasGroup;

			// With no delay and no duration, the tooltip is hidden on the spot and no tween is
			// left to complete.
			if (fadeOutDelay <= 0f && fadeDuration <= 0f) {
				canvasGroup.alpha = 0f;
				gameObject.Deactivate();
				fadeState = FadeStates.Invisible;
				return;
			}

			fadeTween = DOTween.Sequence();
			fadeTween.Append(canvasGroup.DOFade(0f, fadeDuration).SetDelay(fadeOutDelay));
			fadeTween.OnComplete(() => {
				fadeTween = null;
				fadeState = FadeStates.Invisible;
				gameObject.Deactivate();
			});
			fadeState = FadeStates.FadingOut;
		}

		public bool IsVisible {
			get {
				return gameObject.activeSelf && (fadeState == FadeStates.FadingIn || fadeState == FadeStates.Visible);
			}
		}
	}
}
