/*
 * Line map object with DataType FaultsBoundary whose LoopLine returns false and whose dependency
 * check does nothing.
 */
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Pres.Layers;
using GeoJSON.Net.Feature;

namespace Dorvorio.Pres.MapObjects
{
	public class FaultBoundary : GeoJson.Models.AbstractLineMapObject
	{
		public override bool LoopLine { get { return false; } }

		public override DataType DataType { get; } = DataType.FaultsBoundary;

		public FaultBoundary(Feature faultBoundary, SubLayer layer) : base(faultBoundary, layer) { }

		protected override void CheckDependencies() { }
	}
}
