using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.Utils
{
    /// <summary>
    /// Helpers for the selected state of selectables.
    /// </summary>
    public static class SelectableExtensions
    {
        /// <summary>
        /// Clears the event system's selection if it is one of the given selectables, so none of
        /// them stays shown as selected. Does nothing without an event system.
        /// </summary>
        public static void TryDeselect(this IEnumerable<Selectable> selectables)
        {
            var eventSystem = EventSystem.current;
            if (eventSystem == null || selectables == null) return;
            var selected = eventSystem.currentSelectedGameObject;
            if (selected == null) return;
            foreach (var selectable in selectables)
            {
                if (selectable != null && selectable.gameObject == selected)
                {
                    eventSystem.SetSelectedGameObject(null);
                    return;
                }
            }
        }
    }
}
