/*
 * A reusable popup menu that shows up to one row per pooled TextMeshPro label, each row bound to
 * an Action from a caller-supplied string-to-Action dictionary. ShowContextMenu fills the rows,
 * sizes the menu to fit and places it under the mouse, then fades it in with a DOTween sequence. A
 * click outside the menu, a click on a row or a registered close key hides it again by fading out
 * and then deactivating the object. fadeState tracks the fade and guards both Show and Hide
 * against being repeated. The same close keys are registered with UserInterfaceManager's key queue
 * on show and removed on hide.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

using Dalrolin.Collections.Generic;
using Dalrolin.Unity;
using Dalrolin.Unity.UserInterface;


namespace ZafehouseDiaries.Unity.UserInterface
{
    public abstract class ContextMenu<TContextMenu> : Singleton<TContextMenu> where TContextMenu : MonoBehaviourBase
    {
        /// <summary>
        /// Added below every row when summing the menu height.
        /// </summary>
        private const float componentSpacing = 1f;
        /// <summary>
        /// Added once to the menu width, together with the x and z borders.
        /// </summary>
        private const float componentHorizontalSpacing = 10f;
        /// <summary>
        /// Added once to the menu height, together with the y and w borders.
        /// </summary>
        private const float componentFirstLastSpacing = 8f;
        private const float MinimumMenuWidth = 128f;

        [CacheComponent] private RectTransform rectTransform;
        /// <summary>
        /// The x and z values pad the width and the y and w values pad the height. x and y also
        /// shift the mouse position in PositionOverMouse.
        /// </summary>
        [SerializeField] private Vector4 borders;
        [SerializeField] private List<TextMeshProUGUI> textMeshOptions;

        [SerializeField] private Color normalColour = Color.white;
        [SerializeField] private Color highlightColour = Color.gray;

        private CanvasGroup canvasGroup;
        private Canvas cachedCanvas;
        private Rect cachedRect;
        /// <summary>
        /// Holds the options of the current Populate call. Rows are filled in this dictionary's
        /// enumeration order.
        /// </summary>
        private Dictionary<string, Action> optionActions = new Dictionary<string, System.Action>(StringComparer.Ordinal);
        /// <summary>
        /// Maps each label that is filled this time to its action. It is rebuilt on every Populate,
        /// so a click on an empty or stale label finds nothing.
        /// </summary>
        private Dictionary<TextMeshProUGUI, Action> textMeshToAction = new Dictionary<TextMeshProUGUI, Action>();
        private List<KeyCode> closeKeys = new List<KeyCode>();

        /// <summary>
        /// Show registers the keys this list holds at that moment, and Hide removes the keys it
        /// holds then.
        /// </summary>
        public void SetCloseKeys(params KeyCode[] keys)
        {
            closeKeys.Clear();
            closeKeys.AddRange(keys);
        }

        private Sequence fadeTween;
        /// <summary>
        /// The menu starts as Visible so that the HideContextMenu call in Start passes the
        /// FadingOut/Invisible guard and really hides it.
        /// </summary>
        private FadeStates fadeState = FadeStates.Visible;
        private enum FadeStates { FadingIn, Visible, FadingOut, Invisible }

        protected RectTransform RectTransform
        {
            get
            {
                if (rectTransform == null) { rectTransform = GetComponent<RectTransform>(); }
                return rectTransform;
            }
        }

        /// <summary>
        /// This is looked up on every access and is not cached, unlike cachedCanvas.
        /// </summary>
        protected UnityEngine.Canvas ParentCanvas
        {
            get
            {
                return GetComponentInParent<UnityEngine.Canvas>();
            }
        }

        protected CanvasGroup CanvasGroup
        {
            get
            {
                // A CanvasGroup is added if the object lacks one, so that the fades always have an
                // alpha to drive.
                if (canvasGroup == null)
                {
                    canvasGroup = GetComponent<CanvasGroup>();
                    if (canvasGroup == null)
                        canvasGroup = gameObject.AddComponent<CanvasGroup>();
                }
                return canvasGroup;
            }
        }


        protected virtual void Start()
        {
            // Hides instantly, so the menu is deactivated and Invisible before the first Show.
            HideContextMenu(0f, 0f);

            // Add OnEnter+OnLeave and OnLeftClick listeners for textMesh options.
            foreach (TextMeshProUGUI textMesh in textMeshOptions)
            {
                textMesh.OnClick(OnOptionClick);
                textMesh.OnEnter(OnOptionEnter);
                textMesh.OnLeave(OnOptionLeave);
            }

            // A resolution change makes the cached canvas rect stale. Clearing cachedCanvas forces
            // CacheComponents to read it again.
            Dalrolin.Unity.Events.OnResolutionChangedEvent += Events_OnResolutionChangedEvent;
        }

        private void Events_OnResolutionChangedEvent()
        {
            cachedCanvas = null;
        }

        protected virtual void Update()
        {
            if (!IsVisible)
                return;

            // Hide the context menu if the player left or right clicks off the menu.
            if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
            {
                UnityEngine.Camera worldCamera = ParentCanvas.worldCamera;
                // The world camera is passed so that the hit test also works on camera-space
                // canvases.
                if (!RectTransformUtility.RectangleContainsScreenPoint(RectTransform, Input.mousePosition, worldCamera))
                {
                    HideContextMenu(0f, 0f);
                    return;
                }
            }
        }

        private void OnOptionClick(UnityEngine.EventSystems.PointerEventData eventData)
        {
            if (!eventData.WasLeftClicked())
                return;

            // Lookup the associated Action.
            TextMeshProUGUI targetTextMesh = eventData.GetTargetComponent<TextMeshProUGUI>();
            if (targetTextMesh == null)
                return;

            System.Action action;
            // The label must be one that Populate filled. Otherwise the click is ignored and the
            // menu stays open.
            if (!textMeshToAction.TryGetValue(targetTextMesh, out action))
                return;

            // Run the action.
            if (action != null)
                action();

            // Play interface click sound.
            UserInterfaceManager.PlayInterfaceClick();

            // Hide the menu.
            HideContextMenu(0f, 0f);
        }

        private void OnOptionEnter(UnityEngine.EventSystems.PointerEventData eventData)
        {
            TextMeshProUGUI targetTextMesh = eventData.GetTargetComponent<TextMeshProUGUI>();
            if (targetTextMesh == null)
                return;

            targetTextMesh.color = highlightColour;
        }

        private void OnOptionLeave(UnityEngine.EventSystems.PointerEventData eventData)
        {
            TextMeshProUGUI targetTextMesh = eventData.GetTargetComponent<TextMeshProUGUI>();
            if (targetTextMesh == null)
                return;

            targetTextMesh.color = normalColour;
        }

        private void CacheComponents()
        {
            // Cache the parent canvas and rect.
            if (cachedCanvas == null)
            {
                // The canvas and its rect are read together and cleared together, so cachedRect
                // always belongs to cachedCanvas.
                cachedCanvas = ParentCanvas;
                cachedRect = cachedCanvas.GetComponent<RectTransform>().rect;
            }   
        }

        public void PositionOver(GameObject obj)
        {
            CacheComponents();

            Vector2 anchoredPosition = cachedCanvas.WorldToCanvasPoint(obj.transform.position);
            RectTransform.anchoredPosition = anchoredPosition;
        }

        public void PositionOverMouse(Vector2 offset = new Vector2())
        {
            // Position the top-left of the context menu at the mouse, with an offset if required.
            CacheComponents();

            Vector2 anchoredPosition = cachedCanvas.ScreenToCanvasPoint(Input.mousePosition) + offset;
               
            // The menu is clamped to stay inside the canvas. For example, with a 1920x1080 canvas,
            // a 200x100 menu and zero borders, x is kept in 0..1720 and y in -980..0, because y
            // runs downward from the top as a negative value.
            Rect rect = this.RectTransform.rect;
            Rect canvasRect = cachedRect;
            anchoredPosition.x = Mathf.Clamp(anchoredPosition.x + borders.x, 0f, canvasRect.width - (rect.width - borders.z));
            anchoredPosition.y = Mathf.Clamp(anchoredPosition.y + borders.y, -(canvasRect.height - (rect.height - borders.w)), 0f);

            RectTransform.anchoredPosition = anchoredPosition;
        }

        private void Populate(Dictionary<string, System.Action> options)
        {
            // Fetch the options.
            optionActions.Clear();
            // The caller's dictionary is copied, so later changes to it do not affect the open
            // menu.
            optionActions.AddRange(options);

            // Prepare the max bounds.
            textMeshToAction.Clear();
            var itr = optionActions.GetEnumerator();
            var min = Vector2.zero;

            // Populate menu with the options.
            for (int i = 0; i < textMeshOptions.Count; i++)
            {
                TextMeshProUGUI menuOption = textMeshOptions[i];

                // Deactivate if there are no more options.
                if (!itr.MoveNext())
                {
                    GameObjects.Deactivate(menuOption.gameObject);
                    continue;
                }

                // Activate and configure.
                KeyValuePair<string, System.Action> kvp = itr.Current;
                GameObjects.Activate(menuOption.gameObject);
                menuOption.text = kvp.Key;
                menuOption.color = normalColour;
                // Rebuilds the mesh now so that bounds reflect the new text before the width is
                // measured.
                menuOption.ForceMeshUpdate(ignoreActiveState: false);
                textMeshToAction.Add(menuOption, kvp.Value);

                // Adjust bounds.
                min.x = Mathf.Max(menuOption.bounds.size.x, min.x);
                min.y += menuOption.rectTransform.rect.height + componentSpacing;
            }

            // Adjust for borders and spacings.
            min.x += borders.x + borders.z + componentHorizontalSpacing;
            min.y += borders.y + borders.w + componentFirstLastSpacing;

            // Clamp.
            min.x = Mathf.Max(min.x, MinimumMenuWidth);

            // Resize rectTransform.
            Dalrolin.Unity.UserInterface.UI.SetSizeWithCurrentAnchors(RectTransform, min);  
        }

        public void ShowContextMenu(Dictionary<string, System.Action> options, float fadeInDelay = 0f, float fadeDuration = 0.1f)
        {
            // Ignored while the menu is showing or fading in, during transitions, or for an empty
            // option set.
            if (fadeState == FadeStates.FadingIn || fadeState == FadeStates.Visible)
                return;

            if (TransitionManager.AreTransitionsRunning)
                return;

            if (options.Count == 0)
                return;

            // Add the close keys to the key queue.
            foreach (KeyCode key in closeKeys)
                UserInterfaceManager.AddToKeyQueue(key, TryCloseContextMenu);

            TweenUtilities.NullTween(ref fadeTween);

            CanvasGroup canvasGroup = CanvasGroup;

            GameObjects.Activate(gameObject);

            // Populate runs before positioning because the mouse offset and the clamping use the
            // resized rect.
            Populate(options);

            // The negative half-width offset centres the menu horizontally on the cursor.
            PositionOverMouse(new Vector2(-RectTransform.rect.width * 0.5f, 0f));

            fadeTween = DOTween.Sequence();
            fadeTween.Append(canvasGroup.DOFade(1f, fadeDuration).SetDelay(fadeInDelay));
            fadeTween.OnComplete(() =>
            {
                fadeTween = null;
                fadeState = FadeStates.Visible;
            });

            // The state is set after the sequence is built. The completion callback later moves it
            // to Visible.
            fadeState = FadeStates.FadingIn;
        }

        public void HideContextMenu(float fadeOutDelay = 0.1f, float fadeDuration = 0.1f)
        {
            // Ignored while already fading out or hidden, so the key-queue removal and the tween
            // happen once per hide.
            if (fadeState == FadeStates.FadingOut || fadeState == FadeStates.Invisible)
                return;

            // Remove the close keys from the key queue.
            foreach (KeyCode key in closeKeys)
                UserInterfaceManager.RemoveFromKeyQueue(key, TryCloseContextMenu);

            TweenUtilities.NullTween(ref fadeTween);

            CanvasGroup canvasGroup = CanvasGroup;

            fadeTween = DOTween.Sequence();
            fadeTween.Append(canvasGroup.DOFade(0f, fadeDuration).SetDelay(fadeOutDelay));
            // The object is deactivated only when the fade finishes, so Update stops checking for
            // outside clicks from then on.
            fadeTween.OnComplete(() =>
            {
                fadeTween = null;
                fadeState = FadeStates.Invisible;
                GameObjects.Deactivate(gameObject);
            });

            fadeState = FadeStates.FadingOut;
        }

        public bool IsVisible
        {
            get
            {
                // FadingIn counts as visible, so an outside click during the fade-in already hides
                // the menu.
                return gameObject.activeSelf && (fadeState == FadeStates.Visible || fadeState == FadeStates.FadingIn);
            }
        }

        /// <summary>
        /// This is the key-queue callback for the close keys. It hides instantly and returns true.
        /// </summary>
        private bool TryCloseContextMenu()
        {
            HideContextMenu(0f, 0f);
            return true;
        }
    }
}
