/*
 * Shows a single shared slider popup that lets the player pick a whole number from 0 to a maximum
 * and hands the chosen value to a caller's callback. The static ShowSlider and HideSlider calls go
 * through the singleton instance, and a fadeState field tracks the fade-in or fade-out so repeated
 * calls are ignored. While the slider is open, Update and the button, bar and grip handlers all
 * change currentValue and call UpdateUI to redraw the grip and the "current / max" text. Accept,
 * Enter and "move all" pass the value to the callback and hide the slider; Cancel and the close
 * keys just hide it.
 */
using DG.Tweening;

using Dalrolin.Unity;
using Dalrolin.Unity.UserInterface;

using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ZafehouseDiaries.Unity.UserInterface
{
    public class SliderTooltip : Singleton<SliderTooltip>
    {
        [MonoBehaviourBase.CacheComponent]
        private RectTransform rectTransform;

        [SerializeField]
        private Vector4 borders;
        [SerializeField]
        private CanvasGroup sliderBackground;
        [SerializeField]
        private TMPro.TextMeshProUGUI sliderTitle;
        [SerializeField]
        private TMPro.TextMeshProUGUI sliderValue;
        [SerializeField]
        private UIButton increaseArrow;
        [SerializeField]
        private UIButton decreaseArrow;
        [SerializeField]
        private UnityEngine.UI.Image sliderBar;
        [SerializeField]
        private UnityEngine.UI.Image sliderGrip;
        [SerializeField]
        private UIButton acceptButton;
        [SerializeField]
        private UIButton moveAllButton;
        [SerializeField]
        private UIButton cancelButton;

        /// <summary>
        /// maxValue and currentValue are set by ShowSliderInternal; every change path keeps
        /// currentValue within 0..maxValue.
        /// </summary>
        private int maxValue;
        private int currentValue;
        /// <summary>
        /// The background alpha set in the inspector, captured in Start before the first hide fades
        /// it to zero, so each fade-in can restore it.
        /// </summary>
        private float maxBackgroundAlpha;
        /// <summary>
        /// Cleared on every hide, so a callback set by one ShowSlider call is not invoked after
        /// that slider closes.
        /// </summary>
        private Action<int> valueChangeCallback;

        private CanvasGroup canvasGroup;

        /// <summary>
        /// Set while the grip is held, and Update then follows the mouse instead of reading keys; a
        /// hide also clears it so a new show does not start mid-drag.
        /// </summary>
        private bool draggingGrip = false;

        /// <summary>
        /// Lazily filled by CacheComponents and cleared on resolution change, so the canvas rect
        /// used for clamping is read again after a resize.
        /// </summary>
        private Canvas cachedCanvas;
        private Rect cachedRect;

        private Sequence fadeTween;

        protected RectTransform RectTransform
        {
            get
            {
                if (this.rectTransform == null)
                {
                    this.rectTransform = base.GetComponent<RectTransform>();
                }

                return this.rectTransform;
            }
        }

        protected Canvas ParentCanvas
        {
            get
            {
                return base.GetComponentInParent<Canvas>();
            }
        }

        /// <summary>
        /// Adds a CanvasGroup when the object has none, so the fade tweens always have a group to
        /// animate.
        /// </summary>
        protected CanvasGroup CanvasGroup
        {
            get
            {
                if (this.canvasGroup == null)
                {
                    this.canvasGroup = base.GetComponent<CanvasGroup>();

                    if (this.canvasGroup == null)
                    {
                        this.canvasGroup = base.gameObject.AddComponent<CanvasGroup>();
                    }
                }

                return this.canvasGroup;
            }
        }

        /// <summary>
        /// fadeState starts as Visible, so this hide is not skipped; its zero duration fades the
        /// popup out at once and deactivates it when the tween completes.
        /// </summary>
        protected virtual void Start()
        {
            this.maxBackgroundAlpha = this.sliderBackground.alpha;

            this.HideSliderInternal(0f, 0f);

            this.increaseArrow.OnMouseButtonDown.AddListener(this.OnIncreaseValueMouseDown);
            this.decreaseArrow.OnMouseButtonDown.AddListener(this.OnDecreaseValueMouseDown);

            this.acceptButton.OnMouseButtonDown.AddListener(this.OnAcceptMouseDown);
            this.moveAllButton.OnMouseButtonDown.AddListener(this.OnMoveAllMouseDown);
            this.cancelButton.OnMouseButtonDown.AddListener(this.OnCancelMouseDown);

            Dalrolin.Unity.UserInterface.UIInteraction.OnClick(this.sliderBar, OnSliderBarClick, false);

            // The grip gets a mouse handler added at runtime so that pressing and releasing it
            // toggles draggingGrip.
            UnityUIMouseInputHandler sliderGripMouseHandler = this.sliderGrip.gameObject.AddComponent<UnityUIMouseInputHandler>();
            sliderGripMouseHandler.OnMouseButtonDown.AddListener(this.OnGripMouseDown);
            sliderGripMouseHandler.OnMouseButtonUp.AddListener(this.OnGripMouseUp);

            Events.OnResolutionChangedEvent += this.Events_OnResolutionChangedEvent;
        }

        private void Events_OnResolutionChangedEvent()
        {
            this.cachedCanvas = null;
        }

        protected virtual void Update()
        {
            // Input is read only while the slider is active and fading in or fully shown, so keys
            // pressed during a fade-out are ignored.
            if (this.IsVisible == false)
            {
                return;
            }

            if (this.draggingGrip == true)
            {
                Vector2 res = Vector2.zero;

                Camera worldCam = ParentCanvas.worldCamera;
                // Converts the mouse to bar-local coordinates, where the bar spans from -width/2
                // to +width/2 around its centre.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(this.sliderBar.rectTransform, Input.mousePosition, worldCam, out res);

                Rect r = this.sliderBar.rectTransform.rect;
                float left = -(r.width * 0.5f);
                float right = -left;

                // Maps the x position to 0..1 across the bar and clamps it, so dragging past
                // either end stops at 0 or maxValue.
                float t = Mathf.Clamp01(Mathf.InverseLerp(left, right, res.x));

                // Rounds up: with maxValue 10, a bar 200 wide and the mouse at local x 15, t =
                // InverseLerp(-100, 100, 15) = 0.575, so the value is ceil(5.75) = 6.
                int val = Mathf.CeilToInt(this.maxValue * t);

                // UpdateUI runs only when the value changes, not on every frame of the drag.
                if (this.currentValue != val)
                {
                    this.currentValue = val;
                    this.UpdateUI();
                }
            }
            else
            {
                // Enter confirms the value just like the accept button.
                if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
                {
                    if (this.valueChangeCallback != null)
                    {
                        this.valueChangeCallback(this.currentValue);
                    }

                    this.HideSliderInternal(0f, 0.1f);
                    return;
                }

                // Left input or scrolling down lowers the value by one; right input or scrolling
                // up raises it, limited to 0..maxValue.
                if (InputManager.GetBasicInputDown(InputManager.BasicInputs.Left) || UserInterfaceManager.MouseWheel < 0f)
                {
                    DecreaseSliderValue(1);
                }
                else if (InputManager.GetBasicInputDown(InputManager.BasicInputs.Right) || UserInterfaceManager.MouseWheel > 0f)
                {
                    IncreaseSliderValue(1);
                }
            }
        }

        private void OnGripMouseDown(PointerEventData eventData)
        {
            if (this.draggingGrip == true)
            {
                return;
            }

            this.draggingGrip = true;
        }

        private void OnGripMouseUp(PointerEventData eventData)
        {
            if (this.draggingGrip == false)
            {
                return;
            }

            this.draggingGrip = false;
        }

        /// <summary>
        /// Jumps the value to the clicked point, using the same centre-relative mapping and upward
        /// rounding as grip dragging.
        /// </summary>
        private void OnSliderBarClick(PointerEventData eventData)
        {
            Vector2 res = Vector2.zero;

            RectTransformUtility.ScreenPointToLocalPointInRectangle(this.sliderBar.rectTransform, Input.mousePosition, eventData.pressEventCamera, out res);

            Rect r = this.sliderBar.rectTransform.rect;
            float left = -(r.width * 0.5f);
            float right = -left;

            float t = Mathf.Clamp01(Mathf.InverseLerp(left, right, res.x));

            this.currentValue = Mathf.CeilToInt(this.maxValue * t);
            this.UpdateUI();
        }

        private void OnDecreaseValueMouseDown(PointerEventData eventData)
        {
            this.DecreaseSliderValue();
        }

        private void OnIncreaseValueMouseDown(PointerEventData eventData)
        {
            this.IncreaseSliderValue();
        }

        /// <summary>
        /// Confirms the maximum at once, without first showing it on the slider.
        /// </summary>
        private void OnMoveAllMouseDown(PointerEventData eventData)
        {
            this.currentValue = this.maxValue;

            if (this.valueChangeCallback != null)
            {
                this.valueChangeCallback(this.currentValue);
            }

            this.HideSliderInternal(0f, 0.1f);
        }

        private void OnAcceptMouseDown(PointerEventData eventData)
        {
            if (this.valueChangeCallback != null)
            {
                this.valueChangeCallback(this.currentValue);
            }

            this.HideSliderInternal(0f, 0.1f);
        }

        /// <summary>
        /// Hides without invoking the callback, so the caller gets no value.
        /// </summary>
        private void OnCancelMouseDown(PointerEventData eventData)
        {
            this.HideSliderInternal(0f, 0.1f);
        }

        /// <summary>
        /// The canvas and its rect are read only once until a resolution change clears
        /// cachedCanvas.
        /// </summary>
        private void CacheComponents()
        {
            if (this.cachedCanvas == null)
            {
                this.cachedCanvas = this.ParentCanvas;
                this.cachedRect = this.cachedCanvas.GetComponent<RectTransform>().rect;
            }
        }

        public void PositionOver(GameObject obj)
        {
            this.CacheComponents();

            Vector2 canvasPoint = UI.WorldToCanvasPoint(this.cachedCanvas, obj.transform.position);

            this.RectTransform.anchoredPosition = canvasPoint;
        }

        /// <summary>
        /// The result is an anchoredPosition in canvas units, so this expects the popup to be
        /// anchored to the canvas's top-left, with y going down as negative values.
        /// </summary>
        public void PositionOverMouse(Vector2 offset = default(Vector2))
        {
            this.CacheComponents();

            Vector2 canvasPoint = UI.ScreenToCanvasPoint(this.cachedCanvas, Input.mousePosition) + offset;
            Rect rect = this.RectTransform.rect;
            Rect canvasRect = this.cachedRect;

            // Keeps the popup inside the canvas horizontally, with borders.x added as an offset
            // and borders.z allowing that much overhang: on a 1920-wide canvas with a 300-wide
            // popup and borders.z 0, x is clamped to 0..1620.
            canvasPoint.x = Mathf.Clamp(canvasPoint.x + borders.x, 0, canvasRect.width - (rect.width - borders.z));
            // The same vertical clamp, using borders.y as the offset and borders.w as the
            // overhang, where y runs from 0 at the top down to minus the canvas height.
            canvasPoint.y = Mathf.Clamp(canvasPoint.y + borders.y, -(canvasRect.height - (rect.height - borders.w)), 0);

            this.RectTransform.anchoredPosition = canvasPoint;
        }

        private void IncreaseSliderValue(int increment = 1)
        {
            this.currentValue = Mathf.Min(this.currentValue + increment, this.maxValue);
            this.UpdateUI();
        }

        private void DecreaseSliderValue(int increment = 1)
        {
            this.currentValue = Mathf.Max(this.currentValue - increment, 0);
            this.UpdateUI();
        }

        /// <summary>
        /// Places the grip at currentValue / maxValue of the way along the bar, from its left edge
        /// at -width/2 to its right edge at +width/2, keeping the grip's own y.
        /// </summary>
        private void UpdateUI()
        {
            this.sliderValue.text = string.Format("{0} / {1}", this.currentValue, this.maxValue);

            Rect barRect = this.sliderBar.rectTransform.rect;
            Rect gripRect = this.sliderGrip.rectTransform.rect;

            float t = (float)currentValue / (float)this.maxValue;
            float left = -(barRect.width * 0.5f);
            float right = -left;

            Vector2 anchorPos = new Vector2(Mathf.Lerp(left, right, t), this.sliderGrip.rectTransform.anchoredPosition.y);

            this.sliderGrip.rectTransform.anchoredPosition = anchorPos;
        }

        public static void ShowSlider(string title, Action<int> valueCallback, int maxValue, int startValue = 0, float fadeInDelay = 0f, float fadeDuration = 0.1f)
        {
            Instance.ShowSliderInternal(title, valueCallback, maxValue, startValue, fadeInDelay, fadeDuration);
        }

        /// <summary>
        /// A show is ignored while one is already shown or fading in, or while transitions are
        /// running; invalid arguments throw only after those checks.
        /// </summary>
        private void ShowSliderInternal(string title, Action<int> valueCallback, int maxValue, int startValue = 0, float fadeInDelay = 0f, float fadeDuration = 0.1f)
        {
            if (this.fadeState == FadeStates.FadingIn || this.fadeState == FadeStates.Visible)
            {
                return;
            }

            if (TransitionManager.AreTransitionsRunning == true)
            {
                return;
            }

            if (string.IsNullOrEmpty(title) == true)
            {
                throw new ArgumentNullException("Title cannot be null.");
            }

            if (maxValue <= 0)
            {
                throw new ArgumentOutOfRangeException("Max value must be greater than zero.");
            }

            // Only the upper bound is applied here, so a start value above maxValue shows as
            // maxValue.
            startValue = Mathf.Min(startValue, maxValue);

            // Each configured close key calls TryCloseSlider while the slider is open;
            // HideSliderInternal removes the same entries.
            foreach (KeyCode key in this.closeKeys)
            {
                UserInterfaceManager.AddToKeyQueue(key, this.TryCloseSlider, false);
            }

            // BlockSpace, which always returns false, is registered for the movement and arrow
            // keys for as long as the slider is open.
            UserInterfaceManager.AddToKeyQueue(KeyCode.W, BlockSpace);
            UserInterfaceManager.AddToKeyQueue(KeyCode.A, BlockSpace);
            UserInterfaceManager.AddToKeyQueue(KeyCode.S, BlockSpace);
            UserInterfaceManager.AddToKeyQueue(KeyCode.D, BlockSpace);
            UserInterfaceManager.AddToKeyQueue(KeyCode.LeftArrow, BlockSpace);
            UserInterfaceManager.AddToKeyQueue(KeyCode.RightArrow, BlockSpace);
            UserInterfaceManager.AddToKeyQueue(KeyCode.UpArrow, BlockSpace);
            UserInterfaceManager.AddToKeyQueue(KeyCode.DownArrow, BlockSpace);

            this.valueChangeCallback = valueCallback;
            // Any running fade tween is dropped before a new one starts, so a fade-out still in
            // progress cannot deactivate the newly shown slider.
            TweenUtilities.NullTween(ref this.fadeTween);

            CanvasGroup cg = this.CanvasGroup;

            // The background starts transparent here and is brought up to maxBackgroundAlpha by
            // the tween below.
            this.sliderBackground.alpha = 0f;

            GameObjects.Activate(this.sliderBackground.gameObject);
            GameObjects.Activate(base.gameObject);

            this.sliderTitle.text = title;

            this.currentValue = startValue;
            this.maxValue = maxValue;

            // currentValue and maxValue must be set before UpdateUI, because UpdateUI divides by
            // maxValue.
            this.UpdateUI();

            // Offsets the popup by 45% of its width to the left and 35% of its height up from the
            // mouse before clamping.
            this.PositionOverMouse(new Vector2(-this.RectTransform.rect.width * 0.45f, this.RectTransform.rect.height * 0.35f));

            this.fadeTween = DOTween.Sequence();
            this.fadeTween.Append(cg.DOFade(1f, fadeDuration).SetDelay(fadeInDelay));
            this.fadeTween.Join(this.sliderBackground.DOFade(this.maxBackgroundAlpha, fadeDuration).SetDelay(fadeInDelay));
            this.fadeTween.OnComplete(delegate
            {
                this.fadeTween = null;
                this.fadeState = FadeStates.Visible;
            });
            // The state is FadingIn until the sequence finishes, so IsVisible is already true and
            // input works during the fade.
            this.fadeState = FadeStates.FadingIn;
        }

        private bool BlockSpace()
        {
            return false;
        }

        public static void HideSlider(float fadeOutDelay = 0f, float fadeDuration = 0.1f)
        {
            Instance.HideSliderInternal(fadeOutDelay, fadeDuration);
        }

        /// <summary>
        /// A hide is ignored while one is in progress or done; otherwise the key registrations,
        /// callback and drag state are cleared at once, and the objects are deactivated only when
        /// the fade ends.
        /// </summary>
        private void HideSliderInternal(float fadeOutDelay = 0f, float fadeDuration = 0.1f)
        {
            if (this.fadeState == FadeStates.FadingOut || this.fadeState == FadeStates.Invisible)
            {
                return;
            }

            foreach (KeyCode key in this.closeKeys)
            {
                UserInterfaceManager.RemoveFromKeyQueue(key, this.TryCloseSlider);
            }

            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.W, BlockSpace);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.A, BlockSpace);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.S, BlockSpace);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.D, BlockSpace);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.LeftArrow, BlockSpace);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.RightArrow, BlockSpace);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.UpArrow, BlockSpace);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.DownArrow, BlockSpace);

            this.valueChangeCallback = null;
            this.draggingGrip = false;

            TweenUtilities.NullTween(ref this.fadeTween);

            CanvasGroup cg = this.CanvasGroup;

            this.fadeTween = DOTween.Sequence();
            this.fadeTween.Append(cg.DOFade(0f, fadeDuration).SetDelay(fadeOutDelay));
            this.fadeTween.Join(this.sliderBackground.DOFade(0f, fadeDuration).SetDelay(fadeOutDelay));
            // Deactivating at the end of the fade is what makes IsVisible false for good and stops
            // Update from reading input.
            this.fadeTween.OnComplete(delegate
            {
                this.fadeTween = null;
                this.fadeState = FadeStates.Invisible;
                GameObjects.Deactivate(this.sliderBackground.gameObject);
                GameObjects.Deactivate(base.gameObject);
            });
            this.fadeState = FadeStates.FadingOut;
        }

        public bool IsVisible
        {
            get { return this.gameObject.activeSelf && (this.fadeState == FadeStates.FadingIn || this.fadeState == FadeStates.Visible); }
        }

        /// <summary>
        /// Returns true after hiding, which is the value handed back to UserInterfaceManager for
        /// the close keys.
        /// </summary>
        private bool TryCloseSlider()
        {
            this.HideSliderInternal(0f, 0.1f);

            return true;
        }

        /// <summary>
        /// The list is read when the slider is shown, to register the close keys, and again when it
        /// is hidden, to remove them.
        /// </summary>
        private List<KeyCode> closeKeys = new List<KeyCode>();

        private enum FadeStates
        {
            FadingIn,
            Visible,
            FadingOut,
            Invisible
        }

        /// <summary>
        /// Starts as Visible so the hide called from Start is not skipped.
        /// </summary>
        private FadeStates fadeState = FadeStates.Visible;

        /// <summary>
        /// Replaces, rather than adds to, the keys used to close the slider.
        /// </summary>
        public static void SetCloseKeys(params KeyCode[] keys)
        {
            Instance.closeKeys.Clear();
            Instance.closeKeys.AddRange(keys);
        }
    }
}
