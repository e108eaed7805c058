// Stand-in for SolmeRex.Unity.Framework (Unity helper framework: diagnostics), written from this project's calls.
namespace SolmeRex.Unity.Framework.Core.Diagnostics
{
    /// <summary>
    /// The framework's logger; writes through Unity's Debug.
    /// </summary>
    public static class Debug
    {
        /// <summary>Logs a warning.</summary>
        public static void LogWarning(object message) => UnityEngine.Debug.LogWarning(message);

        /// <summary>Logs an error.</summary>
        public static void LogError(object message) => UnityEngine.Debug.LogError(message);
    }
}
