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
        /// A copy beside the original, as <see cref="MonoBehaviourBase.Instantiate{T}(T, bool)"/>
        /// makes it.
        /// </summary>
        public static T Instantiate<T>(this T original, bool keepName = false) where T : Object
        {
            return MonoBehaviourBase.Instantiate(original, keepName);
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
