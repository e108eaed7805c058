/*
 * Wraps a polyline of geographic coordinates and converts it to and from GeoJSON line geometries
 * and to single-precision Unity vectors. Points are held as double-precision values with longitude
 * in x and latitude in y. FromGeometry is the way in from GeoJSON and ToMultiLineString the way
 * out, and both keep the same longitude/latitude order, so a line survives a round trip.
 */
using System.Collections.Generic;
using System.Linq;
using GeoJSON.Net.Geometry;
using Dorvorio.Pres.Utils;
using Mapbox.Utils;
using UnityEngine;
using Vector2 = UnityEngine.Vector2;


namespace Dorvorio.Pres.MapObjects.Geometry
{
    public class LatLonLine
    {
        /// <summary>
        /// Copied into an array once at construction, so later changes to the source enumerable do
        /// not affect the line.
        /// </summary>
        private readonly Vector2d[] _points;

        public IEnumerable<Vector2d> Vertices => _points;

        public LatLonLine(IEnumerable<Vector2d> vertices)
        {
            _points = vertices.ToArray();
        }

        public LatLonLine(IEnumerable<IPosition> vertices)
        {
            // GeoJSON positions are mapped to x = longitude and y = latitude, the same layout the
            // other constructor expects.
            _points = vertices
                .Select(x => new Vector2d(x.Longitude, x.Latitude))
                .ToArray();
        }

        public Rect GetBoundingBox()
        {
            // Narrowing to float keeps only about seven significant digits, so the box is
            // approximate.
            return RectExtensions.CreateFrom(_points
                .Select(v => new Vector2((float) v.x, (float) v.y)));
        }

        public IEnumerable<Vector2> ToVector2s()
        {
            return _points.Select(x => new Vector2((float) x.x, (float) x.y));
        }

        public Vector2[] ToUtm(float scaleFactor)
        {
            // Projects through the LatLonToUtm extension with the "ED50" datum name and the
            // caller's scale factor.
            return ToVector2s().LatLonToUtm(scaleFactor, "ED50").ToArray();
        }

        public static LatLonLine[] FromGeometry(IGeometryObject geometry)
        {
            switch (geometry.Type)
            {
                case GeoJSON.Net.GeoJSONObjectType.LineString:
                    var lineString = geometry as LineString;
                    // A single LineString still yields a one-element array, so callers can treat
                    // both geometry kinds the same way.
                    return new [] { new LatLonLine(lineString.Coordinates) };

                case GeoJSON.Net.GeoJSONObjectType.MultiLineString:
                    var multiLineString = geometry as MultiLineString;

                    if (multiLineString.Coordinates.Count == 0)
                    {
                        return System.Array.Empty<LatLonLine>();
                    }
                    return multiLineString.Coordinates
                        .Select(ls => new LatLonLine(ls.Coordinates))
                        .ToArray();

                default:
                    // Any other geometry kind, such as Point or Polygon, is rejected.
                    throw new System.NotSupportedException($"Unsupported geometry type {geometry.Type}");
            }
        }

        public static MultiLineString ToMultiLineString(LatLonLine[] latLonLines)
        {
            if (latLonLines == null || latLonLines.Length == 0)
            {
                return new MultiLineString(Enumerable.Empty<LineString>());
            }

            // Position takes latitude first, so p.y comes before p.x. A null or empty input
            // returns an empty MultiLineString rather than null.
            return new MultiLineString(latLonLines.Select(l => new LineString(l.Vertices.Select(p => new Position(p.y, p.x)))));
        }
    }
}
