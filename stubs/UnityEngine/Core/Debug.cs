// Stand-in for UnityEngine.Debug (Unity engine): logs print to standard output.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        // Tests and the host may listen to every line logged.
        public static event Action<string> Logged;

        static void Write(string prefix, object message)
        {
            string line = prefix + (message ?? "Null");
            Console.WriteLine(line);
            Logged?.Invoke(line);
        }

        public static void Log(object message) { Write("", message); }
        /// <summary>
        /// The context is ignored; Unity uses it to highlight the object in the Editor.
        /// </summary>
        public static void Log(object message, Object context) { Write("", message); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogWarning(object message, Object context) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogError(object message, Object context) { Write("Error: ", message); }
        public static void LogException(Exception exception) { Write("Exception: ", exception); }
        public static void ClearDeveloperConsole() { }
    }
}
