namespace Dalrolin.Unity
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Reflection;
    using Collections.Generic;
    using UnityEngine;
    using UnityEngine.SceneManagement;
    using Object = UnityEngine.Object;

    /// <summary>
    /// Base behaviour of the framework. Awake fills the fields marked <see cref="CacheComponent"/>
    /// from the object's own components and then calls <see cref="OnBehaviourAwake"/>, the hook
    /// subclasses use instead of Awake. Coroutines started with
    /// <see cref="StartSelfEnablingCoroutine"/> pause while the behaviour is disabled and resume
    /// where they stopped when it is enabled again.
    /// </summary>
    public abstract class MonoBehaviourBase : MonoBehaviour
    {
        /// <summary>
        /// Marks a field that Awake fills with the component of the field's type on the same
        /// GameObject. A field that already holds a value is left alone.
        /// </summary>
        [AttributeUsage(AttributeTargets.Field)]
        public sealed class CacheComponent : Attribute
        {
        }

        private static readonly Dictionary<Type, FieldInfo[]> cachedFieldsByType = new Dictionary<Type, FieldInfo[]>();

        private List<IEnumerator> selfEnablingRoutines;
        private List<Coroutine> selfEnablingCoroutines;
        private Dictionary<string, Components.SavedTransform> savedTransforms;

        private void Awake()
        {
            CacheComponents(this);
            OnBeforeBehaviourAwake();
            OnBehaviourAwake();
        }

        /// <summary>
        /// Runs before <see cref="OnBehaviourAwake"/>, for framework bases that must be set up
        /// before any subclass code runs.
        /// </summary>
        internal virtual void OnBeforeBehaviourAwake()
        {
        }

        protected virtual void OnBehaviourAwake()
        {
        }

        protected virtual void OnEnable()
        {
            if (selfEnablingRoutines == null)
            {
                return;
            }
            for (int i = 0; i < selfEnablingRoutines.Count; i++)
            {
                if (selfEnablingCoroutines[i] == null)
                {
                    selfEnablingCoroutines[i] = StartCoroutine(selfEnablingRoutines[i]);
                }
            }
        }

        protected virtual void OnDisable()
        {
            if (selfEnablingRoutines == null)
            {
                return;
            }
            for (int i = 0; i < selfEnablingCoroutines.Count; i++)
            {
                if (selfEnablingCoroutines[i] != null)
                {
                    StopCoroutine(selfEnablingCoroutines[i]);
                    selfEnablingCoroutines[i] = null;
                }
            }
        }

        /// <summary>
        /// Fills every [CacheComponent] field of the target, including private fields declared
        /// on its base classes, with GetComponent of the field's type.
        /// </summary>
        internal static void CacheComponents(Component target)
        {
            FieldInfo[] fields = GetCachedFields(target.GetType());
            for (int i = 0; i < fields.Length; i++)
            {
                FieldInfo field = fields[i];
                Object current = field.GetValue(target) as Object;
                if (current == null)
                {
                    field.SetValue(target, target.GetComponent(field.FieldType));
                }
            }
        }

        private static FieldInfo[] GetCachedFields(Type type)
        {
            lock (cachedFieldsByType)
            {
                FieldInfo[] fields;
                if (cachedFieldsByType.TryGetValue(type, out fields))
                {
                    return fields;
                }
                var found = new List<FieldInfo>();
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (FieldInfo field in t.GetFields(flags))
                    {
                        if (field.IsDefined(typeof(CacheComponent), false) && typeof(Component).IsAssignableFrom(field.FieldType))
                        {
                            found.Add(field);
                        }
                    }
                }
                fields = found.ToArray();
                cachedFieldsByType.Add(type, fields);
                return fields;
            }
        }

        /// <summary>
        /// Starts a coroutine that is stopped while this behaviour is disabled and continues
        /// from where it stopped once it is enabled again.
        /// </summary>
        protected Coroutine StartSelfEnablingCoroutine(IEnumerator routine)
        {
            if (selfEnablingRoutines == null)
            {
                selfEnablingRoutines = new List<IEnumerator>();
                selfEnablingCoroutines = new List<Coroutine>();
            }
            Coroutine coroutine = isActiveAndEnabled ? StartCoroutine(routine) : null;
            selfEnablingRoutines.Add(routine);
            selfEnablingCoroutines.Add(coroutine);
            return coroutine;
        }

        /// <summary>
        /// Stops the coroutine held in <paramref name="coroutine"/>, if any, and stores the newly
        /// started one in its place.
        /// </summary>
        /// <summary>
        /// Stops the routine the field holds, if any, and starts the new one in its place.
        /// </summary>
        public Coroutine RestartCoroutine(ref IEnumerator coroutine, IEnumerator routine)
        {
            if (coroutine != null)
            {
                StopCoroutine(coroutine);
            }
            coroutine = routine;
            return StartCoroutine(routine);
        }

        public void StopAndNullCoroutine(ref IEnumerator coroutine)
        {
            if (coroutine != null)
            {
                StopCoroutine(coroutine);
                coroutine = null;
            }
        }

        /// <summary>
        /// Keeps this object's present pose under the name, for LoadTransform. A pose already kept
        /// under the name stays unless <paramref name="overwrite"/> is set. World and local values
        /// are both kept, so the space is chosen when loading.
        /// </summary>
        public void SaveTransform(string name, bool local = false, bool overwrite = false)
        {
            if (savedTransforms == null)
            {
                savedTransforms = new Dictionary<string, Components.SavedTransform>(StringComparer.Ordinal);
            }
            if (overwrite || !savedTransforms.ContainsKey(name))
            {
                savedTransforms[name] = transform.Save();
            }
        }

        /// <summary>
        /// Returns this object to the pose kept under the name, in local or world space; false
        /// when nothing is kept under it.
        /// </summary>
        public bool LoadTransform(string name, bool local = false)
        {
            Components.SavedTransform saved;
            if (savedTransforms == null || !savedTransforms.TryGetValue(name, out saved))
            {
                return false;
            }
            transform.Load(saved, local);
            return true;
        }

        /// <summary>
        /// Copies an object. A copied GameObject or component is placed under the original's
        /// parent with the original's local position, rotation and scale, so template copies land
        /// beside their template. With <paramref name="keepName"/> the copy keeps the original's
        /// name instead of getting the "(Clone)" suffix.
        /// </summary>
        public static T Instantiate<T>(T original, bool keepName) where T : Object
        {
            Transform parent = null;
            GameObject originalObject = original as GameObject;
            Component originalComponent = original as Component;
            if (originalObject != null)
            {
                parent = originalObject.transform.parent;
            }
            else if (originalComponent != null)
            {
                parent = originalComponent.transform.parent;
            }
            T copy = parent != null ? Object.Instantiate(original, parent) : Object.Instantiate(original);
            if (parent != null)
            {
                Transform source = originalObject != null ? originalObject.transform : originalComponent.transform;
                Transform target = copy is GameObject ? (copy as GameObject).transform : (copy as Component).transform;
                target.localPosition = source.localPosition;
                target.localRotation = source.localRotation;
                target.localScale = source.localScale;
            }
            if (keepName)
            {
                copy.name = original.name;
            }
            return copy;
        }

        /// <summary>
        /// False once the active scene has no root objects left, as while it is torn down, when
        /// managers reached through the scene may already be gone.
        /// </summary>
        protected static bool DoesRootObjectExist
        {
            get { return SceneManager.GetActiveScene().GetRootGameObjects().Length > 0; }
        }

        public static bool IsNullOrDestroyed(Object obj)
        {
            return obj.IsNullOrDestroyed();
        }

        public static void SmartDestroy(Object obj, bool allowDestroyingAssets = true)
        {
            obj.SmartDestroy(allowDestroyingAssets);
        }

        /// <summary>
        /// Every component of type T under the root objects of the active scene, inactive ones
        /// included. Objects kept across scene loads are not searched.
        /// </summary>
        public static T[] FindComponentsInRootOfType<T>()
        {
            using (PooledList<T> results = PooledList<T>.GetFreeCollection())
            {
                FindComponentsInRootOfType(results);
                return results.ToArray();
            }
        }

        /// <summary>
        /// Adds to <paramref name="results"/> every component of type T under the root objects of
        /// the active scene, inactive ones included.
        /// </summary>
        public static void FindComponentsInRootOfType<T>(List<T> results)
        {
            using (PooledList<T> found = PooledList<T>.GetFreeCollection())
            {
                foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
                {
                    root.GetComponentsInChildren(true, found);
                    results.AddRange(found);
                }
            }
        }

        /// <summary>
        /// The first component of type T under the root objects of the active scene, inactive
        /// ones included, or null.
        /// </summary>
        public static T FindComponentInRootOfType<T>()
        {
            using (PooledList<T> found = PooledList<T>.GetFreeCollection())
            {
                foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
                {
                    root.GetComponentsInChildren(true, found);
                    if (found.Count > 0)
                    {
                        return found[0];
                    }
                }
            }
            return default(T);
        }
    }
}
