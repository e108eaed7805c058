/*
 * Polygon map object built from a GeoJSON feature and sublayer, with DataType always
 * ConcessionArea.
 */
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Pres.Layers;
using GeoJSON.Net.Feature;

namespace Dorvorio.Pres.MapObjects
{
	public class ConcessionArea : GeoJson.Models.AbstractPolygonMapObject
	{
		public override DataType DataType { get; } = DataType.ConcessionArea;

		public ConcessionArea(Feature f, SubLayer layer) : base(f, layer) { }
	}
}
