/*
 * Chooses whether a polygon is drawn filled, outlined, or both.
 */
namespace Dorvorio.Pres.Factories
{
    public enum PolygonRenderType
    {
        Fill,
        Outline,
        FillAndOutline
    }
}
