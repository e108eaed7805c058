/*
 * Wraps a Point, built from an existing Point, from latitude and longitude with optional altitude,
 * or from nested coordinate arrays.
 */
using System.Collections.Generic;
using GeoJSON.Net;
using GeoJSON.Net.Geometry;

namespace Dorvorio.Shared.Models.GeoJson.Models
{
    public class PointObject : BaseGeoJsonObject
    {
        public override sealed GeoJSONObject Geometry { get; set; }
        public override GeoJSONObjectType Type => GeoJSONObjectType.Point;

        public Point GetPoint()
        {
            // The cast fails if Geometry has been set through the public setter to something other
            // than a Point.
            return (Point)Geometry;
        }
        public PointObject(Point geometry)
        {
            Geometry = geometry;
        }

        public PointObject(double lat, double lon)
        {
            IPosition pos = new Position(lat: lat, lon: lon, altitude: null);
            Geometry = new Point(pos);
        }

        public PointObject(double lat, double lon, double altitude)
        {
            IPosition pos = new Position(lat: lat, lon: lon, altitude: altitude);
            Geometry = new Point(pos);
        }

        public PointObject(IList<double[][]> points)
        {
            // ParsePoint reads only the first entry, taking the latitude from [1][0] and the
            // longitude from [0][0]; later entries are ignored.
            Geometry = GeoJsonParsingUtils.ParsePoint(points);
        }
    }
}
