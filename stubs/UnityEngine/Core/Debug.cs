// Stand-in for the Unity engine (UnityEngine): Debug logging. Each message goes to the console (unless
// EngineLoop.LogToConsole is false) and to Application.logMessageReceived / logMessageReceivedThreaded with its
// LogType; errors, asserts and exceptions carry a stack trace.
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Debug
    {
        private static readonly object s_Lock = new object();
        [ThreadStatic] private static int s_Depth;

        public static void Log(object message) { Write(LogType.Log, message, null); }
        /// <summary>
        /// The context is ignored in this stub; in Unity it only links the message to that object
        /// in the Editor's Console.
        /// </summary>
        public static void Log(object message, Object context) { Write(LogType.Log, message, null); }
        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args), null); }

        public static void LogWarning(object message) { Write(LogType.Warning, message, null); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message, null); }
        public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args), null); }

        public static void LogError(object message) { Write(LogType.Error, message, null); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message, null); }
        public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args), null); }

        public static void LogException(Exception exception) { LogException(exception, null); }

        public static void LogException(Exception exception, Object context)
        {
            if (exception == null) return;
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.ToString());
        }

        public static void Assert(bool condition)
        {
            if (!condition) Write(LogType.Assert, "Assertion failed", null);
        }

        public static void Assert(bool condition, object message)
        {
            if (!condition) Write(LogType.Assert, message, null);
        }

        internal static void Write(LogType type, object message, string stackTrace)
        {
            string text = message == null ? "Null" : message.ToString();
            if (stackTrace == null)
            {
                // Log and Warning messages get an empty stack trace in this stub, unlike a Unity
                // player, which by default gives every log type a script stack trace.
                stackTrace = (type == LogType.Error || type == LogType.Assert || type == LogType.Exception) ? Environment.StackTrace : "";
            }
            if (StandIn.EngineLoop.LogToConsole)
            {
                lock (s_Lock)
                {
                    switch (type)
                    {
                        case LogType.Log: Console.WriteLine(text); break;
                        case LogType.Warning: Console.WriteLine("Warning: " + text); break;
                        case LogType.Exception: Console.WriteLine("Exception: " + stackTrace); break;
                        default: Console.WriteLine(type + ": " + text); break;
                    }
                }
            }
            // a handler that logs again is served, but not without end
            if (s_Depth > 4) return;
            s_Depth++;
            try
            {
                Application.RaiseLogMessage(text, stackTrace, type);
            }
            finally
            {
                s_Depth--;
            }
        }
    }
}
