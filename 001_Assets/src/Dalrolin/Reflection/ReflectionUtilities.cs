namespace Dalrolin.Reflection
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    public static class ReflectionUtilities
    {
        /// <summary>
        /// Compares types by identity, for dictionaries and sets keyed by type.
        /// </summary>
        public sealed class TypeComparer : IEqualityComparer<Type>
        {
            public static readonly TypeComparer Comparer = new TypeComparer();

            private TypeComparer()
            {
            }

            public bool Equals(Type x, Type y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(Type obj)
            {
                return obj == null ? 0 : obj.TypeHandle.GetHashCode();
            }
        }

        /// <summary>
        /// The assembly that holds the game's scripts, which is the one this class is built into.
        /// </summary>
        public static Assembly GetGameAssembly()
        {
            return typeof(ReflectionUtilities).Assembly;
        }

        /// <summary>
        /// Closes an open generic type over one type argument, creates it with its parameterless
        /// constructor and casts it, e.g. (typeof(List&lt;&gt;), typeof(int)) gives a List&lt;int&gt;.
        /// </summary>
        public static T CreateInstanceOfGenericTypeAndCast<T>(Type genericTypeDefinition, Type typeArgument)
        {
            Type closedType = genericTypeDefinition.MakeGenericType(typeArgument);
            return (T)Activator.CreateInstance(closedType, true);
        }

        public static bool ImplementsInterface<TInterface>(this Type type)
        {
            return typeof(TInterface).IsAssignableFrom(type);
        }

        /// <summary>
        /// Writes an instance field by name, public or not. With searchBaseTypes the base classes
        /// are searched too, which private fields declared there need. Throws when no such field
        /// exists.
        /// </summary>
        public static void SetPrivateFieldOnObject(this object target, string fieldName, object value, bool searchBaseTypes = false)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type type = target.GetType(); type != null; type = searchBaseTypes ? type.BaseType : null)
            {
                FieldInfo field = type.GetField(fieldName, flags);
                if (field != null)
                {
                    field.SetValue(target, value);
                    return;
                }
            }
            throw new MissingFieldException(target.GetType().Name, fieldName);
        }
    }
}
