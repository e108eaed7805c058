using System;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MapObjects.Geometry;
using Dorvorio.Shared.Models.Internal.DataManagement;
using GeoJSON.Net.Feature;
using UnityEngine;

namespace Dorvorio.Pres.MapObjects
{
	/// <summary>
	/// Polygon map object for a prospect: its base outline and, loaded from the prospect's cloud
	/// data, the optional P10 and P90 outlines.
	/// </summary>
	public class Prospect : GeoJson.Models.AbstractMultiGeoPolygonMapObject
	{
		/// <summary>Which of a prospect's outlines is meant.</summary>
		public enum PolygonType
		{
			Base,
			P10,
			P90
		}

		public override DataType DataType { get; } = DataType.Prospect;

		/// <summary>
		/// Whether the prospect may have P10/P90 outlines. True until a fetch finds none, so the
		/// map object offers to show (and fetch) them.
		/// </summary>
		public readonly BoolWatchable HasAdditionalGeo = new BoolWatchable(true);

		private bool _isFetching;

		public Prospect(Feature f, SubLayer layer) : base(f, layer) { }

		/// <summary>
		/// Loads the P10 and P90 outlines from the prospect's data, then redraws. HasAdditionalGeo
		/// follows whether either exists. A fetch while one runs is dropped.
		/// </summary>
		public void FetchAdditionalGeometry()
		{
			if (_isFetching)
				return;
			_isFetching = true;
			DataManagerFactory.GetProspectManager().GetNpdProspectRawFromCloud(ContentId, (prospect, success) =>
			{
				_isFetching = false;
				if (!success || prospect == null || !prospect.ContentId.Equals(ContentId))
				{
					Debug.LogError($"Failed loading P10/P90 geometry for prospect {Name}");
					return;
				}
				P10Geo = prospect.P10Polygon == null ? null : LatLonPolygon.FromGeometry(prospect.P10Polygon);
				P90Geo = prospect.P90Polygon == null ? null : LatLonPolygon.FromGeometry(prospect.P90Polygon);
				HasAdditionalGeo.Value = GeoP10MeshData != null || GeoP90MeshData != null;
				OnGeometryUpdated?.Invoke();
			});
		}

		/// <summary>
		/// Replaces the P10 or P90 outline (Base replaces the main outline) and redraws.
		/// </summary>
		public void UpdateP10P90Geometry(LatLonPolygon[] polygons, PolygonType type)
		{
			switch (type)
			{
				case PolygonType.P10:
					P10Geo = polygons;
					break;
				case PolygonType.P90:
					P90Geo = polygons;
					break;
				default:
					UpdateGeometry(LatLonPolygon.ToMultiPolygon(polygons));
					return;
			}
			HasAdditionalGeo.Value = GeoP10MeshData != null || GeoP90MeshData != null;
			OnGeometryUpdated?.Invoke();
		}

		/// <summary>
		/// A new base outline leaves the P10/P90 outlines as they are.
		/// </summary>
		protected override void HandleGeometryUpdated()
		{
		}
	}
}
