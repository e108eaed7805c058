/*
 * Point map object with DataType Coral, whose sprite is read from the current theme's data type
 * icons on every access.
 */
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Pres.Layers;
using UnityEngine;
using GeoJSON.Net.Feature;
using Dorvorio.Startup;

namespace Dorvorio.Pres.MapObjects
{
	public class Coral : GeoJson.Models.AbstractPointMapObject
	{
		public override DataType DataType => DataType.Coral;
		
		public override Sprite Sprite => ApplicationSettings.Theme.UiStyle.DataTypeIcons.Coral;

		public Coral(Feature f, SubLayer layer) : base(f, layer) { }
	}
}
