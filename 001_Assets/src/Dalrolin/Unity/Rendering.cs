namespace Dalrolin.Unity
{
    using System.Globalization;
    using UnityEngine;

    /// <summary>
    /// Colour, render-texture and per-renderer material helpers.
    /// </summary>
    public static class Rendering
    {
        /// <summary>
        /// Collects material property values for one renderer and applies them together through a
        /// property block, so the shared materials are left untouched. Starts from the values
        /// the renderer already has.
        /// </summary>
        public sealed class MaterialPropertySetter
        {
            private readonly Renderer renderer;
            private readonly MaterialPropertyBlock block = new MaterialPropertyBlock();

            internal MaterialPropertySetter(Renderer renderer)
            {
                this.renderer = renderer;
                renderer.GetPropertyBlock(block);
            }

            /// <summary>
            /// Drops every value set so far, the renderer's earlier ones included.
            /// </summary>
            public MaterialPropertySetter Clear()
            {
                block.Clear();
                return this;
            }

            public MaterialPropertySetter Set(string name, float value)
            {
                block.AddFloat(name, value);
                return this;
            }

            public MaterialPropertySetter Set(string name, Color value)
            {
                block.AddColor(name, value);
                return this;
            }

            public MaterialPropertySetter Set(string name, Texture value)
            {
                block.AddTexture(name, value);
                return this;
            }

            public MaterialPropertySetter Set(string name, Vector4 value)
            {
                block.AddVector(name, value);
                return this;
            }

            /// <summary>
            /// The "_Emission" strength of the game's shaders.
            /// </summary>
            public MaterialPropertySetter Emission(float value)
            {
                return Set("_Emission", value);
            }

            public MaterialPropertySetter Colour(Color value)
            {
                return Set("_Color", value);
            }

            public MaterialPropertySetter MainTexture(Texture value)
            {
                return Set("_MainTex", value);
            }

            public void Apply()
            {
                renderer.SetPropertyBlock(block);
            }
        }

        private static Texture2D transparentTexture;

        /// <summary>
        /// A shared 2x2 texture of transparent black, made on first use; a stand-in where no
        /// image should show.
        /// </summary>
        public static Texture2D TransparentTexture
        {
            get
            {
                if (transparentTexture == null)
                {
                    transparentTexture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
                    transparentTexture.name = "Transparent";
                    transparentTexture.SetPixels32(new Color32[] { Color.clear, Color.clear, Color.clear, Color.clear });
                    transparentTexture.Apply();
                }
                return transparentTexture;
            }
        }

        public static MaterialPropertySetter StartSettingMaterialProperties(this Renderer renderer)
        {
            return new MaterialPropertySetter(renderer);
        }

        public static Color WithAlpha(this Color colour, float alpha)
        {
            colour.a = alpha;
            return colour;
        }

        /// <summary>
        /// "RRGGBBAA", as rich-text colour tags take it after a '#'.
        /// </summary>
        public static string ToHex(this Color colour)
        {
            Color32 c = colour;
            return string.Format(CultureInfo.InvariantCulture, "{0:X2}{1:X2}{2:X2}{3:X2}", c.r, c.g, c.b, c.a);
        }

        /// <summary>
        /// Clears colour and depth of the whole texture to transparent black.
        /// </summary>
        public static void ClearFull(this RenderTexture texture)
        {
            RenderTexture previous = RenderTexture.active;
            RenderTexture.active = texture;
            GL.Clear(true, true, Color.clear);
            RenderTexture.active = previous;
        }

        /// <summary>
        /// Copies the <paramref name="source"/> area of the render texture into the texture's lower
        /// left corner.
        /// </summary>
        public static void ReadPixels(this Texture2D texture, RenderTexture renderTexture, Rect source, bool recalculateMipMaps)
        {
            RenderTexture previous = RenderTexture.active;
            RenderTexture.active = renderTexture;
            texture.ReadPixels(source, 0, 0, recalculateMipMaps);
            RenderTexture.active = previous;
        }
    }
}
