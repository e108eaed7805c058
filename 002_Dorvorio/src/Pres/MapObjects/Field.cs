using Dorvorio.Pres.Layers;
using Dorvorio.Shared.Models.Internal.DataManagement;
using GeoJSON.Net.Feature;

namespace Dorvorio.Pres.MapObjects
{
	/// <summary>
	/// Polygon map object for a field outline; its DataType is always Field.
	/// </summary>
	public class Field : GeoJson.Models.AbstractPolygonMapObject
	{
		public override DataType DataType { get; } = DataType.Field;

		public Field(Feature f, SubLayer layer) : base(f, layer) { }
	}
}
