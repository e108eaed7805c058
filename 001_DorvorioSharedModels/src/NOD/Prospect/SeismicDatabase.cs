/*
 * Enumerates whether seismic coverage is 2D or 3D, or not set.
 */
namespace Dorvorio.Shared.Models.NOD.Prospect
{
    public enum SeismicDatabase
    {
        TwoDimensional,
        ThreeDimensional,
        NotSet
    }
}
