namespace Dalrolin.Unity
{
    using UnityEngine;

    public static class Objects
    {
        /// <summary>
        /// True for a null reference and for an object whose native side was destroyed.
        /// </summary>
        public static bool IsNullOrDestroyed(this Object obj)
        {
            return ReferenceEquals(obj, null) || obj == null;
        }

        /// <summary>
        /// Destroys the object the way the current mode allows: at the end of the frame while
        /// playing, at once in the editor, where Destroy is not available.
        /// </summary>
        public static void SmartDestroy(this Object obj, bool allowDestroyingAssets = true)
        {
            if (obj.IsNullOrDestroyed())
            {
                return;
            }
            if (Application.isPlaying)
            {
                Object.Destroy(obj);
            }
            else
            {
                Object.DestroyImmediate(obj, allowDestroyingAssets);
            }
        }
    }
}
