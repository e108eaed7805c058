/*
 * Polygon map object built from a GeoJSON feature and sublayer, with DataType always Baa.
 */
using Dorvorio.Pres.Layers;
using Dorvorio.Shared.Models.Internal.DataManagement;
using GeoJSON.Net.Feature;

namespace Dorvorio.Pres.MapObjects
{
	public class Baa : GeoJson.Models.AbstractPolygonMapObject
	{
		public override DataType DataType { get; } = DataType.Baa;

		public Baa(Feature f, SubLayer layer) : base(f, layer) { }
	}
}
