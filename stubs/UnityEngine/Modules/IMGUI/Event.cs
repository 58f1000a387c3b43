// Stand-in for UnityEngine.Event and EventType (immediate-mode GUI module): the event being
// handled during a GUI pass; current is null outside one, as in the engine.
namespace UnityEngine
{
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8 }

    public sealed class Event
    {
        public EventType type { get; set; }
        /// <summary>Mouse movement or scroll amount of the event.</summary>
        public Vector2 delta { get; set; }

        public static Event current { get; internal set; }
    }
}
