/*
 * Caches a value produced by a getter delegate and refetches it when a time interval has run out,
 * when a refresh predicate returns true, or on demand. Both readers go through UpdateCache:
 * CachedValue and the implicit conversion refetch only when a refresh is due, while Value always
 * calls the getter.
 */
namespace Dalrolin.Caching
{
    using System;

    public class ValueCache<T>
    {
        private Func<float> currentTime;
        private Func<T> currentValue;
        private float refreshTime;
        private Func<bool> refreshOnTrue;
        private float interval;
        private T cachedValue;
        private bool hasConditionalCaching;
        private bool disableUpdateInterval;

        /// <summary>
        /// Condition-only mode uses no clock, so the getter runs only when refreshAfter returns
        /// true on a read or when Value is read; until then CachedValue returns default(T).
        /// </summary>
        public ValueCache(Func<T> valueGetter, Func<bool> refreshAfter)
        {
            currentValue = valueGetter;
            disableUpdateInterval = true;
            hasConditionalCaching = true;
            refreshOnTrue = refreshAfter;
        }

        public ValueCache(Func<T> valueGetter, Func<float> timeGetter, float updateInterval, Func<bool> refreshAfter = null)
        {
            currentValue = valueGetter;
            currentTime = timeGetter;
            interval = updateInterval;
            // The predicate is only consulted when one was given, because the && in UpdateCache
            // skips it when this flag is false.
            hasConditionalCaching = (refreshAfter != null);
            refreshOnTrue = refreshAfter;
        }

        private void UpdateCache(bool force)
        {
            if (disableUpdateInterval)
            {
                if (force || (hasConditionalCaching && refreshOnTrue()))
                {
                    cachedValue = currentValue();
                }
                return;
            }
            // The clock is read once so the due check and the next refreshTime use the same
            // instant.
            float actualTime = currentTime();
            // handle both inital state and conditional caching as well as general refreshing
            if (force || (actualTime >= refreshTime || (hasConditionalCaching && refreshOnTrue())))
            {
                cachedValue = currentValue();
                // refreshTime starts at 0, so the first read refetches whenever the clock is at or
                // past 0. With interval 0.5, a read at 2.0 stores refreshTime 2.5, a read at 2.3
                // returns the cached value, and a read at 2.5 fetches again.
                refreshTime = actualTime + interval;
            }
        }

        public T CachedValue
        {
            get
            {
                UpdateCache(false);
                return cachedValue;
            }
        }

        public static implicit operator T(ValueCache<T> valueCache)
        {
            if (valueCache == null)
            {
                // A null cache converts to default(T) instead of throwing.
                return default(T);
            }
            return valueCache.CachedValue;
        }

        public T Value
        {
            get
            {
                UpdateCache(true);
                return cachedValue;
            }
        }
    }
}
