// Stand-in for UnityEngine.Texture, Texture2D, RenderTexture, Sprite and MovieTexture (engine
// rendering module): sizes, formats and settings are kept; Texture2D keeps its pixels and really
// encodes/decodes PNG; render textures hold no image since nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, DXT1 = 10, DXT5 = 12 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, RGHalf = 13, RFloat = 14 }
    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
        public int anisoLevel = 1;
        public virtual int mipmapCount { get { return 1; } }
    }

    public class Texture2D : Texture
    {
        Color32[] pixels;
        bool mipmap;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.format = format;
            this.mipmap = mipmap;
            SetSize(width, height);
        }

        public TextureFormat format { get; private set; }

        public override int width { get; set; }
        public override int height { get; set; }

        /// <summary>A full chain down to 1x1 when created with mipmaps.</summary>
        public override int mipmapCount
        {
            get { return mipmap ? (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(width, height)), 2)) + 1 : 1; }
        }

        static Texture2D white, black;
        public static Texture2D whiteTexture { get { return white != null ? white : (white = Filled(Color.white)); } }
        public static Texture2D blackTexture { get { return black != null ? black : (black = Filled(Color.black)); } }

        static Texture2D Filled(Color c)
        {
            var t = new Texture2D(4, 4, TextureFormat.RGBA32, false);
            Color32 c32 = c;
            for (int i = 0; i < t.pixels.Length; i++) t.pixels[i] = c32;
            return t;
        }

        void SetSize(int w, int h)
        {
            width = Math.Max(0, w);
            height = Math.Max(0, h);
            pixels = new Color32[width * height];
        }

        public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length != pixels.Length)
                throw new ArgumentException("Array size must match the texture size.");
            Array.Copy(colors, pixels, pixels.Length);
        }

        /// <summary>Uploads the pixels to the (absent) GPU: the pixels stay as they are.</summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        /// <summary>Resizes; the contents become blank as in the engine.</summary>
        public bool Resize(int width, int height)
        {
            SetSize(width, height);
            return true;
        }

        /// <summary>Compresses to DXT1 (no alpha) or DXT5; the stand-in keeps the pixels.</summary>
        public void Compress(bool highQuality)
        {
            format = format == TextureFormat.RGB24 ? TextureFormat.DXT1 : TextureFormat.DXT5;
        }

        /// <summary>Reads from the active render target, which holds no image here: only the bounds are checked.</summary>
        public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, true); }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            if (destX < 0 || destY < 0 || destX + (int)source.width > width || destY + (int)source.height > height)
                Debug.LogError("Trying to read pixels out of bounds");
        }

        public byte[] EncodeToPNG() { return PngCodec.Encode(width, height, pixels); }

        /// <summary>Loads PNG data (decoded) or JPEG data (size only, pixels blank); false for anything else.</summary>
        public bool LoadImage(byte[] data)
        {
            int w, h;
            Color32[] decoded;
            if (PngCodec.TryDecode(data, out w, out h, out decoded))
            {
                SetSize(w, h);
                pixels = decoded;
                format = TextureFormat.ARGB32;
                return true;
            }
            if (PngCodec.TryReadJpegSize(data, out w, out h))
            {
                SetSize(w, h);
                format = TextureFormat.RGB24;
                return true;
            }
            return false;
        }
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// Released temporaries stay in this list for good and are matched again only on an exact
        /// size, depth, format, read-write and anti-aliasing match. Unity destroys pooled
        /// temporaries that go unused for a few frames.
        /// </summary>
        static readonly List<RenderTexture> freeTemporaries = new List<RenderTexture>();

        public RenderTexture(int width, int height, int depth)
            : this(width, height, depth, RenderTextureFormat.Default, RenderTextureReadWrite.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
            : this(width, height, depth, format, RenderTextureReadWrite.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format == RenderTextureFormat.Default ? RenderTextureFormat.ARGB32 : format;
            this.readWrite = readWrite;
        }

        public static RenderTexture active { get; set; }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public RenderTextureReadWrite readWrite { get; private set; }
        public int antiAliasing { get; set; } = 1;
        bool created;

        public bool Create() { created = true; return true; }
        public void Release() { created = false; }
        public bool IsCreated() { return created; }

        /// <summary>Marks the contents as not needed; there are none to discard.</summary>
        public void DiscardContents() { }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0,
            RenderTextureFormat format = RenderTextureFormat.Default,
            RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default, int antiAliasing = 1)
        {
            var wanted = format == RenderTextureFormat.Default ? RenderTextureFormat.ARGB32 : format;
            for (int i = 0; i < freeTemporaries.Count; i++)
            {
                var t = freeTemporaries[i];
                if (t != null && t.width == width && t.height == height && t.depth == depthBuffer
                    && t.format == wanted && t.readWrite == readWrite && t.antiAliasing == antiAliasing)
                {
                    freeTemporaries.RemoveAt(i);
                    return t;
                }
            }
            var rt = new RenderTexture(width, height, depthBuffer, format, readWrite) { antiAliasing = antiAliasing };
            rt.Create();
            return rt;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null && !freeTemporaries.Contains(temp))
                freeTemporaries.Add(temp);
        }
    }

    public sealed class Sprite : Object
    {
        Sprite() { }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect { get { return rect; } }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        /// <summary>Local bounds in units, centred on the pivot.</summary>
        public Bounds bounds
        {
            get
            {
                var size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
                var centre = new Vector3((rect.width * 0.5f - pivot.x) / pixelsPerUnit, (rect.height * 0.5f - pivot.y) / pixelsPerUnit, 0f);
                return new Bounds(centre, size);
            }
        }

        /// <summary>pivot is given normalised (0..1 of the rect) and kept in pixels, as the engine reports it.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            // There is no check that the rect lies inside the texture, unlike Unity, which refuses
            // to create a sprite from a rect outside the texture.
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit,
                name = texture != null ? texture.name : string.Empty,
            };
        }
    }

    /// <summary>A movie with no decoder: it plays for its duration (zero unless known) over unscaled time.</summary>
    public sealed class MovieTexture : Texture
    {
        float startedAt = -1f;

        public float duration { get; internal set; }
        public bool loop;
        public bool isReadyToPlay { get { return true; } }

        public bool isPlaying
        {
            get
            {
                if (startedAt < 0f) return false;
                if (loop || Time.unscaledTime - startedAt < duration) return true;
                startedAt = -1f;
                return false;
            }
        }

        public void Play()
        {
            if (startedAt < 0f) startedAt = Time.unscaledTime;
        }

        public void Stop() { startedAt = -1f; }
    }
}
