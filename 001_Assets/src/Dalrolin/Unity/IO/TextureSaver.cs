namespace Dalrolin.Unity.IO
{
    using UnityEngine;

    public static class TextureSaver
    {
        /// <summary>
        /// The texture as PNG bytes. PNG encoding needs an uncompressed texture: compressed ones
        /// (and any texture when <paramref name="viaUncompressedCopy"/> is set) are encoded from
        /// an uncompressed copy of their pixels, so the texture itself is left as it is.
        /// </summary>
        public static byte[] Save(Texture2D texture, bool viaUncompressedCopy = false)
        {
            bool compressed = texture.format == TextureFormat.DXT1 || texture.format == TextureFormat.DXT5;
            if (!viaUncompressedCopy && !compressed)
            {
                return texture.EncodeToPNG();
            }
            Texture2D copy = new Texture2D(texture.width, texture.height, TextureFormat.ARGB32, false);
            try
            {
                copy.SetPixels32(texture.GetPixels32());
                copy.Apply();
                return copy.EncodeToPNG();
            }
            finally
            {
                Object.Destroy(copy);
            }
        }
    }
}
