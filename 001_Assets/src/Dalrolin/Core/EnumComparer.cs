namespace Dalrolin.Core
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Equality comparer for enum keys of dictionaries and sets; it compares the underlying values
    /// through the typed default comparer, so keys are not boxed.
    /// </summary>
    public sealed class EnumComparer<T> : IEqualityComparer<T>
    {
        public static readonly bool IsEnum = typeof(T).IsEnum;

        public static readonly EnumComparer<T> Comparer = new EnumComparer<T>();

        private static readonly EqualityComparer<T> inner = EqualityComparer<T>.Default;

        private EnumComparer()
        {
        }

        public bool Equals(T x, T y)
        {
            return inner.Equals(x, y);
        }

        public int GetHashCode(T obj)
        {
            return inner.GetHashCode(obj);
        }
    }

    public static class EnumExtensions
    {
        public static string GetName(this Enum value)
        {
            return GetName((object)value);
        }

        /// <summary>
        /// The declared name of a boxed enum value; combined flags or undeclared values give their
        /// ToString form.
        /// </summary>
        public static string GetName(object value)
        {
            return Enum.GetName(value.GetType(), value) ?? value.ToString();
        }

        /// <summary>
        /// The declared name as a reader sees it: underscores become spaces and a name written in
        /// capitals is shown in sentence case ("GUNSHOT_WOUND" gives "Gunshot wound", "Best" stays).
        /// </summary>
        public static string GetFriendlyName(this Enum value)
        {
            var name = GetName(value).Replace('_', ' ');
            return name.Length > 1 && name.ToUpperInvariant() == name ? name.Substring(0, 1) + name.Substring(1).ToLowerInvariant() : name;
        }

        public static List<T> GetEnumValues<T>() where T : struct, Enum
        {
            return new List<T>((T[])Enum.GetValues(typeof(T)));
        }

        public static T RandomEnum<T>() where T : struct, Enum
        {
            var values = (T[])Enum.GetValues(typeof(T));
            return values[Rng.Range(0, values.Length)];
        }

        public static bool TryParse<T>(string text, bool ignoreCase, out T value) where T : struct, Enum
        {
            return Enum.TryParse(text, ignoreCase, out value);
        }

        public static bool TryParse(Type enumType, string text, bool ignoreCase, out object value)
        {
            return Enum.TryParse(enumType, text, ignoreCase, out value);
        }
    }
}
