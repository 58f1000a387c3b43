namespace Dalrolin.Unity
{
    using System;

    /// <summary>
    /// A source of repeating events a handler can be attached to.
    /// </summary>
    public interface IEventSubscriber
    {
        void Subscribe(Action handler);
    }
}
