// Stand-in for Unity's engine: Debug (not the engine; only what src/ and the stand-ins call). Writes to standard output with the level.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static bool isDebugBuild => true;
        static void Write(string level, object message) => Console.WriteLine("[" + level + "] " + (message ?? "Null"));
        public static void Log(object message) => Write("Log", message);
        public static void LogWarning(object message) => Write("Warning", message);
        public static void LogError(object message) => Write("Error", message);
        public static void LogException(Exception exception) => Write("Exception", exception);
    }
}
