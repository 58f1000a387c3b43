// Stand-in for UnityEngine.UI.LayoutRebuilder, VerticalLayoutGroup and UnityEngine.RectOffset
// (engine UI module): a layout rebuild stacks the children of the vertical group at once.
namespace UnityEngine
{
    public class RectOffset
    {
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left; this.right = right; this.top = top; this.bottom = bottom;
        }

        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
        public int horizontal { get { return left + right; } }
        public int vertical { get { return top + bottom; } }
    }
}

namespace UnityEngine.UI
{
    public static class LayoutRebuilder
    {
        /// <summary>Lays out the outermost layout group at or above rect (the engine does it at the end of the frame).</summary>
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
            // As the engine: no rect, nothing to lay out.
            if (rect == null)
                return;
            // The rect itself when it is a group, otherwise its parent; then up while the parents are groups.
            Transform start = Group(rect) != null ? rect : rect.parent;
            VerticalLayoutGroup root = null;
            for (Transform t = start; t != null && Group(t) != null; t = t.parent)
                root = Group(t);
            if (root != null) root.Layout();
        }

        static VerticalLayoutGroup Group(Transform t)
        {
            var group = t.GetComponent<VerticalLayoutGroup>();
            return group != null && group.IsActive() ? group : null;
        }
    }

    public class VerticalLayoutGroup : EventSystems.UIBehaviour
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        [SerializeField] protected float m_Spacing;
        [SerializeField] protected bool m_ChildForceExpandWidth = true;

        public RectOffset padding { get { return m_Padding; } set { m_Padding = value; } }
        public float spacing { get { return m_Spacing; } set { m_Spacing = value; } }
        public bool childForceExpandWidth { get { return m_ChildForceExpandWidth; } set { m_ChildForceExpandWidth = value; } }

        protected override void OnEnable()
        {
            base.OnEnable();
            Layout();
        }

        /// <summary>Stacks the active children from the top edge down, keeping their heights; widths fill the padded width when forced.</summary>
        internal void Layout()
        {
            var self = transform as RectTransform;
            if (self == null) return;
            float width = self.rect.width - padding.horizontal;
            float y = padding.top;
            for (int i = 0; i < self.childCount; i++)
            {
                var child = self.GetChild(i) as RectTransform;
                if (child == null || !child.gameObject.activeInHierarchy) continue;
                float h = child.rect.height;
                float w = childForceExpandWidth ? width : child.rect.width;
                child.anchorMin = new Vector2(0f, 1f);
                child.anchorMax = new Vector2(0f, 1f);
                child.sizeDelta = new Vector2(w, h);
                child.anchoredPosition = new Vector2(padding.left + w * child.pivot.x, -(y + h * (1f - child.pivot.y)));
                y += h + spacing;
                var inner = child.GetComponent<VerticalLayoutGroup>();
                if (inner != null && inner.IsActive()) inner.Layout();
            }
        }
    }
}
