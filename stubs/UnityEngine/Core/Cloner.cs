// Stands in for the Unity engine's object cloning behind Instantiate. A GameObject is copied with
// its children and components; script fields are copied as the engine's serializer would (public
// or [SerializeField] fields; arrays, lists and [Serializable] classes copied; references to objects
// inside the copied hierarchy pointed at their copies). Engine types copy all their fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

// The serializer's own flags ([NonSerialized], [Serializable]) decide what is copied.
#pragma warning disable SYSLIB0050

namespace UnityEngine
{
    internal static class Cloner
    {
        private const BindingFlags FieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private const int MaxDepth = 8;

        private static readonly Assembly engineAssembly = typeof(Object).Assembly;

        internal static Object Clone(Object original, Transform parent)
        {
            if ((object)original == null || original.destroyed)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject go = original as GameObject;
            Component component = original as Component;
            if (go == null && component == null)
            {
                return CloneAsset(original);
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CloneHierarchy(go ?? component.gameObject, parent, map);
            return go != null ? copy : map[component];
        }

        /// <summary>
        /// Without a parent the copy sits at the root where the original is in the world; with one,
        /// it keeps the original's local values under that parent. Awake/OnEnable run once all is copied.
        /// </summary>
        private static GameObject CloneHierarchy(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject root = Build(source, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component)
                {
                    CopyFields(pair.Key, pair.Value, map, 0);
                }
            }
            root.name = source.name + "(Clone)";
            if (parent != null)
            {
                root.transform.Attach(parent);
            }
            else
            {
                root.transform.rotation = source.transform.rotation;
                root.transform.position = source.transform.position;
            }
            if (root.activeInHierarchy)
            {
                PlayerLoop.Activate(root);
            }
            return root;
        }

        private static GameObject Build(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name);
            copy.SetActiveRaw(source.activeSelf);
            copy.layer = source.layer;
            copy.tag = source.tag;
            copy.hideFlags = source.hideFlags;
            map[source] = copy;
            if (source.transform is RectTransform)
            {
                copy.SwapToRectTransform();
            }
            map[source.transform] = copy.transform;
            for (int i = 1; i < source.components.Count; i++)
            {
                map[source.components[i]] = copy.AddComponentRaw(source.components[i].GetType());
            }
            foreach (Transform child in source.transform.children)
            {
                Build(child.gameObject, map).transform.Attach(copy.transform);
            }
            return copy;
        }

        private static bool IsEngineField(FieldInfo field)
        {
            return field.DeclaringType.Assembly == engineAssembly;
        }

        private static bool ShouldCopy(FieldInfo field)
        {
            if ((field.Attributes & FieldAttributes.NotSerialized) != 0 || field.IsLiteral || typeof(Delegate).IsAssignableFrom(field.FieldType))
            {
                return false;
            }
            return IsEngineField(field) || ((field.IsPublic || field.IsDefined(typeof(SerializeField), false)) && !field.IsInitOnly);
        }

        private static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth)
        {
            for (Type type = source.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(FieldFlags))
                {
                    object value;
                    if (ShouldCopy(field) && TryCopyValue(field.GetValue(source), IsEngineField(field), map, depth, out value))
                    {
                        field.SetValue(target, value);
                    }
                }
            }
        }

        /// <summary>The value the copy gets, or false when the serializer would leave the copy's own value.</summary>
        private static bool TryCopyValue(object value, bool engine, Dictionary<Object, Object> map, int depth, out object result)
        {
            result = value;
            // Null is copied as null here, whereas Unity's serializer gives a fresh instance, or
            // an empty array or list, for a null field of a serializable class, array or List
            // type.
            if (value == null || value is string)
            {
                return true;
            }
            Object obj = value as Object;
            if (obj != null)
            {
                Object mapped;
                if (map.TryGetValue(obj, out mapped))
                {
                    result = mapped;
                }
                return true;
            }
            Type type = value.GetType();
            if (type.IsValueType)
            {
                return true;
            }
            if (value is Delegate || depth >= MaxDepth)
            {
                return false;
            }
            Array array = value as Array;
            if (array != null)
            {
                Array copy = (Array)array.Clone();
                // An array of rank two or more is copied shallowly here, whereas Unity does not
                // serialize such arrays, so its copy would keep the field's initial value.
                if (array.Rank == 1)
                {
                    for (int i = 0; i < array.Length; i++)
                    {
                        object element;
                        if (TryCopyValue(array.GetValue(i), engine, map, depth + 1, out element))
                        {
                            copy.SetValue(element, i);
                        }
                    }
                }
                result = copy;
                return true;
            }
            if (value is UnityEventBase)
            {
                // Listeners added at run time are not part of the copy.
                result = Activator.CreateInstance(type, true);
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    object element;
                    // An element the serializer would not copy, such as one of a non-serializable
                    // class, is shared with the original here, whereas Unity does not serialize
                    // such a list at all.
                    copy.Add(TryCopyValue(item, engine, map, depth + 1, out element) ? element : item);
                }
                result = copy;
                return true;
            }
            if (engine)
            {
                IDictionary dictionary = value as IDictionary;
                if (dictionary != null && type.GetConstructor(Type.EmptyTypes) != null)
                {
                    IDictionary copy = (IDictionary)Activator.CreateInstance(type);
                    foreach (DictionaryEntry entry in dictionary)
                    {
                        copy.Add(entry.Key, entry.Value);
                    }
                    result = copy;
                }
                return true;
            }
            if (value is IEnumerable || (type.Attributes & TypeAttributes.Serializable) == 0)
            {
                return false;
            }
            object instance;
            try
            {
                instance = Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                instance = RuntimeHelpers.GetUninitializedObject(type);
            }
            CopyFields(value, instance, map, depth + 1);
            result = instance;
            return true;
        }

        /// <summary>A copy of an asset (material, mesh, texture...) with its own arrays, lists and dictionaries.</summary>
        private static Object CloneAsset(Object original)
        {
            Object copy = original.ShallowCopy();
            for (Type type = copy.GetType(); type != typeof(Object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(FieldFlags))
                {
                    object value = field.GetValue(copy);
                    if (value is Array || value is IList || value is IDictionary)
                    {
                        object copied;
                        TryCopyValue(value, true, new Dictionary<Object, Object>(), 0, out copied);
                        field.SetValue(copy, copied);
                    }
                }
            }
            copy.name = original.name + "(Clone)";
            return copy;
        }
    }
}
