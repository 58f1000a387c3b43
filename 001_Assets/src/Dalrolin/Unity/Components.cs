namespace Dalrolin.Unity
{
    using System;
    using Collections.Generic;
    using UnityEngine;

    public static class Components
    {
        /// <summary>
        /// A transform's pose as it was when saved: position and rotation in both world and local
        /// space, and the local scale.
        /// </summary>
        public struct SavedTransform
        {
            public Vector3 Position;
            public Quaternion Rotation;
            public Vector3 LocalPosition;
            public Quaternion LocalRotation;
            public Vector3 LocalScale;
        }

        public static SavedTransform Save(this Transform transform)
        {
            return new SavedTransform
            {
                Position = transform.position,
                Rotation = transform.rotation,
                LocalPosition = transform.localPosition,
                LocalRotation = transform.localRotation,
                LocalScale = transform.localScale
            };
        }

        /// <summary>
        /// Puts the saved pose back; with <paramref name="local"/> the local values are used, so
        /// the pose follows the transform's present parent.
        /// </summary>
        public static void Load(this Transform transform, SavedTransform saved, bool local = false)
        {
            if (local)
            {
                transform.localPosition = saved.LocalPosition;
                transform.localRotation = saved.LocalRotation;
            }
            else
            {
                transform.position = saved.Position;
                transform.rotation = saved.Rotation;
            }
            transform.localScale = saved.LocalScale;
        }

        /// <summary>
        /// Turns a rotation from the transform's local space into world space, as TransformPoint
        /// does for a point.
        /// </summary>
        public static Quaternion TransformRotation(this Transform transform, Quaternion localRotation)
        {
            return transform.rotation * localRotation;
        }

        public static void Enable(this MonoBehaviour component)
        {
            if (component.enabled)
            {
                return;
            }
            component.enabled = true;
        }

        public static void Disable(this MonoBehaviour component)
        {
            if (!component.enabled)
            {
                return;
            }
            component.enabled = false;
        }

        public static void SetEnabledChecked(this MonoBehaviour component, bool enabled)
        {
            bool wasEnabled = component.enabled;
            if (!wasEnabled && enabled)
            {
                component.enabled = true;
            }
            else if (wasEnabled && !enabled)
            {
                component.enabled = false;
            }
        }

        /// <summary>
        ///     Attempts to get and perform an action on a target component on current GameObject.
        /// </summary>
        /// <typeparam name="T">Type of component to be retrieved and manipulated.</typeparam>
        /// <param name="component">The current MonoBehaviour.</param>
        /// <param name="action">The technique to apply to the component if it is retrieved.</param>
        /// <param name="addIfMissing">Whether or not to atempt to add the component if it's missing.</param>
        /// <returns>Success of retrieving the component.</returns>
        public static bool TryWithComponent<T>(this MonoBehaviour component, Action<T> action, bool addIfMissing = false) where T : Component
        {
            // Returns false and logs an error only when the component is missing and adding it is
            // not allowed. The action runs on the found or newly added component.
            T foundComponent = component.GetComponent<T>();
            if (foundComponent == null)
            {
                if (addIfMissing)
                {
                    foundComponent = component.gameObject.AddComponent<T>();
                }
                else
                {
                    Debugging.Log("Failed to get component " + typeof(T).Name + " on object " + component.name, Debugging.MessageTypes.Error);
                    return false;
                }
            }
            action.Invoke(foundComponent);
            return true;
        }

        public static T TryAddComponent<T>(this MonoBehaviour component) where T : Component
        {
            T foundComponent = component.GetComponent<T>();
            if (foundComponent == null)
            {
                foundComponent = component.gameObject.AddComponent<T>();
            }
            return foundComponent;
        }

        /// <summary>
        ///     Gets a firest found instance of <typeparamref name="T"/> that is a child of the current component.
        /// </summary>
        /// <typeparam name="T">Type of the component to find.</typeparam>
        /// <param name="component">Component on which to search for the <typeparamref name="T"/>.</param>
        /// <param name="includeInactive">Do we include inactive objects in the search.</param>
        /// <returns>First instance found of the specified type or null if no elements found.</returns>
        /// <remarks>Uses a free collection to find the actual components.</remarks>
        public static T GetComponentInChildren<T>(this Component component, bool includeInactive) where T : Component
        {
            // The pooled list is returned to the pool when the using block ends, so no list is
            // allocated for each call.
            using (PooledList<T> foundComponents = PooledList<T>.GetFreeCollection(8))
            {
                component.GetComponentsInChildren(includeInactive, foundComponents);
                if (foundComponents.Count == 0)
                {
                    return default(T);
                }
                // Returns the first match in search order, which can include the component on the
                // object itself.
                return foundComponents[0];
            }
        }
    }
}
