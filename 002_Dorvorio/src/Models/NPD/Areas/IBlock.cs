/*
 * A polygon object for a block, with its label, quadrant name and block number.
 */
using Dorvorio.Shared.Models.GeoJson.Models;

namespace Dorvorio.Models.NPD.Areas
{
    public interface IBlock : IPolygonObject
    {
        string Label { get; }
        string Quadrant { get; }
        int BlockNumber { get; }
    }

}
