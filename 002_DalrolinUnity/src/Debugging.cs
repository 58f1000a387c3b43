/*
 * Wraps Unity's console logging and debug line drawing so that Log, DrawRectangle and DrawCross do
 * nothing outside the editor, while LogAlways and LogAssert log in every build. Log and LogAlways
 * route a message to Debug.Log, LogWarning or LogError by severity, and the draw methods emit
 * scene lines that last for a duration. Benchmark creates and starts a Benchmarker, a disposable
 * struct around a Stopwatch. End or Dispose stops it and reports the elapsed milliseconds through
 * Log as an editor-only warning, so a using block times its body.
 */
using System;
using System.Diagnostics;
using System.Text;
using UnityEngine;

namespace Dalrolin.Unity
{
    /// <summary>
    /// Class containing useful debugging methods that are disabled outside the editor,
    /// or simply so later you can do a single grep for removed Debug.Log() methods!
    /// </summary>
    public static class Debugging
    {
        /// <summary>
        /// Default and any unlisted value both fall through to Debug.Log.
        /// </summary>
        public enum MessageTypes
        {
            Default,
            Warning,
            Error
        }

        public static void Log(object message, MessageTypes messageType = MessageTypes.Default)
        {
            // The check runs at run time, so callers still build the message in player builds and
            // only the output is skipped.
            if (!UnityEngine.Application.isEditor)
                return;

            switch (messageType)
            {
                case MessageTypes.Warning:
                    UnityEngine.Debug.LogWarning(message);
                    break;
                case MessageTypes.Error:
                    UnityEngine.Debug.LogError(message);
                    break;
                case MessageTypes.Default:
                default:
                    UnityEngine.Debug.Log(message);
                    break;
            }
        }

        /// <summary>
        /// Same routing as Log but with no editor check, so it prints in player builds too.
        /// </summary>
        public static void LogAlways(object message, MessageTypes messageType = MessageTypes.Default)
        {
            switch (messageType)
            {
                case MessageTypes.Warning:
                    UnityEngine.Debug.LogWarning(message);
                    break;
                case MessageTypes.Error:
                    UnityEngine.Debug.LogError(message);
                    break;
                case MessageTypes.Default:
                default:
                    UnityEngine.Debug.Log(message);
                    break;
            }
        }

        /// <summary>
        /// A warning is logged when the condition returns true, not false, and that result is
        /// returned so the caller can branch on it.
        /// </summary>
        public static bool LogAssert(Func<bool> condition, params object[] message)
        {
            bool assert = condition();
            if (assert == true)
            {
                StringBuilder sb = new StringBuilder();
                // Parts are joined by single spaces: ("x", 3) builds "x 3 ", trimmed to "x 3".
                // With no parts the builder stays empty, and the Length guard stops the length
                // being set to -1.
                for (int i = 0; i < message.Length; ++i)
                {
                    sb.Append(message[i]);
                    sb.Append(' ');
                }
                if (sb.Length > 0)
                    sb.Length -= 1;

                // The rich-text tags colour the prefix in the console, and the null context ties
                // the entry to no object.
                UnityEngine.Debug.LogWarning("<b><color=red>Assert failed:</color></b> " + sb.ToString(), null);
            }
            return assert;
        }

        public static void DrawRectangle(Rect rect, float z, Color colour = new Color(), float duration = 1f)
        {
            if (!UnityEngine.Application.isEditor)
                return;

            // The four corners lie at depth z and are joined in order, with the last line closing
            // back to the first corner.
            var topLeft = new Vector3(rect.xMin, rect.yMin, z);
            var topRight = new Vector3(rect.xMax, rect.yMin, z);
            var botRight = new Vector3(rect.xMax, rect.yMax, z);
            var botLeft = new Vector3(rect.xMin, rect.yMax, z);

            UnityEngine.Debug.DrawLine(topLeft, topRight, colour, duration);
            UnityEngine.Debug.DrawLine(topRight, botRight, colour, duration);
            UnityEngine.Debug.DrawLine(botRight, botLeft, colour, duration);
            UnityEngine.Debug.DrawLine(botLeft, topLeft, colour, duration);
        }

        public static void DrawCross(Vector3 centre, Vector3 up, Vector3 right, float size, Color colour = new Color(), float duration = 1f)
        {
            if (!UnityEngine.Application.isEditor)
                return;

            // Each arm is centred on centre; with size 2 and a unit up vector, the vertical arm
            // runs one unit either side. Arm length equals size only for unit-length axes.
            var halfSize = size * 0.5f;
            UnityEngine.Debug.DrawLine(centre - up * halfSize, centre + up * halfSize, colour, duration);
            UnityEngine.Debug.DrawLine(centre - right * halfSize, centre + right * halfSize, colour, duration);
        }

        public static void DrawCross(Vector3 centre, float size, Color colour = new Color(), float duration = 1f)
        {
            if (!UnityEngine.Application.isEditor)
                return;

            // Uses the world up and right axes, so the cross lies parallel to the XY plane.
            DrawCross(centre, Vector3.up, Vector3.right, size, colour, duration);
        }

        /// <summary>
        /// A default-constructed instance has a null stopwatch, which every member rejects with
        /// InvalidOperationException. Copies share the same Stopwatch reference.
        /// </summary>
        public struct Benchmarker : IDisposable
        {
            Stopwatch stopwatch;
            string debugLabel;

            public TimeSpan Elapsed
            {
                get
                {
                    if (stopwatch == null) throw new InvalidOperationException("Benchmark object is uninitalised!");
                    return stopwatch.Elapsed;
                }
            }

            public Benchmarker(string label)
            {
                stopwatch = new Stopwatch();
                debugLabel = label;
            }

            public Benchmarker Begin()
            {
                if (stopwatch == null) throw new InvalidOperationException("Benchmark object is uninitalised!");
                stopwatch.Reset();
                stopwatch.Start();
                // Returns a copy that holds the same running Stopwatch, so either copy can end it.
                return this;
            }

            public void End()
            {
                if (stopwatch == null) throw new InvalidOperationException("Benchmark object is uninitalised!");
                stopwatch.Stop();

                // A null or empty label prints as DEBUG, and ElapsedMilliseconds drops fractions
                // of a millisecond.
                Log(string.Format("[BENCHMARK - {0}] Elapsed time: ~{1}ms", string.IsNullOrEmpty(debugLabel) ? "DEBUG" : debugLabel, stopwatch.ElapsedMilliseconds.ToString()), MessageTypes.Warning);
            }

            public void Dispose()
            {
                if (stopwatch == null) throw new InvalidOperationException("Benchmark object is uninitalised!");
                // Calling End and then disposing logs twice, because the second Stop leaves the
                // time unchanged.
                End();
            }
        }

        /// <summary>
        /// Timing starts inside this call, before the Benchmarker is returned.
        /// </summary>
        public static Benchmarker Benchmark(string debugLabel = "DEBUG")
        {
            var stopwatch = new Benchmarker(debugLabel);
            return stopwatch.Begin();
        }

    }
}
