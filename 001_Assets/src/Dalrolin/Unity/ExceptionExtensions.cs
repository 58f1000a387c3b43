namespace Dalrolin.Unity
{
    using System;

    public static class ExceptionExtensions
    {
        /// <summary>
        /// Logs the exception with its stack trace as an error, in builds too.
        /// </summary>
        public static void LogAlways(this Exception exception)
        {
            Debugging.LogAlways(exception.ToString(), Debugging.MessageTypes.Error);
        }
    }
}
