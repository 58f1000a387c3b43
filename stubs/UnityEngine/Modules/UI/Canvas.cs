// Stand-in for UnityEngine.Canvas, CanvasGroup and RenderMode (engine UI module): they keep their
// settings; canvases are ordered for rendering by sorting order; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera;
        public int sortingOrder;
        public float scaleFactor = 1f;

        /// <summary>Id of the sorting layer; every canvas is on the default layer (0).</summary>
        public int cachedSortingLayerValue { get { return 0; } }

        public bool isRootCanvas { get { return transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null; } }

        public Canvas rootCanvas
        {
            get
            {
                var root = this;
                for (var t = transform.parent; t != null; t = t.parent)
                {
                    var c = t.GetComponent<Canvas>();
                    if (c != null) root = c;
                }
                return root;
            }
        }

        /// <summary>Position of this root canvas in the render order: enabled root canvases by sorting order.</summary>
        public int renderOrder
        {
            get
            {
                var roots = new List<Canvas>();
                foreach (var c in FindObjectsOfType<Canvas>())
                    if (c.enabled && c.isRootCanvas) roots.Add(c);
                roots.Sort((a, b) => a.sortingOrder.CompareTo(b.sortingOrder));
                int index = roots.IndexOf(rootCanvas);
                return index < 0 ? 0 : index;
            }
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        float m_Alpha = 1f;

        public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
        public bool interactable = true;
        public bool blocksRaycasts = true;
        public bool ignoreParentGroups;
    }
}
