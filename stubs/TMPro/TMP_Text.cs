// Stand-in for TextMesh Pro (TMPro): the text components (TMP_Text, TextMeshProUGUI, TextMeshPro)
// in the customised form the game calls (line window, wrap-around rectangle, link colouring). They hold
// their text and lay it out with fixed-advance glyphs (width = fontSize x 0.5, line = fontSize x 1.2),
// from which bounds, preferred sizes, line counts and link hit tests are computed; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Every property setter only marks the text dirty. The first read that needs layout (textInfo,
    /// bounds, preferred sizes, link hit tests) calls EnsureLayout, which parses the tags and lays
    /// out the lines again when the text is dirty or the rect width has changed, so each result
    /// follows the latest settings. The overflow mode is stored but never applied here, whereas
    /// TextMesh Pro truncates text that does not fit, adds an ellipsis or splits it into pages.
    /// </summary>
    public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate, ScrollRect, Page }

    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64 }

    /// <summary>A &lt;link&gt; of the text: where its visible characters are.</summary>
    public struct TMP_LinkInfo
    {
        public TMP_Text textComponent;
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;
    }

    public class TMP_TextInfo
    {
        public int lineCount;
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        internal const float CharWidthFactor = 0.5f, LineHeightFactor = 1.2f;

        private sealed class Line
        {
            public int first, end;
            public float left, width;
        }

        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected FontStyles m_fontStyle;
        [SerializeField] protected bool m_enableWordWrapping = true;
        [SerializeField] protected TextOverflowModes m_overflowMode;

        private readonly TMP_TextInfo m_textInfo = new TMP_TextInfo();
        private readonly List<Line> lines = new List<Line>();
        private readonly StringBuilder visible = new StringBuilder();
        private readonly List<int> charLink = new List<int>();
        private Color[] charColours = new Color[0];
        private bool dirty = true;
        private float laidOutWidth = -1f;
        private int startingLine, lineCount;
        private bool useFixedStartLineAndCount;
        private Rect wrappingRect;
        private bool hasWrappingRect, wrappingRectOnRight;

        public string text
        {
            get { return m_text; }
            set { value = value ?? string.Empty; if (value != m_text) { m_text = value; dirty = true; } }
        }

        public float fontSize
        {
            get { return m_fontSize; }
            set { if (value != m_fontSize) { m_fontSize = value; dirty = true; } }
        }

        public FontStyles fontStyle
        {
            get { return m_fontStyle; }
            // The style only asks for a new layout: glyph widths and characters ignore it here,
            // while TextMesh Pro draws bold, upper-case, lower-case and small-caps text with other
            // glyphs and advances.
            set { m_fontStyle = value; dirty = true; }
        }

        public bool enableWordWrapping
        {
            get { return m_enableWordWrapping; }
            set { if (value != m_enableWordWrapping) { m_enableWordWrapping = value; dirty = true; } }
        }

        public TextOverflowModes OverflowMode
        {
            get { return m_overflowMode; }
            set { m_overflowMode = value; dirty = true; }
        }

        /// <summary>True while properties changed since the last layout; setting it asks for a new layout.</summary>
        public bool hasChanged
        {
            get { return dirty; }
            set { if (value) dirty = true; }
        }

        /// <summary>First laid-out line shown while UseFixedStartLineAndCount is set.</summary>
        public int StartingLine
        {
            get { return startingLine; }
            set { startingLine = Math.Max(0, value); dirty = true; }
        }

        /// <summary>Number of lines shown while UseFixedStartLineAndCount is set.</summary>
        public int LineCount
        {
            get { return lineCount; }
            set { lineCount = Math.Max(0, value); dirty = true; }
        }

        public bool UseFixedStartLineAndCount
        {
            get { return useFixedStartLineAndCount; }
            set { useFixedStartLineAndCount = value; dirty = true; }
        }

        /// <summary>True when laid-out lines follow the shown window.</summary>
        public bool AreMoreLinesAvailable
        {
            get { EnsureLayout(); return useFixedStartLineAndCount && startingLine + lineCount < lines.Count; }
        }

        public TMP_TextInfo textInfo
        {
            get { EnsureLayout(); return m_textInfo; }
        }

        /// <summary>Lines crossing the rectangle are shortened so the text flows beside it. The rectangle
        /// is relative to the top-left of the text rect (y up, a negative height reaching down);
        /// onRight tells which side of it the text keeps.</summary>
        public void SetWrappingRectangle(Rect rectangle, bool onRight)
        {
            wrappingRect = rectangle;
            wrappingRectOnRight = onRight;
            hasWrappingRect = true;
            dirty = true;
        }

        public void ClearWrappingRectangle()
        {
            hasWrappingRect = false;
            dirty = true;
        }

        /// <summary>Colours the characters of a link.</summary>
        public void SetCharacterColours(TMP_LinkInfo link, Color colour, bool updateVertexData)
        {
            EnsureLayout();
            int end = Math.Min(charColours.Length, link.linkTextfirstCharacterIndex + link.linkTextLength);
            for (int i = Math.Max(0, link.linkTextfirstCharacterIndex); i < end; i++)
                charColours[i] = colour;
            if (updateVertexData)
                SetVerticesDirty();
        }

        public void ForceMeshUpdate(bool ignoreActiveState = false)
        {
            if (!ignoreActiveState && !gameObject.activeInHierarchy)
                return;
            Layout();
            OnMeshUpdated();
        }

        protected virtual void OnMeshUpdated() { }

        public float preferredWidth
        {
            get
            {
                EnsureLayout();
                float best = 0f;
                int run = 0;
                for (int i = 0; i <= visible.Length; i++)
                {
                    if (i == visible.Length || visible[i] == '\n') { best = Math.Max(best, run * CharWidth); run = 0; }
                    else run++;
                }
                return best;
            }
        }

        public float preferredHeight
        {
            get { EnsureLayout(); return lines.Count * LineHeight; }
        }

        /// <summary>Local-space bounds of the shown lines (zero when there is no visible text).</summary>
        public Bounds bounds
        {
            get
            {
                EnsureLayout();
                GetShownLines(out int from, out int to);
                float minX = float.MaxValue, maxX = float.MinValue;
                for (int i = from; i < to; i++)
                {
                    if (lines[i].end == lines[i].first) continue;
                    minX = Math.Min(minX, lines[i].left);
                    maxX = Math.Max(maxX, lines[i].left + lines[i].width);
                }
                if (minX > maxX)
                    return new Bounds(Vector3.zero, Vector3.zero);
                float height = (to - from) * LineHeight;
                Rect r = LayoutRect;
                return new Bounds(new Vector3(r.xMin + (minX + maxX) / 2f, r.yMax - height / 2f, 0f), new Vector3(maxX - minX, height, 0f));
            }
        }

        private float CharWidth => m_fontSize * CharWidthFactor;
        private float LineHeight => m_fontSize * LineHeightFactor;
        private Rect LayoutRect => rectTransform != null ? rectTransform.rect : new Rect(0f, 0f, 0f, 0f);

        /// <summary>Index of the link whose characters cover the local point, or -1.</summary>
        internal int LinkAt(Vector2 local)
        {
            EnsureLayout();
            Rect r = LayoutRect;
            GetShownLines(out int from, out int to);
            int row = (int)Math.Floor((r.yMax - local.y) / LineHeight);
            if (row < 0 || from + row >= to)
                return -1;
            var line = lines[from + row];
            int column = (int)Math.Floor((local.x - r.xMin - line.left) / CharWidth);
            if (column < 0 || line.first + column >= line.end)
                return -1;
            return charLink[line.first + column];
        }

        /// <summary>Visits the shown characters with their top-left corner in local space.</summary>
        internal void ForEachShownCharacter(Action<int, Vector2, float, float> visit)
        {
            EnsureLayout();
            Rect r = LayoutRect;
            GetShownLines(out int from, out int to);
            for (int i = from; i < to; i++)
                for (int c = lines[i].first; c < lines[i].end; c++)
                    if (visible[c] != ' ')
                        visit(c, new Vector2(r.xMin + lines[i].left + (c - lines[i].first) * CharWidth, r.yMax - (i - from) * LineHeight), CharWidth, LineHeight);
        }

        private void GetShownLines(out int from, out int to)
        {
            from = 0;
            to = lines.Count;
            if (useFixedStartLineAndCount)
            {
                from = Math.Min(startingLine, lines.Count);
                to = Math.Min(lines.Count, from + lineCount);
            }
        }

        private void EnsureLayout()
        {
            if (dirty || LayoutRect.width != laidOutWidth)
                Layout();
        }

        private void Layout()
        {
            dirty = false;
            laidOutWidth = LayoutRect.width;
            Parse();
            lines.Clear();
            float width = m_enableWordWrapping && laidOutWidth > 0f ? laidOutWidth : float.MaxValue;
            int start = 0, lastSpace = -1;
            for (int i = 0; i <= visible.Length; i++)
            {
                if (i == visible.Length || visible[i] == '\n')
                {
                    AddLine(start, i);
                    start = i + 1;
                    lastSpace = -1;
                    continue;
                }
                if (visible[i] == ' ')
                    lastSpace = i;
                GetLineSpan(lines.Count, width, out float left, out float available);
                if ((i - start + 1) * CharWidth > available && i > start && visible[i] != ' ')
                {
                    if (lastSpace > start)
                    {
                        AddLine(start, lastSpace);
                        start = lastSpace + 1;
                    }
                    else
                    {
                        AddLine(start, i);
                        start = i;
                    }
                    lastSpace = -1;
                }
            }
            m_textInfo.lineCount = lines.Count;
        }

        private void AddLine(int first, int end)
        {
            int trimmed = end;
            while (trimmed > first && visible[trimmed - 1] == ' ')
                trimmed--;
            GetLineSpan(lines.Count, float.MaxValue, out float left, out float available);
            lines.Add(new Line { first = first, end = end, left = left, width = (trimmed - first) * CharWidth });
        }

        /// <summary>Left offset and usable width of line 'index', narrowed where it crosses the wrapping rectangle.</summary>
        private void GetLineSpan(int index, float width, out float left, out float available)
        {
            left = 0f;
            available = width;
            if (!hasWrappingRect)
                return;
            float top = index * LineHeight, bottom = top + LineHeight;
            float rectTop = -wrappingRect.yMax, rectBottom = -wrappingRect.yMin;
            if (bottom <= rectTop || top >= rectBottom)
                return;
            if (wrappingRectOnRight)
                available = Math.Min(width, wrappingRect.xMin);
            else
            {
                left = wrappingRect.xMax;
                available = width == float.MaxValue ? width : width - left;
            }
        }

        /// <summary>Strips rich-text tags, keeping the visible characters and the &lt;link&gt; ranges.</summary>
        private void Parse()
        {
            visible.Clear();
            charLink.Clear();
            var links = new List<TMP_LinkInfo>();
            int openLink = -1;
            string s = m_text;
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '<')
                {
                    int close = s.IndexOf('>', i);
                    // Any span between angle brackets is removed, whether or not it is a known
                    // tag, and only link and br have an effect; TextMesh Pro shows text in
                    // brackets that it does not recognise as a tag as plain characters.
                    if (close > i)
                    {
                        string tag = s.Substring(i + 1, close - i - 1).Trim();
                        if (tag.StartsWith("link", StringComparison.OrdinalIgnoreCase))
                        {
                            links.Add(new TMP_LinkInfo { textComponent = this, linkTextfirstCharacterIndex = visible.Length });
                            openLink = links.Count - 1;
                        }
                        else if (tag.Equals("/link", StringComparison.OrdinalIgnoreCase) && openLink >= 0)
                        {
                            var l = links[openLink];
                            l.linkTextLength = visible.Length - l.linkTextfirstCharacterIndex;
                            links[openLink] = l;
                            openLink = -1;
                        }
                        else if (tag.Equals("br", StringComparison.OrdinalIgnoreCase))
                        {
                            visible.Append('\n');
                            charLink.Add(-1);
                        }
                        i = close;
                        continue;
                    }
                }
                // Carriage returns and tabs each become a single space; TextMesh Pro moves a tab
                // on to its next tab stop instead.
                char c = s[i] == '\r' ? ' ' : s[i] == '\t' ? ' ' : s[i];
                visible.Append(c);
                charLink.Add(openLink);
            }
            if (openLink >= 0)
            {
                var l = links[openLink];
                l.linkTextLength = visible.Length - l.linkTextfirstCharacterIndex;
                links[openLink] = l;
            }
            m_textInfo.linkInfo = links.ToArray();
            charColours = new Color[visible.Length];
            for (int i = 0; i < charColours.Length; i++)
                charColours[i] = color;
        }
    }

    /// <summary>TextMesh Pro text on a UI canvas.</summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }

    /// <summary>TextMesh Pro text in the world: its mesh holds one quad per shown character, drawn by
    /// the mesh renderer it brings along.</summary>
    [RequireComponent(typeof(MeshRenderer))]
    public class TextMeshPro : TMP_Text
    {
        private Mesh m_mesh;
        private Renderer m_renderer;

        public Mesh mesh
        {
            get { return m_mesh != null ? m_mesh : (m_mesh = new Mesh { name = "TextMeshPro Mesh" }); }
        }

        /// <summary>The MeshRenderer the component requires (added when missing).</summary>
        public new Renderer renderer
        {
            get
            {
                if (m_renderer == null)
                    m_renderer = GetComponent<Renderer>() ?? gameObject.AddComponent<MeshRenderer>();
                return m_renderer;
            }
        }

        public Material fontSharedMaterial
        {
            get { return renderer.sharedMaterial; }
            set { renderer.sharedMaterial = value; }
        }

        /// <summary>
        /// The quads carry positions only, with no UVs, normals or vertex colours, so colours set
        /// by SetCharacterColours never reach this mesh; TextMesh Pro fills the UVs and colours its
        /// font atlas shader needs.
        /// </summary>
        protected override void OnMeshUpdated()
        {
            var vertices = new List<Vector3>();
            var triangles = new List<int>();
            ForEachShownCharacter((index, topLeft, w, h) =>
            {
                int v = vertices.Count;
                vertices.Add(new Vector3(topLeft.x, topLeft.y - h, 0f));
                vertices.Add(new Vector3(topLeft.x, topLeft.y, 0f));
                vertices.Add(new Vector3(topLeft.x + w, topLeft.y, 0f));
                vertices.Add(new Vector3(topLeft.x + w, topLeft.y - h, 0f));
                triangles.AddRange(new[] { v, v + 1, v + 2, v + 2, v + 3, v });
            });
            mesh.Clear();
            mesh.vertices = vertices.ToArray();
            mesh.triangles = triangles.ToArray();
        }
    }

    public static class TMP_TextUtilities
    {
        /// <summary>Index (in textInfo.linkInfo) of the link under the screen point, or -1.</summary>
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            var rt = text.rectTransform;
            if (rt == null || !RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, position, camera, out Vector2 local))
                return -1;
            if (!rt.rect.Contains(local))
                return -1;
            return text.LinkAt(local);
        }
    }
}
