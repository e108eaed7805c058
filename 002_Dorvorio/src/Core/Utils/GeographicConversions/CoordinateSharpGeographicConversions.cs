/*
 * Converts points between latitude/longitude and UTM easting/northing with CoordinateSharp, and
 * works out UTM zone numbers, including the Norway and Svalbard exceptions. UTM results are stored
 * as Position(easting, northing), so easting sits in Latitude and northing in Longitude;
 * UtmToLatLon reads them back in that layout. LatLonToUtm lets CoordinateSharp pick each point's
 * zone and then drops it, so a caller converting back must supply the zone, for example from
 * GetUtmZone. Create hands out one lazily built shared instance.
 */
using CoordinateSharp;
using GeoJSON.Net.Geometry;
using System;

namespace Dorvorio.Core.Utils.GeographicConversions
{
    public class CoordinateSharpGeographicConversions : ICoordinateConverter
    {
        private static CoordinateSharpGeographicConversions _conversions = null;

        /// <summary>
        /// Band letter passed to every UTM-to-geographic conversion, so all inputs there are read
        /// with band N.
        /// </summary>
        private readonly string _latz;

        public CoordinateSharpGeographicConversions()
        {
            _latz = "N";
        }

        public static CoordinateSharpGeographicConversions Create()
        {
            if (_conversions == null)
            {
                _conversions = new CoordinateSharpGeographicConversions();
            }
            return _conversions;
        }

        public IPosition[] LatLonToUtm(IPosition[] points)
        {
            var utms = new IPosition[points.Length];
            for (var i = 0; i < points.Length; i++)
            {
                var point = points[i];
                var coord = new Coordinate(point.Latitude, point.Longitude);

                double x = coord.UTM.Easting;
                double y = coord.UTM.Northing;
                utms[i] = new Position(x, y);
            }
            return utms;
        }

        public IPosition LatLonToUtm(GeoJSON.Net.Geometry.IPosition point)
        {
            var coord = new Coordinate(point.Latitude, point.Longitude);
            double x = coord.UTM.Easting;
            double y = coord.UTM.Northing;
            return new Position(x, y);
        }

        public IPosition[] UtmToLatLon(IPosition[] points, int zone)
        {
            var latLons = new IPosition[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                var point = points[i];
                // Latitude and Longitude carry easting and northing here. The single zone argument
                // applies to every point in the array.
                var utm = new UniversalTransverseMercator(_latz, zone, point.Latitude, point.Longitude);
                Coordinate coord = UniversalTransverseMercator.ConvertUTMtoLatLong(utm);
                latLons[i] = new Position(coord.Latitude.DecimalDegree, coord.Longitude.DecimalDegree);
            }
            return latLons;
        }

        public IPosition UtmToLatLon(IPosition point, int zone)
        {
            var utm = new UniversalTransverseMercator(_latz, zone, point.Latitude, point.Longitude);
            Coordinate coord = UniversalTransverseMercator.ConvertUTMtoLatLong(utm);
            return new Position(coord.Latitude.DecimalDegree, coord.Longitude.DecimalDegree);
        }

        public int GetUtmZone(double latitude, double longitude)
        {
            // Wraps longitude into [-180, 180). For example, 190 becomes 370 - 360 - 180 = -170,
            // which gives zone floor(10 / 6) + 1 = 2. A value of 10.5 stays as it is and gives
            // floor(190.5 / 6) + 1 = 32.
            double lonTemp = longitude + 180 - Math.Floor((longitude + 180) / 360) * 360 - 180;
            int zone = (int)Math.Floor((lonTemp + 180) / 6) + 1;

            // Southern Norway band: the zone 31/32 boundary is moved west to 3 degrees longitude,
            // so 2 degrees east falls in zone 31 and 4 degrees east in zone 32.
            if (latitude >= 56.0 && latitude < 64.0)
            {
                if (lonTemp >= 0.0 && lonTemp < 3.0)
                {
                    zone = 31;
                }
                // Because the upper bounds here are inclusive, 12.0, 18.0 and 24.0 land in zones
                // 32, 33 and 34, one less than the general formula gives for those meridians.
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
            // Svalbard band, strictly between 72 and 84: only odd zones 31 to 37 cover 0 to 42
            // degrees east. For example, 20 degrees east becomes zone 33 instead of 34.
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
