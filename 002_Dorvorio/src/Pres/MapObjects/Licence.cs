using Dorvorio.Pres.Layers;
using Dorvorio.Shared.Models.Internal.DataManagement;
using GeoJSON.Net.Feature;

namespace Dorvorio.Pres.MapObjects
{
	/// <summary>
	/// Polygon map object for a production licence area; its DataType is always Licence.
	/// </summary>
	public class Licence : GeoJson.Models.AbstractPolygonMapObject
	{
		public override DataType DataType { get; } = DataType.Licence;

		public Licence(Feature f, SubLayer layer) : base(f, layer) { }
	}
}
