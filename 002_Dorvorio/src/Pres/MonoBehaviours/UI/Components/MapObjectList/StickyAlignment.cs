/*
 * Enumerates sticky positions: top, following, or bottom; Top is the default.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Components.MapObjectList
{
    public enum StickyAlignment
    {
        Top,
        Follow,
        Bottom
    }
}
