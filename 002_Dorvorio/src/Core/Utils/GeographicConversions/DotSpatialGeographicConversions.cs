/*
 * Reprojects between geographic coordinates in the ED50 or WGS84 datum and UTM, using DotSpatial
 * EPSG projections. The geographic projection, datum name and current UTM projection are static,
 * so every instance shares them. CreateWithDatum reuses the shared instance while the datum
 * matches; when the datum changes, it builds a new one and replaces those statics. The
 * lat/lon-to-UTM methods pick each point's zone with GetUtmZone and build the UTM projection from
 * the code prefix plus the zone, while the UTM-to-lat/lon methods take one zone for all points.
 * Points travel as interleaved x,y buffers that Reproject.ReprojectPoints rewrites in place, and
 * UTM results store easting in Latitude and northing in Longitude.
 */
using DotSpatial.Projections;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Utils.Collections;
using GeoJSON.Net.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dorvorio.Core.Utils.GeographicConversions
{
    public class DotSpatialGeographicConversions : ICoordinateConverter
    {
        /// <summary>
        /// Web Mercator projection
        /// </summary>
        private const int EPSG_WEBMERCATOR_CODE = 3857;
        /// <summary>
        /// EPSG code of geographic ED50; also the fixed target of EpsgCodeToLatLon.
        /// </summary>
        private const int EPGS_ED50_CODE = 4230;
        private const int EPGS_WGS84_CODE = 4326; //for WGS84 / EPSG:4326
        /// <summary>
        /// Prefix joined with the zone digits to form a UTM EPSG code. For example, zone 32 gives
        /// 23032.
        /// </summary>
        private string EpgsUtmAuthCode = "230";
        /// <summary>
        /// Static, so it reflects the datum of the last constructor call that recognized its name,
        /// not the datum of a particular instance.
        /// </summary>
        private static string _currentDatum = string.Empty;
        private static ProjectionInfo _srcLatLon;
        /// <summary>
        /// Overwritten by each conversion call. After LatLonToUtm it holds the projection for the
        /// zone of the last point converted.
        /// </summary>
        private static ProjectionInfo _srcUtm;
        private static DotSpatialGeographicConversions _conversions;
        public static readonly string[] SupportedDatum =
        {
            "ED50",
            "WGS84"
        };

        /// <summary>
        /// Upper-cases the name, so "wgs84" works. A name outside SupportedDatum matches no case
        /// and leaves _srcLatLon and _currentDatum as they were.
        /// </summary>
        private DotSpatialGeographicConversions(string datum)
        {
            datum = datum.ToUpper();
            switch (datum)
            {
                case "ED50":
                    _srcLatLon = ProjectionInfo.FromEpsgCode(EPGS_ED50_CODE);
                    _currentDatum = datum;
                    break;
                case "WGS84":
                    _srcLatLon = ProjectionInfo.FromEpsgCode(EPGS_WGS84_CODE);
                    _currentDatum = datum;
                    break;
            }
        }

        public static DotSpatialGeographicConversions CreateWithDatum(string datum)
        {
            if (_conversions == null)
            {
                _conversions = new DotSpatialGeographicConversions(datum);
            }
            // Rebuilds when the requested datum differs by more than letter case. Since the
            // projection is static, this also changes it for anyone still holding the old
            // instance.
            if (!_conversions.CurrentDatum.Equals(datum.ToUpper()))
            {
                _conversions = new DotSpatialGeographicConversions(datum);
            }
            return _conversions;
        }

        public string CurrentDatum
        {
            get { return _currentDatum; }
        }

        /// <summary>
        /// Converts global coordinates to local.
        /// </summary>
        /// <param name="latLongArray">latLongArray[0]-is an array with longitude values
        /// latLongArray[1]-is an array with latitude values</param>
        /// <returns>the same type of the input structure, with coordinates converted to UTM (Easting and Northing)
        /// utm[0]-is an array with Easting values utm[1]-is an array with Northing values</returns>
        public double[][] LatLonToUtm(double[][] latLongArray)
        {
            int n = latLongArray[0].Length;
            var x = new double[n];
            var y = new double[n];
            var z = new double[n];
            // -1 matches no zone, so the first point always builds a projection. Later points
            // rebuild it only when their zone differs from the previous point's.
            int zonePrev = -1;

            for (var i = 0; i < n; i++)
            {
                //conversion to local coordinates
                double lat = latLongArray[1][i];
                double lon = latLongArray[0][i];

                int zone = GetUtmZone(lat, lon);
                if (zone != zonePrev)
                {
                    zonePrev = zone;
                    string zoneStr = zonePrev.ToString();
                    _srcUtm = ProjectionInfo.FromEpsgCode(Convert.ToInt32(EpgsUtmAuthCode + zoneStr));
                }

                // DotSpatial takes x before y, so longitude goes first. The one-point call
                // rewrites temp1 in place with easting and northing, using z[0] as zero height.
                double[] temp1 = { latLongArray[0][i], latLongArray[1][i] };
                Reproject.ReprojectPoints(temp1, z, _srcLatLon, _srcUtm, 0, 1);
                x[i] = temp1[0];
                y[i] = temp1[1];
            }
            return new[] { x, y };
        }

        /// <summary>
        /// Converts global coordinate to local.
        /// </summary>
        /// <param name="point">latLongPoint position</param>
        /// <returns>the same type of the input structure, with coordinates converted to local (Easting and Northing)</returns>
        public IPosition LatLonToUtm(IPosition point)
        {
            var points = new IPosition[]
            {
                point
            };

            return LatLonToUtm(points)[0];
        }

        public IPosition LatLonToUtm(double latitude, double longitude)
        {
            var point = new Position(latitude, longitude);
            return LatLonToUtm(point);
        }

        /// <summary>
        /// Converts global coordinates to local.
        /// </summary>
        /// <param name="points">positions with latitude, longitude and optional altitude</param>
        /// <returns>positions converted to UTM (Easting, Northing and altitude)</returns>
        public IPosition[] LatLonToUtm(IPosition[] points)
        {
            // Uses the same per-point zone caching as the array overload above. A missing altitude
            // is treated as 0 and passed through the projection as the z value.
            var xYz = new IPosition[points.Length];
            int zonePrev = -1;
            for (var i = 0; i < xYz.Length; i++)
            {
                IPosition point = points[i];
                int zone = GetUtmZone(point.Latitude, point.Longitude);
                if (zone != zonePrev)
                {
                    zonePrev = zone;
                    string zoneStr = zonePrev.ToString();
                    _srcUtm = ProjectionInfo.FromEpsgCode(Convert.ToInt32(EpgsUtmAuthCode + zoneStr));
                }

                double[] temp1 = { point.Longitude, point.Latitude };
                double altitude = point.Altitude.GetValueOrDefault();

                double[] temp2 = { altitude };

                Reproject.ReprojectPoints(temp1, temp2, _srcLatLon, _srcUtm, 0, 1);
                xYz[i] = new Position(temp1[0], temp1[1], temp2[0]);

            }

            return xYz;
        }

        public IPosition UtmToLatLon(double utmX, double utmY, int zone)
        {
            double[] tempX = { utmX };
            double[] tempY = { utmY };
            return UtmToLatLon(tempX, tempY, zone)[0];
        }

        public IPosition[] UtmToLatLon(double[] utmX, double[] utmY, int zone)
        {
            // Every point is treated as being in this zone, with X values as eastings and Y values
            // as northings.
            _srcUtm = ProjectionInfo.FromEpsgCode(Convert.ToInt32(EpgsUtmAuthCode + zone.ToString()));
            var n = utmX.Length;
            // Interleaves the inputs into x,y pairs. For example, X {500000, 510000} and Y {6.0e6,
            // 6.1e6} give {500000, 6.0e6, 510000, 6.1e6}. After reprojection, each pair is
            // longitude, latitude.
            var temp1 = ToCombinedXy(utmX, utmY);
            var z = new double[n];
            Reproject.ReprojectPoints(temp1, z, _srcUtm, _srcLatLon, 0, n);
            return PointsFromXy(temp1);
        }

        public IPosition[] EpsgCodeToLatLon(int epsgCode, double[] x, double[] y)
        {
            // Any source EPSG code is accepted, but the result is always in ED50, whatever the
            // current datum is.
            ProjectionInfo srcUtm = ProjectionInfo.FromEpsgCode(epsgCode);
            ProjectionInfo dstLatLon = ProjectionInfo.FromEpsgCode(EPGS_ED50_CODE);

            var n = x.Length;

            var temp1 = ToCombinedXy(x, y);
            var z = new double[n];
            Reproject.ReprojectPoints(temp1, z, srcUtm, dstLatLon, 0, n);
            return PointsFromXy(temp1);
        }

        public IPosition[] UtmToLatLon(IPosition[] positions, int zone)
        {
            // Reads easting from Latitude and northing from Longitude, the layout LatLonToUtm
            // writes.
            double[] x = positions.Select(position => position.Latitude).ToArray();
            double[] y = positions.Select(position => position.Longitude).ToArray();
            return UtmToLatLon(x, y, zone);
        }

        public IPosition UtmToLatLon(IPosition point, int zone)
        {
            var x = point.Latitude;
            var y = point.Longitude;
            return UtmToLatLon(x, y, zone);
        }

        private static double[] ToCombinedXy(double[] x, double[] y)
        {
            // Interleave stops at the end of the shorter array, so extra values in either input
            // are dropped.
            return x.Interleave(y).ToArray();
        }

        /// <summary>
        /// Splits a combined xy array into points.
        /// i.e. {3,4,5,8} to points (3,4) and (5,8).
        /// </summary>
        /// <param name="xy">Contains combined x and y values.</param>
        /// <returns>Separated points.</returns>
        public IPosition[] PointsFromXy(double[] xy)
        {
            // A trailing odd value is ignored. Each pair is read as (longitude, latitude), so
            // {3,4,5,8} gives Position(4,3) and Position(8,5).
            int n = xy.Length / 2;

            var texts = new IPosition[n];
            for (int i = 0; i < n; i++)
            {
                texts[i] = new Position(xy[i * 2 + 1], xy[i * 2]);
            }

            return texts;
        }

        /// <summary>
        /// Follows the same zone rules as CoordinateSharpGeographicConversions.GetUtmZone:
        /// longitude wrapped to [-180, 180), six-degree zones numbered from 1, then the southern
        /// Norway and Svalbard exceptions. For example, latitude 60 and longitude 4 give zone 32
        /// instead of 31.
        /// </summary>
        public int GetUtmZone(double latitude, double longitude)
        {
            double lonTemp = longitude + 180 - Math.Floor((longitude + 180) / 360) * 360 - 180;
            int zone = (int)Math.Floor((lonTemp + 180) / 6) + 1;

            if (latitude >= 56.0 && latitude < 64.0)
            {
                if (lonTemp >= 0.0 && lonTemp < 3.0)
                {
                    zone = 31;
                }
                if (lonTemp >= 3.0 && lonTemp <= 12.0)
                {
                    zone = 32;
                }
                if (lonTemp > 12.0 && lonTemp <= 18.0)
                {
                    zone = 33;
                }
                if (lonTemp > 18.0 && lonTemp <= 24.0)
                {
                    zone = 34;
                }
            }
            if (latitude > 72.0 && latitude < 84.0)
            {
                if (lonTemp >= 0.0 && lonTemp < 9.0)
                {
                    zone = 31;
                }
                else if (lonTemp >= 9.0 && lonTemp < 21.0)
                {
                    zone = 33;
                }
                else if (lonTemp >= 21.0 && lonTemp < 33.0)
                {
                    zone = 35;
                }
                else if (lonTemp >= 33.0 && lonTemp < 42.0)
                {
                    zone = 37;
                }
            }
            return zone;
        }
    }
}
