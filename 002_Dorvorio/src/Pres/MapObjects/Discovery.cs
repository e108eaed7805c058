/*
 * Polygon map object that reads a field name and hydrocarbon type from the feature when built and
 * keeps Depth at zero. The nested Properties class pairs key strings with static readers that pull
 * those values from any Feature. The object stays subscribed to the licence manager's field-data
 * event until OnDestroying detaches it.
 */
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Core.Managers;
using Dorvorio.IO.utils;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.Utils;
using JetBrains.Annotations;
using GeoJSON.Net.Feature;
namespace Dorvorio.Pres.MapObjects
{
	public class Discovery : GeoJson.Models.AbstractPolygonMapObject
	{
		public string FieldName { get; }
		[CanBeNull] public Field Field { get; private set; }
		public override DataType DataType { get; } = DataType.Discovery;
		public float Depth { get; }
		public string HcType { get; }

		public static class Properties
		{
			public static class Keys
			{
				public static readonly string Name = "Name";
				public static readonly string DiscoveryWellbore = "Wellbore";
				public static readonly string FieldName = "FieldName";
				public static readonly string HydrocarbonType = "HcType";
			}

      
			/// <summary>
			/// These readers index Properties directly, so a missing key throws instead of giving a
			/// default, and a null value throws on ToString.
			/// </summary>
			public static string Name(Feature feature)
				=> feature.Properties[Keys.Name].ToString();
      
			public static string DiscoveryWellbore(Feature feature)
				=> feature.Properties[Keys.DiscoveryWellbore].ToString();
      
			public static string FieldName(Feature feature)
				=> feature.Properties[Keys.FieldName].ToString();
      
			public static string HydrocarbonType(Feature feature)
				=> feature.Properties[Keys.HydrocarbonType].ToString();
    }

		public Discovery(Feature discovery, SubLayer layer)
		: base(discovery, layer)
		{
			FieldName = discovery.GetPropertyIfExists("FieldName", "N/A");
			HcType = discovery.TryGetPropertyWithName("HcType");
			Depth = 0;
            
			// RefreshOptions runs again whenever licence field data finishes loading, until this
			// object is disposed.
			DataManagerFactory.GetJallatorLicenceManager().OnFieldDataLoaded += RefreshOptions;
			// Without this removal the manager's event would keep a reference to this object and
			// keep calling RefreshOptions after it is destroyed.
			OnDestroying += () => DataManagerFactory.GetJallatorLicenceManager().OnFieldDataLoaded -= RefreshOptions;
		}

		protected override void CheckDependencies()
		{
		}
	}
}
