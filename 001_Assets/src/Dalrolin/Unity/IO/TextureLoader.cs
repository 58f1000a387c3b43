namespace Dalrolin.Unity.IO
{
    using System;
    using System.Collections;
    using System.IO;
    using System.Threading.Tasks;
    using UnityEngine;

    /// <summary>
    /// Makes textures from PNG or JPEG files or bytes.
    /// </summary>
    public static class TextureLoader
    {
        /// <summary>
        /// Null when the bytes are no image the engine can decode.
        /// </summary>
        public static Texture2D LoadTexture(byte[] data, bool mipmaps)
        {
            Texture2D texture = new Texture2D(2, 2, TextureFormat.ARGB32, mipmaps);
            if (data == null || !texture.LoadImage(data))
            {
                UnityEngine.Object.Destroy(texture);
                return null;
            }
            return texture;
        }

        public static Texture2D LoadTexture(string path, bool mipmaps = false)
        {
            Texture2D texture = LoadTexture(File.ReadAllBytes(path), mipmaps);
            if (texture != null)
            {
                texture.name = Path.GetFileNameWithoutExtension(path);
            }
            return texture;
        }

        /// <summary>
        /// Reads the file on a worker thread and decodes it on the main thread, then calls
        /// <paramref name="onLoaded"/> with the texture, or null if the file could not be read or
        /// decoded. The returned action aborts the load: the callback is then never called.
        /// </summary>
        public static Action LoadTextureAsync(string path, bool mipmaps, Action<Texture2D> onLoaded)
        {
            bool aborted = false;
            Task<byte[]> read = Task.Run(() => File.ReadAllBytes(path));
            Coroutine coroutine = Events.StartGlobalCoroutine(FinishLoad(read, path, mipmaps, onLoaded, () => aborted));
            return () =>
            {
                if (!aborted)
                {
                    aborted = true;
                    Events.StopGlobalCoroutine(coroutine);
                }
            };
        }

        private static IEnumerator FinishLoad(Task<byte[]> read, string path, bool mipmaps, Action<Texture2D> onLoaded, Func<bool> isAborted)
        {
            while (!read.IsCompleted)
            {
                yield return null;
            }
            if (isAborted())
            {
                yield break;
            }
            Texture2D texture = null;
            if (read.Status == TaskStatus.RanToCompletion)
            {
                texture = LoadTexture(read.Result, mipmaps);
                if (texture != null)
                {
                    texture.name = Path.GetFileNameWithoutExtension(path);
                }
            }
            onLoaded(texture);
        }
    }
}
