/*
 * Change-detecting assignment helpers: each writes newValue into the referenced field only when it
 * differs from the current value, and returns whether it wrote, so callers can skip dirtying when
 * nothing changed.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using Object = UnityEngine.Object;

namespace UnityEngine.UI
{
    internal static class SetPropertyUtility
    {
        public static bool SetColor(ref Color currentValue, Color newValue)
        {
            // Each channel is compared with exact float equality, so even a tiny difference counts
            // as a change.
            if (currentValue.r == newValue.r && currentValue.g == newValue.g && currentValue.b == newValue.b && currentValue.a == newValue.a)
                return false;

            currentValue = newValue;
            return true;
        }

        public static bool SetStruct<T>(ref T currentValue, T newValue) where T : struct
        {
            if (currentValue.Equals(newValue))
                return false;

            currentValue = newValue;
            return true;
        }

        public static bool SetClass<T>(ref T currentValue, T newValue) where T : class
        {
            // Two nulls count as equal; null to non-null counts as a change. Otherwise the type's
            // own Equals decides.
            if ((currentValue == null && newValue == null) || (currentValue != null && currentValue.Equals(newValue)))
                return false;

            currentValue = newValue;
            return true;
        }
    }
}
