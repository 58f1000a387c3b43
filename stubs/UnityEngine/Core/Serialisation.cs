// Stands in for the engine's serialisation of a new script: as in the engine, a component's
// serialised fields (public, or marked [SerializeField]) never start null when they hold a list, an
// array or a [Serializable] class: they start empty, or as a new instance whose own fields start
// the same way. References to engine objects stay null.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Serialisation
    {
        private const int MaxDepth = 7;

        internal static void InitialiseFields(object target, int depth = 0)
        {
            for (Type type = target.GetType(); type != null && type != typeof(object) && type != typeof(Object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsNotSerialized || field.IsInitOnly || (!field.IsPublic && !field.IsDefined(typeof(SerializeField), false)) || field.GetValue(target) != null)
                    {
                        continue;
                    }
                    Type fieldType = field.FieldType;
                    if (fieldType.IsArray && fieldType.GetArrayRank() == 1)
                    {
                        field.SetValue(target, Array.CreateInstance(fieldType.GetElementType(), 0));
                    }
                    else if (fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        field.SetValue(target, Activator.CreateInstance(fieldType));
                    }
                    else if (depth < MaxDepth && fieldType.IsClass && !fieldType.IsAbstract && fieldType.IsDefined(typeof(SerializableAttribute), false)
                        && !typeof(Object).IsAssignableFrom(fieldType) && !typeof(Delegate).IsAssignableFrom(fieldType)
                        && fieldType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                    {
                        object value = Activator.CreateInstance(fieldType, true);
                        InitialiseFields(value, depth + 1);
                        field.SetValue(target, value);
                    }
                }
            }
        }
    }
}
