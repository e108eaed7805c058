using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.IO.utils;
using Dorvorio.Pres.Utils;
using GeoJSON.Net.Feature;
using GeoJSON.Net.Geometry;
using Mapbox.Utils;
using UnityEngine;

namespace Dorvorio.Pres
{
    /// <summary>
    /// Geographic extent of a feature's geometry. The world values are worked out on each read from
    /// the current map, so they follow pans and zooms.
    /// </summary>
    public class BoundingBox
    {
        private readonly double _minLat;
        private readonly double _maxLat;
        private readonly double _minLon;
        private readonly double _maxLon;

        /// <summary>
        /// A feature without geometry or coordinates gives an empty box at (0, 0).
        /// </summary>
        public BoundingBox(Feature feature) : this(feature?.Geometry)
        {
        }

        public BoundingBox(IGeometryObject geometry)
        {
            var coordinates = geometry == null
                ? new LatLonCoordinate[0]
                : GeoJsonUtils.GetCoordinates(geometry).ToArray();

            if (coordinates.Length == 0) return;

            _minLat = coordinates.Min(c => c.Latitude);
            _maxLat = coordinates.Max(c => c.Latitude);
            _minLon = coordinates.Min(c => c.Longitude);
            _maxLon = coordinates.Max(c => c.Longitude);
        }

        /// <summary>
        /// Centre of the box in latitude and longitude.
        /// </summary>
        public LatLonCoordinate LatLonCoordinate =>
            new LatLonCoordinate((_minLat + _maxLat) / 2, (_minLon + _maxLon) / 2);

        /// <summary>
        /// The box in world space, with world x and z as the rect's x and y.
        /// </summary>
        public Rect BoundsWorld
        {
            get
            {
                var a = MapManager.Instance.GeoToWorldPosition(new Vector2d(_minLat, _minLon));
                var b = MapManager.Instance.GeoToWorldPosition(new Vector2d(_maxLat, _maxLon));
                return Rect.MinMaxRect(Mathf.Min(a.x, b.x), Mathf.Min(a.z, b.z), Mathf.Max(a.x, b.x), Mathf.Max(a.z, b.z));
            }
        }

        /// <summary>
        /// World position of the centre.
        /// </summary>
        public Vector3 CenterWorld => MapManager.Instance.GeoToWorldPosition(LatLonCoordinate.ToVector2D());

        /// <summary>
        /// True when the world position (x and z as a 2D point) lies in the box, edges included.
        /// </summary>
        public bool ContainsWorld(Vector2 worldPosition)
        {
            var bounds = BoundsWorld;
            return worldPosition.x >= bounds.xMin && worldPosition.x <= bounds.xMax &&
                   worldPosition.y >= bounds.yMin && worldPosition.y <= bounds.yMax;
        }
    }
}
