// Stand-in for the Unity engine: Debug (to standard output unless Debug.unityLogger.logEnabled is false).
using System;

namespace UnityEngine
{
    public interface ILogger
    {
        bool logEnabled { get; set; }
    }

    sealed class ConsoleLogger : ILogger
    {
        public bool logEnabled { get; set; } = true;
    }

    public static class Debug
    {
        static readonly ConsoleLogger s_logger = new ConsoleLogger();

        public static ILogger unityLogger
        {
            get { return s_logger; }
        }

        static void Write(string prefix, object message)
        {
            // Messages print as single console lines, without the stack trace Unity's log adds.
            if (s_logger.logEnabled) Console.WriteLine(prefix + (message == null ? "Null" : message.ToString()));
        }

        public static void Log(object message)
        {
            Write("", message);
        }

        public static void LogError(object message)
        {
            Write("Error: ", message);
        }
    }
}
