/*
 * Range placement: to the side or centred; Side is the default.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs
{
    public enum RangeAlignment
    {
        Side,
        Center
    }
}
