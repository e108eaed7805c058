using System.Collections.Generic;
using System.Linq;
using Dorvorio.Pres.Utils;
using GeoJSON.Net.Geometry;
using Mapbox.Utils;
using UnityEngine;
using Vector2 = UnityEngine.Vector2;

namespace Dorvorio.Pres.MapObjects.Geometry
{
    /// <summary>
    /// Polygon of geographic points stored as Vector2d with x = longitude and y = latitude: an outer
    /// ring and its holes, each ring as read from the geometry.
    /// </summary>
    public class LatLonPolygon
    {
        private readonly Vector2d[] _vertices;

        public IEnumerable<Vector2d> Vertices => _vertices;

        public List<Vector2d[]> Holes { get; }

        public LatLonPolygon(IEnumerable<Vector2d> vertices, IEnumerable<IEnumerable<Vector2d>> holes = null)
        {
            _vertices = vertices.ToArray();
            Holes = holes?.Select(h => h.ToArray()).ToList() ?? new List<Vector2d[]>();
        }

        /// <summary>
        /// The first ring is the outer ring, the others are holes. GeoJSON positions map to
        /// x = Longitude, y = Latitude.
        /// </summary>
        public LatLonPolygon(Polygon polygon)
        {
            var rings = polygon.Coordinates.Select(ToVertices).ToList();
            _vertices = rings.Count > 0 ? rings[0] : new Vector2d[0];
            Holes = rings.Skip(1).ToList();
        }

        private static Vector2d[] ToVertices(LineString ring)
        {
            return ring.Coordinates.Select(p => new Vector2d(p.Longitude, p.Latitude)).ToArray();
        }

        /// <summary>
        /// Box around the outer ring, in (longitude, latitude), narrowed to float.
        /// </summary>
        public Rect GetBoundingBox()
        {
            return RectExtensions.CreateFrom(_vertices.Select(v => new Vector2((float)v.x, (float)v.y)));
        }

        /// <summary>
        /// One polygon for a Polygon, one per part for a MultiPolygon. Other geometry types throw
        /// NotSupportedException.
        /// </summary>
        public static LatLonPolygon[] FromGeometry(IGeometryObject geometry)
        {
            switch (geometry.Type)
            {
                case GeoJSON.Net.GeoJSONObjectType.Polygon:
                    return new[] { new LatLonPolygon((Polygon)geometry) };

                case GeoJSON.Net.GeoJSONObjectType.MultiPolygon:
                    return ((MultiPolygon)geometry).Coordinates.Select(p => new LatLonPolygon(p)).ToArray();

                default:
                    throw new System.NotSupportedException($"Unsupported geometry type {geometry.Type}");
            }
        }

        /// <summary>
        /// Position takes latitude first, so a vertex (x 10.5, y 60.2) becomes Position(60.2, 10.5).
        /// Null or empty input gives an empty MultiPolygon.
        /// </summary>
        public static MultiPolygon ToMultiPolygon(LatLonPolygon[] polygons)
        {
            if (polygons == null || polygons.Length == 0)
            {
                return new MultiPolygon(Enumerable.Empty<Polygon>());
            }

            return new MultiPolygon(polygons.Select(p => new Polygon(
                new[] { ToLineString(p._vertices) }.Concat(p.Holes.Select(ToLineString)))));
        }

        private static LineString ToLineString(IEnumerable<Vector2d> ring)
        {
            return new LineString(ring.Select(v => new Position(v.y, v.x)));
        }
    }
}
