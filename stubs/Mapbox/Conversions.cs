// Stand-in for the Mapbox Unity SDK (maps and geo utilities), written from this project's calls.
using System;
using System.Globalization;
using Mapbox.Map;
using Mapbox.Utils;

namespace Mapbox.Unity.Utilities
{
    /// <summary>
    /// Web Mercator (EPSG:3857) conversions between latitude/longitude and metres, map tiles, and
    /// parsing of "lat, lon" strings.
    /// </summary>
    public static class Conversions
    {
        private const int TileSize = 256;

        /// <summary>Equatorial radius of the spherical Web Mercator, in metres.</summary>
        public const double EarthRadius = 6378137d;

        /// <summary>Half the circumference: the largest metre value on either axis.</summary>
        public const double OriginShift = 2d * Math.PI * EarthRadius / 2d;

        /// <summary>Largest latitude Web Mercator shows.</summary>
        public const double MaxLatitude = 85.0511287798066;

        /// <summary>Latitude/longitude (x = lat, y = lon) to metres (x = easting, y = northing).</summary>
        public static Vector2d LatLonToMeters(Vector2d latLon) => LatLonToMeters(latLon.x, latLon.y);

        /// <summary>Latitude/longitude to Web Mercator metres (x = easting, y = northing).</summary>
        public static Vector2d LatLonToMeters(double lat, double lon)
        {
            lat = Math.Max(-MaxLatitude, Math.Min(MaxLatitude, lat));
            double x = lon * OriginShift / 180d;
            double y = Math.Log(Math.Tan((90d + lat) * Math.PI / 360d)) / (Math.PI / 180d) * OriginShift / 180d;
            return new Vector2d(x, y);
        }

        /// <summary>Web Mercator metres (x = easting, y = northing) to latitude/longitude (x = lat, y = lon).</summary>
        public static Vector2d MetersToLatLon(Vector2d meters)
        {
            double lon = meters.x / OriginShift * 180d;
            double lat = meters.y / OriginShift * 180d;
            lat = 180d / Math.PI * (2d * Math.Atan(Math.Exp(lat * Math.PI / 180d)) - Math.PI / 2d);
            return new Vector2d(lat, lon);
        }

        /// <summary>
        /// A geographic position as a position on the flat world map: metres relative to
        /// <paramref name="refPoint"/> (in metres), times <paramref name="scale"/>.
        /// </summary>
        public static Vector2d GeoToWorldPosition(double lat, double lon, Vector2d refPoint, float scale = 1)
        {
            var meters = LatLonToMeters(lat, lon);
            return new Vector2d((meters.x - refPoint.x) * scale, (meters.y - refPoint.y) * scale);
        }

        /// <summary>A flat world map position back to latitude/longitude (see <see cref="GeoToWorldPosition"/>).</summary>
        public static Vector2d WorldToGeoPosition(Vector2d worldPosition, Vector2d refPoint, float scale = 1)
        {
            return MetersToLatLon(new Vector2d(worldPosition.x / scale + refPoint.x, worldPosition.y / scale + refPoint.y));
        }

        /// <summary>The tile at <paramref name="zoom"/> that holds the position.</summary>
        public static UnwrappedTileId LatitudeLongitudeToTileId(double latitude, double longitude, int zoom)
        {
            latitude = Math.Max(-MaxLatitude, Math.Min(MaxLatitude, latitude));
            double n = Math.Pow(2d, zoom);
            int x = (int)Math.Floor((longitude + 180d) / 360d * n);
            double latRad = latitude * Math.PI / 180d;
            int y = (int)Math.Floor((1d - Math.Log(Math.Tan(latRad) + 1d / Math.Cos(latRad)) / Math.PI) / 2d * n);
            int max = (int)n - 1;
            return new UnwrappedTileId(zoom, Math.Max(0, Math.Min(max, x)), Math.Max(0, Math.Min(max, y)));
        }

        /// <summary>The bounds of a tile in Web Mercator metres (Min is the south-west corner).</summary>
        public static RectD TileBounds(UnwrappedTileId tile)
        {
            double size = 2d * OriginShift / Math.Pow(2d, tile.Z);
            var min = new Vector2d(-OriginShift + tile.X * size, OriginShift - (tile.Y + 1) * size);
            return new RectD(min, new Vector2d(size, size));
        }

        /// <summary>Metres per pixel of a 256-pixel tile at the latitude and zoom.</summary>
        public static float GetTileScaleInMeters(float latitude, int zoom)
        {
            return (float)(40075016.685578d * Math.Cos(Math.PI / 180d * latitude) / Math.Pow(2d, zoom + 8));
        }

        /// <summary>Parses "lat, lon" (invariant digits) into x = lat, y = lon.</summary>
        public static Vector2d StringToLatLon(string s)
        {
            var parts = s.Split(',');
            if (parts.Length != 2)
            {
                throw new ArgumentException("Wrong number of arguments", nameof(s));
            }
            if (!double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double lat) ||
                !double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double lon))
            {
                throw new FormatException("Could not convert coordinate string to double: " + s);
            }
            return new Vector2d(lat, lon);
        }
    }
}
