/*
 * Routes log calls from Dorvorio code to UnityEngine.Debug, and formats them differently in the
 * Editor and in players. Each public Log, LogWarning or LogError call goes through LogInternal.
 * LogInternal first asks ShouldSuppressLog whether the same call from the same call path came
 * within the last two seconds. Suppressed repeats are only counted, and a count summary is printed
 * when the next one arrives after the window. Outside the Editor, messages get a timestamp and
 * caller class, and errors are also sent to Sentry and kept in a bounded list that GetErrorSummary
 * reads. All state is static and shared by every caller.
 */
using UnityEngine;
using Sentry;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace Dorvorio
{
    /// <summary>
    /// Wraps UnityEngine.Debug for code in Dorvorio. Outside the Editor it adds a timestamp and
    /// caller class, suppresses repeats, and sends errors to Sentry.
    /// </summary>
    public static class Debug
    {
        /// <summary>
        /// Chooses the formatting and dispatch in LogInternal and forms part of the dedup key, so
        /// the same text at two levels is tracked separately.
        /// </summary>
        public enum LogType { Log, LogWarning, LogError }

        /// <summary>
        /// Dedup state for one key. Because it is a struct, a changed copy read from the dictionary
        /// must be stored back to take effect.
        /// </summary>
        private struct LogRecord
        {
            public int Count;
            public DateTime LastOccurrence;
            public string StackTrace;
        }

        /// <summary>
        /// Stays false until Initialize runs, so any call made before then takes the player path
        /// with timestamps, dedup and Sentry.
        /// </summary>
        private static bool _isEditor;
        /// <summary>
        /// Window in seconds, measured from the last logged occurrence of a key. Suppressed repeats
        /// don't move it.
        /// </summary>
        private static readonly float _errorDedupTime = 2f;
        /// <summary>
        /// Keyed by level, message and shortened call path. Entries are never removed, so each
        /// distinct key stays for the life of the process.
        /// </summary>
        private static readonly Dictionary<string, LogRecord> _logRecords = new Dictionary<string, LogRecord>();
        private static readonly Dictionary<string, object> _context = new Dictionary<string, object>();
        /// <summary>
        /// Holds at most 50 player-side error messages, with the oldest dropped first.
        /// </summary>
        private static readonly List<string> _errorSummary = new List<string>();

        [RuntimeInitializeOnLoadMethod]
        static void Initialize()
        {
            _isEditor = Application.isEditor;
        }

        public static void Log(object message, (string key, string value)[] contextPairs = null)
        {
            LogInternal(LogType.Log, message?.ToString(), contextPairs);
        }

        public static void LogWarning(object message, (string key, string value)[] contextPairs = null)
        {
            LogInternal(LogType.LogWarning, message?.ToString(), contextPairs);
        }

        /// <summary>
        /// Unlike in Log and LogWarning, context pairs are params here, so they can be passed
        /// inline. Only the error path reads them.
        /// </summary>
        public static void LogError(object message, params (string key, string value)[] contextPairs)
        {
            LogInternal(LogType.LogError, message?.ToString(), contextPairs);
        }

        public static void SetContext(string key, object value)
        {
            _context[key] = value;
        }

        public static void ClearContext()
        {
            _context.Clear();
        }

        public static string GetErrorSummary()
        {
            return _errorSummary.Count > 0
                ? "Recent Errors:\n" + string.Join("\n", _errorSummary)
                : "No recent errors";
        }

        private static void LogInternal(LogType logType, string message, (string key, string value)[] contextPairs)
        {
            // Null and empty messages become "[NULL]", so they still print and share one dedup
            // key.
            if (string.IsNullOrEmpty(message))
                message = "[NULL]";

            if (ShouldSuppressLog(logType, message))
                return;

            // Outside the Editor, newlines pad the output so each entry stands apart in the log
            // file. The Editor console gets no padding.
            string n = _isEditor ? "" : "\n";
            string timestamp = string.Empty;
            string tag = string.Empty;
            string className = string.Empty;

            if (!_isEditor)
            {
                timestamp= DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                timestamp = $"[{timestamp}]";
                // Frame 2, counted from here, skips LogInternal and the public wrapper, which
                // leaves the code that called Debug.
                className = GetCallingClassName(new StackFrame(2)); // Correctly gets caller's class
                className = $"[{className}]";
            }

            switch (logType)
            {
                case LogType.Log:
                    UnityEngine.Debug.Log($"{timestamp}" + $"{className}" + $"{n} {message}{n}{n}");
                    break;

                case LogType.LogWarning:
                    if (!_isEditor)
                    {
                        tag = "[WARNING]";
                        // Player warnings and errors use three separate Unity calls: a header
                        // line, then the message at its real severity, then a padding line.
                        UnityEngine.Debug.Log($"{timestamp}" + $"{tag}" + $"{className}");
                        UnityEngine.Debug.LogWarning($"{message}");
                        UnityEngine.Debug.Log($"{n}");
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarning($"{timestamp}" + $"{className} {message}");
                    }
                    break;

                case LogType.LogError:
                    if (!_isEditor)
                    {
                        tag = "[ERROR]";
                        UnityEngine.Debug.Log($"{timestamp}" + $"{tag}" + $"{className}");
                        UnityEngine.Debug.LogError($"{message}");
                        UnityEngine.Debug.Log($"{n}");
                        // In players, context pairs reach Sentry as extras instead of being
                        // appended to the message text.
                        SendToSentry(message, contextPairs);
                        TrackForSummary(message);
                    }
                    else
                    {
                        // In the Editor, context pairs are folded into the message text. For
                        // example, the pairs (id, 7) and (mode, fast) give "msg | Context: id: 7,
                        // mode: fast".
                        if (contextPairs != null && contextPairs.Length > 0)
                        {
                            string contextString = string.Join(", ", contextPairs.Select(p => $"{p.key}: {p.value}"));
                            message += $" | Context: {contextString}";
                        }
                        UnityEngine.Debug.LogError($"{timestamp}" + $"{className} {message}");
                    }
                    break;
            }
        }

        private static string GetCallingClassName(StackFrame frame)
        {
            MethodBase currentMethod = frame.GetMethod();
            if (currentMethod == null)
                return "UnknownClass";

            // The loop below skips compiler-generated types, such as lambda closures and iterator
            // classes, so the reported name is a source class where one is found.
            Type declaringType = currentMethod.DeclaringType;

            // Skip up to a valid outer class (ignoring compiler-generated classes and display classes)
            while (declaringType != null &&
                  (declaringType.Name.StartsWith("<>") || declaringType.Name.Contains("c__DisplayClass")))
            {
                frame = new StackFrame(frame.GetFileLineNumber() + 1);
                currentMethod = frame.GetMethod();
                declaringType = currentMethod?.DeclaringType;
            }

            // Falls back to the method name when no declaring type is left.
            return declaringType?.Name ?? currentMethod.Name;
        }

        private static bool ShouldSuppressLog(LogType logType, string message)
        {
            // The Editor never suppresses, so every Editor call is printed.
            if (_isEditor) return false;

            DateTime now = DateTime.UtcNow;
            // Skipping two frames leaves out this method and LogInternal.
            var stackTrace = new StackTrace(2, true);
            string currentStackTrace = SimplifyStackTrace(stackTrace);
            // The key joins level, text and call path, for example "LogError_Save failed_" plus
            // the path. The same text from two different call paths is therefore counted
            // separately.
            string key = $"{logType}_{message}_{currentStackTrace}";

            if (_logRecords.TryGetValue(key, out LogRecord record))
            {
                TimeSpan timeSinceLast = now - record.LastOccurrence;
                // Example: an error is logged at t=0 with count 1. Repeats at t=0.5 and t=1.5 are
                // suppressed, raising the count to 3. At t=2.5 the gap is 2.5 seconds, which is
                // not under 2, so the code falls through to print the summary.
                if (timeSinceLast.TotalSeconds < _errorDedupTime)
                {
                    record.Count++;
                    _logRecords[key] = record;
                    return true;
                }

                // A summary is printed only if at least one repeat was suppressed. After a single
                // earlier occurrence, the record is just reset below.
                if (record.Count > 1)
                {
                    string n = _isEditor ? "" : "\n";
                    string timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    timestamp = $"[{timestamp}]";
                    var callerFrame = new StackFrame(2);
                    var method = callerFrame.GetMethod();
                    string className = GetCallingClassName(callerFrame);
                    className = $"[{className}]";

                    // For example, "[LogError][SomeClass]Save failed (x3 in 2s)", followed by two
                    // newlines.
                    string summaryMessage =
                        $"[{logType}]{className}{message} (x{record.Count} in {_errorDedupTime}s){n}{n}";

                    switch (logType)
                    {
                        case LogType.Log:
                            UnityEngine.Debug.Log(summaryMessage);
                            break;
                        case LogType.LogWarning:
                            UnityEngine.Debug.Log(summaryMessage);
                            break;
                        case LogType.LogError:
                            if (_isEditor)
                                UnityEngine.Debug.LogError(summaryMessage);
                            else
                            {
                                UnityEngine.Debug.Log(summaryMessage);
                                // The summary goes to Sentry as an extra named "Summary", with the
                                // original message as the event text.
                                SendToSentry(message, new (string, string)[] { ("Summary", summaryMessage) });
                            }
                            break;
                        default:
                            UnityEngine.Debug.Log(summaryMessage);
                            break;
                    }
                }
            }

            // A new key or an expired one restarts at count 1 with this call's time, and the call
            // itself is then logged.
            _logRecords[key] = new LogRecord
            {
                Count = 1,
                LastOccurrence = now,
                StackTrace = stackTrace.ToString()
            };

            return false;
        }

        private static string SimplifyStackTrace(StackTrace stackTrace)
        {
            // Takes up to the first three frames, each written as "Type:Method" and joined by "|",
            // for example "A:Run|B:Update|C:Tick".
            return string.Join("|", stackTrace.GetFrames().Take(3).Select(f => f.GetMethod()?.DeclaringType?.Name + ":" + f.GetMethod()?.Name));
        }

        private static void TrackForSummary(string message)
        {
            // Checking the cap before adding keeps the list at no more than 50 entries.
            if (_errorSummary.Count >= 50) _errorSummary.RemoveAt(0);
            _errorSummary.Add(message);
        }

        private static void SendToSentry(string message, (string key, string value)[] contextPairs)
        {
            // Editor errors never reach Sentry, not even through the summary path.
            if (_isEditor) return;

            var sentryEvent = new SentryEvent
            {
                Message = message,
                Level = SentryLevel.Error
            };

            if (contextPairs != null)
            {
                foreach (var pair in contextPairs)
                {
                    sentryEvent.SetExtra(pair.key, pair.value);
                }
            }

            SentrySdk.CaptureEvent(sentryEvent);
        }
    }
}
