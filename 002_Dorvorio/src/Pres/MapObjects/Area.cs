/*
 * Wraps a GeoJSON feature as a polygon map object whose DataType is set per instance by the
 * caller, not fixed by the class.
 */
using Dorvorio.Pres.Layers;
using Dorvorio.Shared.Models.Internal.DataManagement;
using GeoJSON.Net.Feature;

namespace Dorvorio.Pres.MapObjects
{
	public class Area : GeoJson.Models.AbstractPolygonMapObject
	{
		public override DataType DataType { get; }

		public Area(Feature f, SubLayer layer, DataType dataType) : base(f, layer)
		{
			DataType = dataType;
		}
	}
}
