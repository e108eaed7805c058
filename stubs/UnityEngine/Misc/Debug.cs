// Stand-in for UnityEngine (the Unity engine), written from this project's calls.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    /// <summary>Kind of a log message.</summary>
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    /// <summary>Log and draw helpers; messages go to the console and Application.logMessageReceived.</summary>
    public static class Debug
    {
        private static readonly object s_Lock = new object();

        /// <summary>Whether Debug.Log* writes to the console.</summary>
        public static bool WriteToConsole { get; set; } = true;

        /// <summary>
        /// This is always true here, as in the Unity editor; a Unity player build gives true only
        /// when it is a development build.
        /// </summary>
        public static bool isDebugBuild => true;

        /// <summary>The default logger; with logEnabled false nothing is logged.</summary>
        public static ILogger unityLogger { get; } = new Logger();

        public static void Log(object message) => Write(LogType.Log, message, null);
        public static void Log(object message, Object context) => Write(LogType.Log, message, context);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args), null);
        public static void LogFormat(Object context, string format, params object[] args) => Write(LogType.Log, string.Format(format, args), context);
        public static void LogWarning(object message) => Write(LogType.Warning, message, null);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message, context);
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args), null);
        public static void LogWarningFormat(Object context, string format, params object[] args) => Write(LogType.Warning, string.Format(format, args), context);
        public static void LogError(object message) => Write(LogType.Error, message, null);
        public static void LogError(object message, Object context) => Write(LogType.Error, message, context);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args), null);
        public static void LogErrorFormat(Object context, string format, params object[] args) => Write(LogType.Error, string.Format(format, args), context);
        public static void LogException(Exception exception) => LogException(exception, null);
        public static void LogException(Exception exception, Object context)
        {
            if (exception == null) return;
            Emit(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.ToString());
        }
        public static void LogAssertion(object message) => Write(LogType.Assert, message, null);

        /// <summary>
        /// These checks run in every build here, while Unity marks Debug.Assert conditional on
        /// UNITY_ASSERTIONS, so its calls are left out without that symbol.
        /// </summary>
        public static void Assert(bool condition)
        {
            if (!condition) Write(LogType.Assert, "Assertion failed", null);
        }
        public static void Assert(bool condition, object message)
        {
            if (!condition) Write(LogType.Assert, message, null);
        }
        public static void Assert(bool condition, string message)
        {
            if (!condition) Write(LogType.Assert, message, null);
        }

        /// <summary>Nothing is drawn.</summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        /// <summary>
        /// This does nothing here; in the Unity editor it pauses play mode.
        /// </summary>
        public static void Break() { }

        /// <summary>
        /// The context object is never used here, whereas Unity's console links the message to it.
        /// </summary>
        private static void Write(LogType type, object message, Object context)
        {
            string text = message == null ? "Null" : message.ToString();
            Emit(type, text, type == LogType.Log ? string.Empty : new StackTrace(2, false).ToString());
        }

        private static void Emit(LogType type, string text, string stack)
        {
            if (!unityLogger.logEnabled) return;
            if (WriteToConsole)
            {
                lock (s_Lock)
                {
                    string prefix = type == LogType.Log ? string.Empty : "[" + type + "] ";
                    if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
                        Console.Error.WriteLine(prefix + text + (type == LogType.Exception ? Environment.NewLine + stack : string.Empty));
                    else
                        Console.WriteLine(prefix + text);
                }
            }
            Application.RaiseLog(text, stack, type);
        }
    }


    /// <summary>A log sink.</summary>
    public interface ILogger
    {
        bool logEnabled { get; set; }
    }

    /// <summary>The default logger.</summary>
    public class Logger : ILogger
    {
        public bool logEnabled { get; set; } = true;
    }
}
