/*
 * Wraps a GeoJSON feature as a polygon map object in a sublayer and tags it with the SubArea data
 * type, adding nothing else to its base class.
 */
using GeoJSON.Net.Feature;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MapObjects.GeoJson.Models;
using Dorvorio.Shared.Models.Internal.DataManagement;

namespace Dorvorio.Pres.MapObjects
{
    public class SubArea : AbstractPolygonMapObject
    {
        public override DataType DataType { get; } = DataType.SubArea;

        public SubArea(Feature f, SubLayer layer) : base(f, layer)
        {
            
        }
    }
}
