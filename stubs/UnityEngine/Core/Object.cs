// Stands in for the Unity engine's UnityEngine.Object and HideFlags: identity, names, destruction
// (a destroyed object compares equal to null) and Instantiate.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        HideInHierarchy = 1,
        DontSaveInEditor = 4,
        NotEditable = 8
    }

    public class Object
    {
        private static int nextInstanceId;

        [NonSerialized] private int instanceId = ++nextInstanceId;
        [NonSerialized] internal bool destroyed;
        [NonSerialized] private string objectName = string.Empty;

        public HideFlags hideFlags;

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName()
        {
            return objectName;
        }

        internal virtual void SetName(string value)
        {
            objectName = value ?? string.Empty;
        }

        internal int InstanceId
        {
            get { return instanceId; }
        }

        /// <summary>A copy of this object's fields with a fresh identity (used by Instantiate for assets).</summary>
        internal Object ShallowCopy()
        {
            Object copy = (Object)MemberwiseClone();
            copy.destroyed = false;
            copy.instanceId = ++nextInstanceId;
            return copy;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public override int GetHashCode()
        {
            return instanceId;
        }

        public override bool Equals(object other)
        {
            Object otherObject = other as Object;
            if (other != null && (object)otherObject == null)
            {
                return false;
            }
            return this == otherObject;
        }

        private static bool IsAlive(Object obj)
        {
            return (object)obj != null && !obj.destroyed;
        }

        public static implicit operator bool(Object obj)
        {
            return IsAlive(obj);
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null;
            bool bNull = (object)b == null;
            if (aNull && bNull)
            {
                return true;
            }
            if (aNull)
            {
                return b.destroyed;
            }
            if (bNull)
            {
                return a.destroyed;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        /// <summary>Destroys the object at the end of the current frame.</summary>
        public static void Destroy(Object obj)
        {
            PlayerLoop.QueueDestroy(obj, -1f);
        }

        /// <summary>Destroys the object once t seconds of scaled time have passed, at the end of that frame.</summary>
        public static void Destroy(Object obj, float t)
        {
            PlayerLoop.QueueDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            PlayerLoop.DestroyNow(obj);
        }

        /// <summary>Assets are plain objects here, so allowing their destruction changes nothing.</summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            PlayerLoop.DestroyNow(obj);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Clone(original, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Cloner.Clone(original, parent);
        }

        public static Object Instantiate(Object original)
        {
            return Cloner.Clone(original, null);
        }

        /// <summary>
        /// Keeps a root object alive across scene loads. No scenes are loaded here, so every root
        /// object lives until destroyed; only the engine's check on non-root objects remains.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            Component component = target as Component;
            if (go == null && component != null)
            {
                go = component.gameObject;
            }
            if (go != null && go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
            }
        }

        /// <summary>Active GameObjects of type T, or components of type T on active GameObjects.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (GameObject go in PlayerLoop.Objects.ToArray())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (go is T)
                {
                    found.Add(go as T);
                }
                foreach (Component component in go.components)
                {
                    T match = component as T;
                    if (match != null)
                    {
                        found.Add(match);
                    }
                }
            }
            return found.ToArray();
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            T[] found = FindObjectsOfType<T>();
            return found.Length > 0 ? found[0] : null;
        }
    }
}
