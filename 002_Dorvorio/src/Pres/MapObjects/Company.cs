/*
 * Point map object for a feature with DataType Company, whose sprite comes from calling Sprite()
 * on that DataType value each time it is read.
 */
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Pres.Layers;
using UnityEngine;
using GeoJSON.Net.Feature;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;

namespace Dorvorio.Pres.MapObjects
{
	public class Company : GeoJson.Models.AbstractPointMapObject
	{
		public override Sprite Sprite => DataType.Company.Sprite();

		public override DataType DataType { get; } = DataType.Company;

		public Company(Feature f, SubLayer layer) : base(f, layer) { }
	}
}
