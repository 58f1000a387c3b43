using System;

namespace Assets.Scripts.WorldData.Timelogs
{
    /// <summary>
    /// A value stamped with the game time it was recorded at.
    /// </summary>
    public class ExtTimeStamp<T>
    {
        public T Association { get; private set; }
        public DateTime Timestamp { get; private set; }

        public ExtTimeStamp(T association, DateTime timestamp)
        {
            Association = association;
            Timestamp = timestamp;
        }
    }
}
