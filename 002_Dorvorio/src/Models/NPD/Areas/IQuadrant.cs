/*
 * A polygon object for a quadrant that holds its label and a list of its blocks.
 */
using System.Collections.Generic;
using Dorvorio.Shared.Models.GeoJson.Models;

namespace Dorvorio.Models.NPD.Areas
{
    public interface IQuadrant : IPolygonObject
    {
        string Label { get; }
        List<IBlock> Blocks { get; }
    }

}
