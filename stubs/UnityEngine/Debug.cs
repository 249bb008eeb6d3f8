// Stand-in for the Unity engine's Debug and its logger: prints while logEnabled is true.
using System;

namespace UnityEngine
{
    public class Logger
    {
        public bool logEnabled { get; set; } = true;
    }

    public static class Debug
    {
        public static Logger unityLogger { get; } = new Logger();

        static void Write(string prefix, object message)
        {
            if (unityLogger.logEnabled)
            {
                Console.WriteLine(prefix + (message == null ? "Null" : message.ToString()));
            }
        }

        public static void Log(object message)
        {
            Write("", message);
        }

        /// <summary>
        /// context is dropped; Unity uses it to link the message to that object in the editor.
        /// </summary>
        public static void Log(object message, Object context)
        {
            Write("", message);
        }

        public static void LogWarning(object message)
        {
            Write("Warning: ", message);
        }

        public static void LogWarning(object message, Object context)
        {
            Write("Warning: ", message);
        }

        public static void LogError(object message)
        {
            Write("Error: ", message);
        }

        public static void LogError(object message, Object context)
        {
            Write("Error: ", message);
        }
    }
}
