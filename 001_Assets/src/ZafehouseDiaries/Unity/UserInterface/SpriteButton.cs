/*
 * Builds a sprite button from two child images: a dimmed copy offset slightly down-right as a drop
 * shadow, and the button sprite on top. An existing child with the expected name is reused instead
 * of creating a new one. Initialise runs lazily from every entry point, including edit mode
 * through OnValidate. It also makes sure there is a mouse input handler on the button image and a
 * CanvasGroup, which backs Alpha. Hovering turns the button white, and leaving restores the dimmer
 * grey.
 */
using Dalrolin.Unity;
using Dalrolin.Unity.UserInterface;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ZafehouseDiaries.Unity.UserInterface {
	[ExecuteInEditMode]
	public class SpriteButton : MonoBehaviourBase {
		[SerializeField] private Sprite buttonSprite;
		/// <summary>
		/// Grey at 0.75 so that the white hover colour reads as a highlight.
		/// </summary>
		private Color normalButtonColour = new Color(0.75f, 0.75f, 0.75f);
		private Color hoverButtonColour = Color.white;
		private Color shadowColour = Color.black.WithAlpha(0.5f);

		private Image buttonImage;
		private Image shadowImage;
		private UnityUIMouseInputHandler inputHandler;
		private CanvasGroup canvasGroup;
		/// <summary>
		/// Once true, later calls skip every lookup, so children removed afterwards are not
		/// recreated.
		/// </summary>
		private bool initialised;

		/// <summary>
		/// Goes through the CanvasGroup, so the shadow and the button fade together; the value is
		/// clamped to 0 to 1.
		/// </summary>
		public float Alpha {
			get {
				this.Initialise();
				return this.canvasGroup.alpha;
			}
			set {
				this.Initialise();
				this.canvasGroup.alpha = Mathf.Clamp01(value);
			}
		}

		private void Start() {
			Initialise();

			this.inputHandler.OnMouseButtonDown.AddListener(this.OnButtonDown);
			this.inputHandler.OnMouseEnter.AddListener(this.OnButtonEnter);
			this.inputHandler.OnMouseLeave.AddListener(this.OnButtonLeave);
		}

		/// <summary>
		/// Searches for existing children by name first, so repeated edit-mode runs don't pile up
		/// duplicates. The shadow is created before the button so the button, as the later sibling,
		/// draws over it.
		/// </summary>
		private void Initialise() {
			if (initialised) {
				return;
			}

			if (this.shadowImage == null) {
				var t = this.transform.FindChild("Shadow Sprite");
				if (t != null) {
					this.shadowImage = t.GetComponent<Image>();
				}

				if (this.shadowImage == null) {
					GameObject go = new GameObject("Shadow Sprite");
					RectTransform rt = go.AddComponent<RectTransform>();
					rt.SetParent(this.transform, false);
					rt.anchorMin = Vector2.zero;
					rt.anchorMax = Vector2.one;
					rt.localEulerAngles = Vector3.zero;
					rt.anchoredPosition = Vector2.zero;
					rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, base.GetComponent<RectTransform>().rect.width);
					rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, base.GetComponent<RectTransform>().rect.height);
					// Tiny offset down and to the right that makes the shadow show as a drop
					// shadow.
					rt.anchoredPosition = new Vector2(0.0025f, -0.0025f);

					this.shadowImage = go.AddComponent<Image>();
					this.shadowImage.preserveAspect = true;
					this.shadowImage.sprite = this.buttonSprite;
					this.shadowImage.color = shadowColour;
				}
			}

			if (this.buttonImage == null) {
				var t = this.transform.FindChild("Button Sprite");
				if (t != null) {
					this.buttonImage = t.GetComponent<Image>();
				}

				if (this.buttonImage == null) {
					GameObject go = new GameObject("Button Sprite");
					RectTransform rtTick = go.AddComponent<RectTransform>();
					rtTick.SetParent(this.transform, false);
					rtTick.anchorMin = Vector2.zero;
					rtTick.anchorMax = Vector2.one;
					rtTick.localEulerAngles = Vector3.zero;
					rtTick.anchoredPosition = Vector2.zero;
					rtTick.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, base.GetComponent<RectTransform>().rect.width);
					rtTick.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, base.GetComponent<RectTransform>().rect.height);

					this.buttonImage = go.AddComponent<Image>();
					this.buttonImage.preserveAspect = true;
					this.buttonImage.sprite = this.buttonSprite;
					this.buttonImage.color = normalButtonColour;
				}
			}

			if (this.inputHandler == null) {
				// The handler sits on the button image child, so pointer events use that image's
				// area.
				this.inputHandler = this.buttonImage.gameObject.GetComponent<UnityUIMouseInputHandler>();
				if (this.inputHandler == null) {
					this.inputHandler = this.buttonImage.gameObject.AddComponent<UnityUIMouseInputHandler>();
				}
			}

			if(this.canvasGroup == null) {
				this.canvasGroup = this.gameObject.GetComponent<CanvasGroup>();
				if(this.canvasGroup == null) {
					this.canvasGroup = this.gameObject.AddComponent<CanvasGroup>();
				}
			}

			this.initialised = true;
		}

		/// <summary>
		/// Only outside play mode: copies the sprite chosen in the inspector onto both images.
		/// </summary>
		private void OnValidate() {
			if (Application.isPlaying) {
				return;
			}

			Initialise();

			this.buttonImage.sprite = this.buttonSprite;
			this.shadowImage.sprite = this.buttonSprite;
		}

		/// <summary>
		/// Ignores anything but a left click; a left click only makes sure the button is
		/// initialised.
		/// </summary>
		private void OnButtonDown(PointerEventData eventData) {
			if (!eventData.WasLeftClicked()) {
				return;
			}

			Initialise();
		}

		private void OnButtonEnter(PointerEventData eventData) {
			Initialise();

			this.buttonImage.color = hoverButtonColour;
		}

		private void OnButtonLeave(PointerEventData eventData) {
			Initialise();

			this.buttonImage.color = normalButtonColour;
		}
	}
}
