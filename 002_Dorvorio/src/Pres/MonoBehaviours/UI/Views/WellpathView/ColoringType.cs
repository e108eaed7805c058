/*
 * Wellpath view colouring: none, on edges, or as fill.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView
{
    public enum ColoringType
    {
        None,
        Edge,
        Fill,
    }
}
