/*
 * Wraps a GeoJSON feature as a polygon map object in a sublayer, tagged with the SurveyArea data
 * type and nothing more.
 */
using GeoJSON.Net.Feature;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MapObjects.GeoJson.Models;
using Dorvorio.Shared.Models.Internal.DataManagement;

namespace Dorvorio.Pres.MapObjects
{
    public class SurveyArea : AbstractPolygonMapObject
    {
        public override DataType DataType => DataType.SurveyArea;

        public SurveyArea(Feature f, SubLayer layer) : base(f, layer) { }
    }
}
