/*
 * Polygon map object built from a GeoJSON feature and its sublayer, with DataType always Block.
 */
using Dorvorio.Pres.Layers;
using Dorvorio.Shared.Models.Internal.DataManagement;
using GeoJSON.Net.Feature;

namespace Dorvorio.Pres.MapObjects
{
	public class Block : GeoJson.Models.AbstractPolygonMapObject
	{
		public override DataType DataType { get; } = DataType.Block;

		public Block(Feature f, SubLayer layer) : base(f, layer) { }
	}
}
