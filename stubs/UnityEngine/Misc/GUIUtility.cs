// Stand-in for UnityEngine.GUIUtility (the Unity engine), written from this project's calls.
namespace UnityEngine
{
    /// <summary>Immediate-mode GUI helpers; here only the system clipboard.</summary>
    public static class GUIUtility
    {
        /// <summary>The text on the clipboard (kept in memory, no system clipboard here).</summary>
        public static string systemCopyBuffer { get; set; } = string.Empty;
    }
}
