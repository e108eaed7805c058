/*
 * Point map object with DataType DeepSeaMineral that draws with the theme's PossibleCoral icon,
 * which is read again on every access.
 */
using Dorvorio.Startup;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Pres.Layers;
using UnityEngine;
using GeoJSON.Net.Feature;

namespace Dorvorio.Pres.MapObjects
{
	public class DeepSeaMineral : GeoJson.Models.AbstractPointMapObject
	{
		public override DataType DataType => DataType.DeepSeaMineral;
		
		public override Sprite Sprite => ApplicationSettings.Theme.UiStyle.DataTypeIcons.PossibleCoral;

		public DeepSeaMineral(Feature f, SubLayer layer) : base(f, layer) { }
	}
}
