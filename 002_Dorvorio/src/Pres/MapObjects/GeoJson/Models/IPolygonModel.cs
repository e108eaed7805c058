/*
 * Extends line geometry with an array of mesh data.
 */
using Dorvorio.Pres.MapObjects.Geometry;
using Dorvorio.Pres.Utils;

namespace Dorvorio.Pres.MapObjects.GeoJson.Models
{
    public interface IPolygonModel : ILineModel
    {
        MeshData[] GeoMeshData { get; }
    }
}
