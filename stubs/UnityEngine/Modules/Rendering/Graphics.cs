// Stand-in for UnityEngine.Graphics, GL and SystemInfo (engine rendering module) and
// UnityEngine.Sprites.DataUtility: there is no graphics device, so draws are checked and dropped.
using System;

namespace UnityEngine
{
    public static class Graphics
    {
        /// <summary>Copies source into dest through a material pass: no pixels exist to copy.</summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            Blit(source, dest, null, -1);
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1)
        {
            if (dest != null && !dest.IsCreated()) dest.Create();
        }

        /// <summary>Queues a mesh for one frame's drawing: nothing is drawn.</summary>
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer,
            Camera camera = null, int submeshIndex = 0, MaterialPropertyBlock properties = null)
        {
            if (mesh == null) throw new ArgumentNullException(nameof(mesh));
        }
    }

    public static class GL
    {
        public const int QUADS = 7;

        /// <summary>Immediate-mode drawing: the stand-in has no device to draw on.</summary>
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadOrtho() { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Vertex3(float x, float y, float z) { }
        public static void MultiTexCoord2(int unit, float x, float y) { }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
    }

    public static class SystemInfo
    {
        /// <summary>No graphics device is present, as in the engine's batch mode without graphics.</summary>
        public static string graphicsDeviceVendor { get { return string.Empty; } }
        public static string graphicsDeviceVersion { get { return "Null Device"; } }
    }
}

namespace UnityEngine.Sprites
{
    public static class DataUtility
    {
        /// <summary>Transparent space cropped from each side (left, bottom, right, top) in pixels.</summary>
        public static Vector4 GetPadding(Sprite sprite)
        {
            if (sprite == null) return Vector4.zero;
            Rect r = sprite.rect, t = sprite.textureRect;
            return new Vector4(t.x - r.x, t.y - r.y, r.xMax - t.xMax, r.yMax - t.yMax);
        }

        /// <summary>The sprite's rect in texture UV space (xMin, yMin, xMax, yMax).</summary>
        public static Vector4 GetOuterUV(Sprite sprite)
        {
            if (sprite == null || sprite.texture == null) return new Vector4(0f, 0f, 1f, 1f);
            Rect t = sprite.textureRect;
            float w = sprite.texture.width, h = sprite.texture.height;
            return new Vector4(t.xMin / w, t.yMin / h, t.xMax / w, t.yMax / h);
        }
    }
}
