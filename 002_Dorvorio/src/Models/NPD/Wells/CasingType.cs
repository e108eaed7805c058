/*
 * Casing kinds; NotSet is the first member, so it is the default.
 */
namespace Dorvorio.Models.NPD.Wells
{
    public enum CasingType
    {
        NotSet,
        Conductor,
        Interm,
        OpenHole,
        Liner,
        SurfCond
    }
}
