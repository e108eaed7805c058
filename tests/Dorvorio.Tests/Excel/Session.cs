using Dorvorio.Core.Managers.AppManagers;
using UnityEngine;

namespace Dorvorio.Tests.Excel
{
    /// <summary>
    /// SessionManager is built once per process with the API base URL of that moment; tests that
    /// need it drop the one there is, so the next use builds it anew (with the current URL).
    /// </summary>
    internal static class Session
    {
        public static void Renew()
        {
            if (GameObject.Find("Managers") == null)
            {
                new GameObject("Managers");
            }

            var existing = Object.FindObjectOfType<SessionManager>();
            if (existing)
            {
                Object.DestroyImmediate(existing.gameObject);
            }
        }
    }
}
