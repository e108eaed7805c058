// Stand-in for BestHTTP (the Unity HTTP client, v2 API), written from this project's calls.
using UnityEngine;

namespace BestHTTP
{
    /// <summary>
    /// The hidden object whose Update runs <see cref="HTTPManager.OnUpdate"/> each frame, so
    /// request callbacks run on the engine's frame loop (main thread).
    /// </summary>
    public sealed class HTTPUpdateDelegator : MonoBehaviour
    {
        private static HTTPUpdateDelegator _instance;

        /// <summary>Creates the delegator once (on the main thread, when the first request is sent).</summary>
        public static void CheckInstance()
        {
            if (_instance)
            {
                return;
            }

            var go = new GameObject("HTTP Update Delegator");
            go.hideFlags = HideFlags.HideAndDontSave;
            Object.DontDestroyOnLoad(go);
            _instance = go.AddComponent<HTTPUpdateDelegator>();
        }

        private void Update()
        {
            HTTPManager.OnUpdate();
        }
    }
}
