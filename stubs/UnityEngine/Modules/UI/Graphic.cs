// Stand-in for UnityEngine.UI.Graphic, UIVertex and GraphicRegistry (engine UI module): graphics
// keep colour and material, register with their canvas and build their vertices when marked
// dirty (OnFillVBO); nothing is drawn.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Color32 color;
        public Vector2 uv0;
        public Vector2 uv1;
        public Vector4 tangent;

        public static UIVertex simpleVert = new UIVertex
        {
            normal = Vector3.back,
            tangent = new Vector4(1f, 0f, 0f, -1f),
            color = new Color32(255, 255, 255, 255),
        };
    }
}

namespace UnityEngine.UI
{
    public static class GraphicRegistry
    {
        static readonly Dictionary<Canvas, List<Graphic>> graphics = new Dictionary<Canvas, List<Graphic>>();
        static readonly List<Graphic> empty = new List<Graphic>();

        public static void RegisterGraphicForCanvas(Canvas c, Graphic graphic)
        {
            if (c == null) return;
            List<Graphic> list;
            if (!graphics.TryGetValue(c, out list)) graphics[c] = list = new List<Graphic>();
            if (!list.Contains(graphic)) list.Add(graphic);
        }

        public static void UnregisterGraphicForCanvas(Canvas c, Graphic graphic)
        {
            List<Graphic> list;
            if (c != null && graphics.TryGetValue(c, out list)) list.Remove(graphic);
        }

        /// <summary>The enabled graphics registered under the canvas.</summary>
        public static IList<Graphic> GetGraphicsForCanvas(Canvas canvas)
        {
            List<Graphic> list;
            if (canvas == null || !graphics.TryGetValue(canvas, out list)) return empty;
            list.RemoveAll(g => g == null);
            return list;
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        static Material s_DefaultUI;
        static readonly List<UIVertex> s_VertexList = new List<UIVertex>();

        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;
        RectTransform m_RectTransform;
        Canvas m_Canvas;
        Canvas m_RegisteredCanvas;

        /// <summary>Whether the graphic takes part in UI raycasts.</summary>
        public bool raycastTarget = true;

        public virtual Color color
        {
            get { return m_Color; }
            set { if (m_Color != value) { m_Color = value; SetVerticesDirty(); } }
        }

        public RectTransform rectTransform
        {
            get { return m_RectTransform != null ? m_RectTransform : (m_RectTransform = GetComponent<RectTransform>()); }
        }

        /// <summary>The nearest canvas among the object and its parents.</summary>
        public Canvas canvas
        {
            get
            {
                if (m_Canvas == null) m_Canvas = GetComponentInParent<Canvas>();
                return m_Canvas;
            }
        }

        /// <summary>Draw order within the canvas: depth-first position among its active graphics, -1 when not drawn.</summary>
        public int depth
        {
            get
            {
                var c = canvas;
                if (c == null || !IsActive()) return -1;
                int index = 0;
                return Find(c.transform, ref index) ? index : -1;
            }
        }

        bool Find(Transform t, ref int index)
        {
            if (!t.gameObject.activeInHierarchy) return false;
            var g = t.GetComponent<Graphic>();
            if (g == this) return true;
            if (g != null && g.IsActive()) index++;
            for (int i = 0; i < t.childCount; i++)
                if (Find(t.GetChild(i), ref index)) return true;
            return false;
        }

        public static Material defaultGraphicMaterial
        {
            get { return s_DefaultUI != null ? s_DefaultUI : (s_DefaultUI = new Material(Shader.Find("UI/Default")) { name = "Default UI Material" }); }
        }

        public virtual Material defaultMaterial { get { return defaultGraphicMaterial; } }

        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultMaterial; }
            set { if (m_Material != value) { m_Material = value; SetMaterialDirty(); } }
        }

        public virtual Material materialForRendering { get { return material; } }

        public virtual Texture mainTexture { get { return Texture2D.whiteTexture; } }

        protected override void OnEnable()
        {
            base.OnEnable();
            m_Canvas = null;
            m_RegisteredCanvas = canvas;
            GraphicRegistry.RegisterGraphicForCanvas(m_RegisteredCanvas, this);
            SetAllDirty();
        }

        protected override void OnDisable()
        {
            GraphicRegistry.UnregisterGraphicForCanvas(m_RegisteredCanvas, this);
            m_RegisteredCanvas = null;
            base.OnDisable();
        }

        protected override void OnTransformParentChanged()
        {
            base.OnTransformParentChanged();
            m_Canvas = null;
            if (!IsActive()) return;
            GraphicRegistry.UnregisterGraphicForCanvas(m_RegisteredCanvas, this);
            m_RegisteredCanvas = canvas;
            GraphicRegistry.RegisterGraphicForCanvas(m_RegisteredCanvas, this);
            SetAllDirty();
        }

        public virtual void SetAllDirty()
        {
            SetLayoutDirty();
            SetVerticesDirty();
            SetMaterialDirty();
        }

        public virtual void SetLayoutDirty()
        {
            if (IsActive() && rectTransform != null) LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        }

        /// <summary>Rebuilds the vertices at once (the engine waits for the canvas update).</summary>
        public virtual void SetVerticesDirty()
        {
            if (IsActive() && rectTransform != null) UpdateGeometry();
        }

        public virtual void SetMaterialDirty()
        {
            if (IsActive()) UpdateMaterial();
        }

        protected virtual void UpdateGeometry()
        {
            s_VertexList.Clear();
            OnFillVBO(s_VertexList);
        }

        /// <summary>Passes the material to the canvas renderer: there is none to receive it.</summary>
        protected virtual void UpdateMaterial() { }

        /// <summary>Fills the vertex list with one quad over the rect in the graphic's colour.</summary>
        protected virtual void OnFillVBO(List<UIVertex> vbo)
        {
            var r = GetPixelAdjustedRect();
            AddQuad(vbo, new Vector4(r.x, r.y, r.xMax, r.yMax), new Vector4(0f, 0f, 1f, 1f), color);
        }

        protected static void AddQuad(List<UIVertex> vbo, Vector4 pos, Vector4 uv, Color32 colour)
        {
            var v = UIVertex.simpleVert;
            v.color = colour;
            v.position = new Vector3(pos.x, pos.y); v.uv0 = new Vector2(uv.x, uv.y); vbo.Add(v);
            v.position = new Vector3(pos.x, pos.w); v.uv0 = new Vector2(uv.x, uv.w); vbo.Add(v);
            v.position = new Vector3(pos.z, pos.w); v.uv0 = new Vector2(uv.z, uv.w); vbo.Add(v);
            v.position = new Vector3(pos.z, pos.y); v.uv0 = new Vector2(uv.z, uv.y); vbo.Add(v);
        }

        /// <summary>The rect in local space; pixel snapping does not apply without a screen to snap to.</summary>
        public Rect GetPixelAdjustedRect()
        {
            return rectTransform.rect;
        }

        /// <summary>True when the screen point falls on this graphic's rect.</summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            // Unlike Unity, whose Graphic.Raycast leaves the rect test to the GraphicRaycaster and
            // asks the raycast filters on the object and its parents (a CanvasGroup with
            // blocksRaycasts off, for one), this stub checks only the rect, so CanvasGroup
            // settings never stop a hit.
            return isActiveAndEnabled && RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera);
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }
}
