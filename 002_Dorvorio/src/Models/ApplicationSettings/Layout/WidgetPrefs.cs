using UnityEngine;

namespace Dorvorio.Models.ApplicationSettings.Layout
{
    /// <summary>
    /// A widget's saved state (see IWidgetPrefs).
    /// </summary>
    public class WidgetPrefs : IWidgetPrefs
    {
        public bool Open { get; }
        public bool Locked { get; }
        public Vector2 Position { get; }

        /// <summary>
        /// show: open; dockAtBottom: locked in place; normalizedPos: anchor in the parent, 0..1.
        /// </summary>
        public WidgetPrefs(bool show, bool dockAtBottom, Vector2 normalizedPos)
        {
            Open = show;
            Locked = dockAtBottom;
            Position = normalizedPos;
        }

        /// <summary>Copies any prefs; a null source gives closed, unlocked prefs at the origin.</summary>
        public WidgetPrefs(IWidgetPrefs source)
            : this(source?.Open ?? false, source?.Locked ?? false, source?.Position ?? Vector2.zero)
        {
        }
    }
}
