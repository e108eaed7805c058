using UnityEngine;

namespace Dorvorio.Models.ApplicationSettings.Layout
{
    /// <summary>
    /// The saved state of one widget: open or not, locked or not, and where it sits (the
    /// normalized anchor in its parent, 0..1 on each axis).
    /// </summary>
    public interface IWidgetPrefs
    {
        bool Open { get; }
        bool Locked { get; }
        Vector2 Position { get; }
    }
}
