// Stands in for the Unity engine's GameObject: name, layer, active state, its components and its
// place in the hierarchy (through its Transform).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Imitates the engine's GameObject. Components sit in one list whose first entry is the
    /// Transform, and a RectTransform takes that slot. Each new object registers in
    /// PlayerLoop.Objects, and CreateComponent sets Component.constructingOwner around construction
    /// so that constructors see their owner. Active state walks up the Transform parents and counts
    /// assets as inactive. SetActive and AddComponent pass Awake, OnEnable and OnDisable to
    /// PlayerLoop, while the Raw methods send no messages.
    /// </summary>
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] private bool selfActive = true;
        // A prefab: an asset outside the scene, never active; its copies are scene objects.
        [NonSerialized] internal bool isAsset;

        public int layer;

        public string tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            Transform t = (Transform)CreateComponent(typeof(Transform));
            components.Add(t);
            PlayerLoop.Objects.Add(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        public Transform transform
        {
            get { return (Transform)components[0]; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return selfActive; }
        }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parentTransform)
                {
                    if (!t.gameObject.selfActive || t.gameObject.isAsset)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        public void SetActive(bool value)
        {
            if (selfActive == value || destroyed)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            selfActive = value;
            bool isActive = activeInHierarchy;
            if (wasActive != isActive)
            {
                if (isActive)
                {
                    PlayerLoop.Activate(this);
                }
                else
                {
                    PlayerLoop.Deactivate(this);
                }
            }
        }

        /// <summary>Sets the flag without sending messages (used while cloning).</summary>
        internal void SetActiveRaw(bool value)
        {
            selfActive = value;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>
        /// Adds the component (and those its RequireComponent attributes ask for); Awake and OnEnable
        /// run at once when the object is active. A RectTransform replaces the Transform.
        /// </summary>
        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                return componentType == typeof(RectTransform) ? SwapToRectTransform() : transform;
            }
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type required in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                {
                    if (required != null && GetComponent(required) == null)
                    {
                        AddComponent(required);
                    }
                }
            }
            // No DisallowMultipleComponent check is made here, so a second copy of such a type is
            // added; Unity refuses it, logs an error and returns null.
            Component component = AddComponentRaw(componentType);
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null && activeInHierarchy)
            {
                PlayerLoop.AwakeAndEnable(behaviour);
            }
            return component;
        }

        /// <summary>Creates and attaches the component without sending messages.</summary>
        internal Component AddComponentRaw(Type componentType)
        {
            Component component = CreateComponent(componentType);
            components.Add(component);
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null)
            {
                PlayerLoop.Behaviours.Add(behaviour);
            }
            return component;
        }

        private Component CreateComponent(Type componentType)
        {
            GameObject previous = Component.constructingOwner;
            Component.constructingOwner = this;
            try
            {
                Component component = (Component)Activator.CreateInstance(componentType, true);
                component.gameObject = this;
                Serialisation.InitialiseFields(component);
                return component;
            }
            finally
            {
                Component.constructingOwner = previous;
            }
        }

        internal RectTransform SwapToRectTransform()
        {
            Transform old = transform;
            RectTransform rect = old as RectTransform;
            if (rect != null)
            {
                return rect;
            }
            rect = (RectTransform)CreateComponent(typeof(RectTransform));
            rect.TakeOver(old);
            components[0] = rect;
            old.destroyed = true;
            return rect;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component component in components)
            {
                if (type.IsInstanceOfType(component))
                {
                    return component;
                }
            }
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (component is T)
                {
                    return (T)(object)component;
                }
            }
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            List<T> results = new List<T>();
            GetComponents(results);
            return results.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component component in components)
            {
                if (component is T)
                {
                    results.Add((T)(object)component);
                }
            }
        }

        public T GetComponentInChildren<T>()
        {
            List<T> found = new List<T>();
            GetComponentsInChildren(false, found);
            return found.Count > 0 ? found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            GetComponentsInChildren(includeInactive, found);
            return found.ToArray();
        }

        public void GetComponentsInChildren<T>(List<T> results)
        {
            GetComponentsInChildren(false, results);
        }

        /// <summary>Depth first, this object first; inactive objects only when includeInactive.</summary>
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            if (includeInactive || activeInHierarchy)
            {
                Collect(this, includeInactive, results);
            }
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> results)
        {
            foreach (Component component in go.components)
            {
                if (component is T)
                {
                    results.Add((T)(object)component);
                }
            }
            foreach (Transform child in go.transform.children)
            {
                if (includeInactive || child.gameObject.selfActive)
                {
                    Collect(child.gameObject, includeInactive, results);
                }
            }
        }

        /// <summary>This object and its parents, active objects only.</summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parentTransform)
            {
                if (!t.gameObject.activeInHierarchy)
                {
                    continue;
                }
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default(T);
        }
    }
}
