// Stand-in for the Unity engine's Debug: one line per message on standard output, with its level.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        internal static void Write(string level, object message)
        {
            var line = $"{level}: {message}";
            EngineHost.LogLines.Add(line);
            Console.WriteLine(line);
        }

        public static void Log(object message) => Write("Log", message);
        public static void Log(object message, Object context) => Write("Log", message);
        public static void LogFormat(string format, params object[] args) => Write("Log", string.Format(format, args));
        public static void LogWarning(object message) => Write("Warning", message);
        public static void LogWarning(object message, Object context) => Write("Warning", message);
        public static void LogError(object message) => Write("Error", message);
        public static void LogError(object message, Object context) => Write("Error", message);
        public static void LogException(Exception exception) => Write("Exception", exception);
        public static void LogException(Exception exception, Object context) => Write("Exception", exception);
    }
}
