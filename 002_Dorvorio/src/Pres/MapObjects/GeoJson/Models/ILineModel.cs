/*
 * Declares line geometry with a loop flag, and a multi-polygon model that adds two extra line
 * arrays to polygon geometry.
 */
using Dorvorio.Pres.Utils;

namespace Dorvorio.Pres.MapObjects.GeoJson.Models
{
    public interface ILineModel
    {
        bool LoopLine { get; }
        Line[] LineData { get; }
    }

    public interface IMultiplePolygonModel : IPolygonModel, ILineModel
    {
        Line[] GeoP10MeshData { get; }
        Line[] GeoP90MeshData { get; }
    }
}
