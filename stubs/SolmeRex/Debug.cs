// Stand-in for the SolmeRex Unity framework (SolmeRex.Unity.Framework.Core.Diagnostics), written from this project's calls.
namespace SolmeRex.Unity.Framework.Core.Diagnostics
{
    /// <summary>Logging front end; hands each message on to the engine's Debug log.</summary>
    public static class Debug
    {
        /// <summary>Logs a warning.</summary>
        public static void LogWarning(object message)
        {
            UnityEngine.Debug.LogWarning(message);
        }

        /// <summary>Logs an error.</summary>
        public static void LogError(object message)
        {
            UnityEngine.Debug.LogError(message);
        }
    }
}
