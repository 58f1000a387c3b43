// Stand-in for UnityEngine.Shader, Material and MaterialPropertyBlock (engine rendering module):
// properties and keywords are kept per material/block/global; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>();
        internal static readonly Dictionary<int, object> globals = new Dictionary<int, object>();

        Shader(string shaderName)
        {
            name = shaderName;
            // Transparent and UI shaders draw in the transparent queue, the others in the geometry queue.
            bool transparent = shaderName.Contains("Transparent") || shaderName.StartsWith("UI/") || shaderName.StartsWith("Sprites/");
            renderQueue = transparent ? 3000 : 2000;
        }

        public int renderQueue { get; private set; }

        /// <summary>
        /// This is always true here, whereas Unity reports whether the shader can run on the
        /// current graphics device.
        /// </summary>
        public bool isSupported { get { return true; } }

        /// <summary>The shader of that name; the same instance for the same name.</summary>
        public static Shader Find(string name)
        {
            if (name == null) return null;
            Shader shader;
            // Any non-null name gives a shader here, created on first request and reused after
            // that. Unity's Shader.Find returns null for a name with no matching shader.
            if (!shaders.TryGetValue(name, out shader) || shader == null)
                shaders[name] = shader = new Shader(name);
            return shader;
        }

        /// <summary>A stable id per property name.</summary>
        public static int PropertyToID(string name)
        {
            int id;
            if (!propertyIds.TryGetValue(name, out id))
                propertyIds[name] = id = propertyIds.Count + 1;
            return id;
        }

        public static void SetGlobalFloat(string name, float value) { globals[PropertyToID(name)] = value; }
        public static void SetGlobalColor(string name, Color value) { globals[PropertyToID(name)] = value; }
        public static void SetGlobalVector(string name, Vector4 value) { globals[PropertyToID(name)] = value; }
    }

    public class Material : Object
    {
        static readonly int colorId = Shader.PropertyToID("_Color");
        static readonly int mainTexId = Shader.PropertyToID("_MainTex");

        readonly Dictionary<int, object> values = new Dictionary<int, object>();
        readonly HashSet<string> keywords = new HashSet<string>();
        readonly Dictionary<int, Vector2> offsets = new Dictionary<int, Vector2>();
        readonly Dictionary<int, Vector2> scales = new Dictionary<int, Vector2>();
        int customRenderQueue = -1;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : string.Empty;
            // Every material starts with exactly these two properties, whatever its shader.
            // HasProperty therefore sees only these two and any property set since. Unity takes
            // the property set and defaults from the shader, and its HasProperty asks the shader.
            values[colorId] = Color.white;
            values[mainTexId] = null;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            customRenderQueue = source.customRenderQueue;
            foreach (var kv in source.values) values[kv.Key] = kv.Value;
            foreach (var kv in source.offsets) offsets[kv.Key] = kv.Value;
            foreach (var kv in source.scales) scales[kv.Key] = kv.Value;
            keywords.UnionWith(source.keywords);
        }

        public Shader shader { get; set; }

        /// <summary>The shader's queue unless set on the material.</summary>
        public int renderQueue
        {
            get { return customRenderQueue >= 0 || shader == null ? customRenderQueue : shader.renderQueue; }
            set { customRenderQueue = value; }
        }

        public Color color { get { return GetColor(colorId); } set { SetColor(colorId, value); } }
        public Texture mainTexture { get { return GetTexture(mainTexId); } set { SetTexture(mainTexId, value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

        /// <summary>True for properties this material holds (_Color and _MainTex always).</summary>
        public bool HasProperty(string name) { return values.ContainsKey(Shader.PropertyToID(name)); }
        public bool HasProperty(int id) { return values.ContainsKey(id); }

        public void SetFloat(string name, float value) { values[Shader.PropertyToID(name)] = value; }
        public void SetFloat(int id, float value) { values[id] = value; }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public float GetFloat(int id) { object v; return values.TryGetValue(id, out v) && v is float ? (float)v : 0f; }
        public void SetInt(string name, int value) { SetFloat(name, value); }
        public void SetInt(int id, int value) { SetFloat(id, value); }
        public void SetColor(string name, Color value) { values[Shader.PropertyToID(name)] = value; }
        public void SetColor(int id, Color value) { values[id] = value; }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public Color GetColor(int id) { object v; return values.TryGetValue(id, out v) && v is Color ? (Color)v : default(Color); }
        public void SetVector(string name, Vector4 value) { values[Shader.PropertyToID(name)] = value; }
        public void SetVector(int id, Vector4 value) { values[id] = value; }
        public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }
        public Vector4 GetVector(int id) { object v; return values.TryGetValue(id, out v) && v is Vector4 ? (Vector4)v : default(Vector4); }
        public void SetTexture(string name, Texture value) { values[Shader.PropertyToID(name)] = value; }
        public void SetTexture(int id, Texture value) { values[id] = value; }
        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
        public Texture GetTexture(int id) { object v; return values.TryGetValue(id, out v) ? v as Texture : null; }
        public void SetMatrix(string name, Matrix4x4 value) { values[Shader.PropertyToID(name)] = value; }
        public void SetMatrix(int id, Matrix4x4 value) { values[id] = value; }

        public void SetTextureOffset(string name, Vector2 value) { offsets[Shader.PropertyToID(name)] = value; }
        public Vector2 GetTextureOffset(string name) { Vector2 v; return offsets.TryGetValue(Shader.PropertyToID(name), out v) ? v : Vector2.zero; }
        public void SetTextureScale(string name, Vector2 value) { scales[Shader.PropertyToID(name)] = value; }
        public Vector2 GetTextureScale(string name) { Vector2 v; return scales.TryGetValue(Shader.PropertyToID(name), out v) ? v : Vector2.one; }

        public void EnableKeyword(string keyword) { keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return keywords.Contains(keyword); }

        /// <summary>Activates a pass for immediate drawing; true when the pass exists (a shader has at least pass 0).</summary>
        public bool SetPass(int pass) { return shader != null && pass >= 0; }
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, object> values = new Dictionary<int, object>();

        public void Clear() { values.Clear(); }
        public void AddFloat(string name, float value) { values[Shader.PropertyToID(name)] = value; }
        public void AddFloat(int id, float value) { values[id] = value; }
        public void AddColor(string name, Color value) { values[Shader.PropertyToID(name)] = value; }
        public void AddColor(int id, Color value) { values[id] = value; }
        public void AddVector(string name, Vector4 value) { values[Shader.PropertyToID(name)] = value; }
        public void AddVector(int id, Vector4 value) { values[id] = value; }
        public void AddMatrix(string name, Matrix4x4 value) { values[Shader.PropertyToID(name)] = value; }
        public void AddMatrix(int id, Matrix4x4 value) { values[id] = value; }
        public void AddTexture(string name, Texture value) { values[Shader.PropertyToID(name)] = value; }
        public void AddTexture(int id, Texture value) { values[id] = value; }
        public void SetColor(string name, Color value) { AddColor(name, value); }
        public void SetColor(int id, Color value) { AddColor(id, value); }

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            values.Clear();
            if (other != null)
                foreach (var kv in other.values) values[kv.Key] = kv.Value;
        }
    }
}
