/*
 * Wraps a GeoJSON feature and its sublayer as a polygon map object whose DataType is always
 * ApaArea.
 */
using Dorvorio.Pres.Layers;
using Dorvorio.Shared.Models.Internal.DataManagement;
using GeoJSON.Net.Feature;

namespace Dorvorio.Pres.MapObjects
{
	public class ApaArea : GeoJson.Models.AbstractPolygonMapObject
	{
		public override DataType DataType { get; } = DataType.ApaArea;

		public ApaArea(Feature f, SubLayer layer) : base(f, layer) { }
	}
}
