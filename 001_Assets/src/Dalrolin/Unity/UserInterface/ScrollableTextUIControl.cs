namespace Dalrolin.Unity.UserInterface
{
    using global::TMPro;
    using UnityEngine;
    using UnityEngine.EventSystems;

    /// <summary>
    /// A text mesh inside a clipping viewport that the mouse wheel scrolls while the pointer is
    /// over it. Setting <see cref="Text"/> shows the new text from its top. The text can move
    /// down until its bottom line reaches the viewport's bottom, and not at all when it fits.
    /// </summary>
    public class ScrollableTextUIControl : UIBehaviourBase, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        private TextMeshProUGUI textMesh;

        [SerializeField]
        private RectTransform viewport;

        [Tooltip("Canvas units moved per unit of the scroll wheel axis.")]
        [SerializeField]
        private float scrollSpeed = 200f;

        private bool pointerOver;
        private float scrollOffset;
        private Vector2 topPosition;
        private bool gotTopPosition;

        private TextMeshProUGUI TextMesh
        {
            get
            {
                if (textMesh == null)
                {
                    textMesh = this.GetComponentInChildren<TextMeshProUGUI>(true);
                }
                if (!gotTopPosition)
                {
                    topPosition = textMesh.rectTransform.anchoredPosition;
                    gotTopPosition = true;
                }
                return textMesh;
            }
        }

        private RectTransform Viewport
        {
            get { return viewport != null ? viewport : (RectTransform)transform; }
        }

        public string Text
        {
            get { return TextMesh.text; }
            set
            {
                TextMesh.text = value;
                TextMesh.ForceMeshUpdate();
                ScrollTo(0f);
            }
        }

        private float MaxScroll
        {
            get { return Mathf.Max(0f, TextMesh.preferredHeight - Viewport.rect.height); }
        }

        private void ScrollTo(float offset)
        {
            scrollOffset = Mathf.Clamp(offset, 0f, MaxScroll);
            TextMesh.rectTransform.anchoredPosition = topPosition + new Vector2(0f, scrollOffset);
        }

        private void Update()
        {
            if (!pointerOver)
            {
                return;
            }
            float wheel = Input.GetAxisRaw("Mouse ScrollWheel");
            if (wheel != 0f)
            {
                // Wheel up (positive) moves back towards the top.
                ScrollTo(scrollOffset - wheel * scrollSpeed);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            pointerOver = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            pointerOver = false;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            pointerOver = false;
        }
    }
}
