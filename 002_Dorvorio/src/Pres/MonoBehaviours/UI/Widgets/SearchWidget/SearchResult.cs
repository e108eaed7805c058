/*
 * Holds search hits as a label, a data type and a world-space rectangle. It also turns geometry or
 * geographic bounds into such rectangles through MapManager's geo-to-world projection.
 */
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.IO.utils;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Mapbox.Utils;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Widgets.SearchWidget
{
    public class SearchResult
    {
        public string Label { get; }
        public DataType Type { get; }
        public Rect Coordinate { get; }

        public SearchResult(string label, DataType type, Rect coordinate)
        {
            Label = label;
            Type = type;
            Coordinate = coordinate;
        }
    }

    public static class SearchUtils
    {
        /// <summary>
        /// Matching is exact and case-sensitive on the geometry type name; any other string, or
        /// null, returns 0.
        /// </summary>
        public static float GetEstimatedSize(string source)
        {
            switch (source)
            {
                case "LineString":
                    return 5f;
                case "Point":
                    return 0.6f;
                case "Polygon":
                    return 3f;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Takes the min and max longitude and latitude over all coordinates and projects the
        /// south-west and north-east corners. It then builds the rect from their world x and z. An
        /// empty coordinate sequence makes Min throw InvalidOperationException.
        /// </summary>
        public static Rect BoundsAround(GeoJSON.Net.Geometry.IGeometryObject points)
        {
            System.Collections.Generic.IEnumerable<LatLonCoordinate> coordinates = points.GetCoordinates();
            double minLng = coordinates.Min(p => p.Longitude);
            double maxLng = coordinates.Max(p => p.Longitude);
            double minLat = coordinates.Min(p => p.Latitude);
            double maxLat = coordinates.Max(p => p.Latitude);

            // Vector2d is built latitude first, then longitude.
            Vector3 botLeft = MapManager.Instance.GeoToWorldPosition(new Vector2d(minLat, minLng));
            Vector3 topRight = MapManager.Instance.GeoToWorldPosition(new Vector2d(maxLat, maxLng));

            return Rect.MinMaxRect(botLeft.x, botLeft.z, topRight.x, topRight.z);
        }

        public static Rect BoundsAround(Vector2dBounds points)
        {
            // Same projection as above, with south/west and north/east taken straight from the
            // bounds.
            Vector3 botLeft = MapManager.Instance.GeoToWorldPosition(new Vector2d(points.South, points.West));
            Vector3 topRight = MapManager.Instance.GeoToWorldPosition(new Vector2d(points.North, points.East));

            return Rect.MinMaxRect(botLeft.x, botLeft.z, topRight.x, topRight.z);
        }
    }
}
