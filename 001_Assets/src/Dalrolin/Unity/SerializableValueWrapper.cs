namespace Dalrolin.Unity
{
    using System;

    /// <summary>
    /// A box for one value, so an event listener can hand a value back to whoever raised the
    /// event.
    /// </summary>
    [Serializable]
    public class SerializableValueWrapper<T>
    {
        public T Value;
    }
}
