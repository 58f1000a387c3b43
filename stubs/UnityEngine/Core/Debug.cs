// Stands in for the Unity engine's Debug: log messages go to the console (warnings and errors
// marked, errors to standard error); lines are not drawn.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Out.WriteLine(Text(message));
        }

        public static void LogWarning(object message)
        {
            Console.Out.WriteLine("Warning: " + Text(message));
        }

        public static void LogWarning(object message, Object context)
        {
            LogWarning(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + Text(message));
        }

        public static void LogException(Exception exception)
        {
            WriteException(exception);
        }

        /// <summary>Debug lines show only in the editor's scene view; nothing is drawn here.</summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
        {
        }

        internal static void WriteException(Exception exception)
        {
            Console.Error.WriteLine("Exception: " + exception);
        }

        private static string Text(object message)
        {
            return message == null ? "Null" : message.ToString();
        }
    }
}
