using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Dorvorio.Pres.Utils.WebGlUtils
{
    /// <summary>
    /// Helpers whose behaviour differs in the browser build: links are opened from the click
    /// itself (browsers block pop-ups opened later), and memory is reported for debugging.
    /// </summary>
    public static class WebGlExtensions
    {
        private static readonly ConditionalWeakTable<Button, UnityAction> UrlListeners = new ConditionalWeakTable<Button, UnityAction>();

        /// <summary>
        /// Makes a click on the button open the url. A url set earlier through this method is
        /// replaced; the button's other listeners stay.
        /// </summary>
        public static void OpenURLOnClick(this Button button, string url)
        {
            if (button == null) return;

            if (UrlListeners.TryGetValue(button, out var previous))
            {
                button.onClick.RemoveListener(previous);
                UrlListeners.Remove(button);
            }

            if (string.IsNullOrEmpty(url)) return;

            UnityAction open = () => Application.OpenURL(url);
            button.onClick.AddListener(open);
            UrlListeners.Add(button, open);
        }

        /// <summary>
        /// Managed heap size and the process's working set, one per line.
        /// </summary>
        public static string GetMemoryLog()
        {
            var managed = GC.GetTotalMemory(false) / (1024f * 1024f);
            var workingSet = Environment.WorkingSet / (1024f * 1024f);
            return $"Managed heap: {managed:0.0} MB\nWorking set: {workingSet:0.0} MB";
        }
    }
}
