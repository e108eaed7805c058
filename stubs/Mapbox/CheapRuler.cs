// Stand-in for the Mapbox Unity SDK (maps and geo utilities), written from this project's calls.
using System;
using Mapbox.Utils;

namespace Mapbox.CheapRulerCs
{
    /// <summary>Units a <see cref="CheapRuler"/> measures in.</summary>
    public enum CheapRulerUnits
    {
        /// <summary>Kilometres.</summary>
        Kilometers,
        /// <summary>Metres.</summary>
        Meters
    }

    /// <summary>
    /// Fast distances for points near one latitude: degrees are turned into lengths with the WGS84
    /// ellipsoid's radii of curvature at that latitude. Points are [longitude, latitude].
    /// </summary>
    public class CheapRuler
    {
        private const double A = 6378137d;
        private const double E2 = 0.00669437999014;
        private readonly double _kx;
        private readonly double _ky;

        /// <summary>Creates the ruler for the latitude (degrees) and units.</summary>
        public CheapRuler(double latitude, CheapRulerUnits outputUnits = CheapRulerUnits.Kilometers)
        {
            double unit = outputUnits == CheapRulerUnits.Meters ? 1d : 0.001d;
            double lat = latitude * Math.PI / 180d;
            double w2 = 1d - E2 * Math.Sin(lat) * Math.Sin(lat);
            double primeVertical = A / Math.Sqrt(w2);
            double meridian = A * (1d - E2) / (w2 * Math.Sqrt(w2));
            _kx = unit * Math.PI / 180d * primeVertical * Math.Cos(lat);
            _ky = unit * Math.PI / 180d * meridian;
        }

        /// <summary>Distance between two [longitude, latitude] points.</summary>
        public double Distance(double[] a, double[] b)
        {
            double dx = WrapLongitude(a[0] - b[0]) * _kx;
            double dy = (a[1] - b[1]) * _ky;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>The [longitude, latitude] point at <paramref name="dist"/> from <paramref name="p"/> towards <paramref name="bearing"/> degrees (0 north, 90 east).</summary>
        public double[] Destination(double[] p, double dist, double bearing)
        {
            double a = bearing * Math.PI / 180d;
            return new[] { p[0] + Math.Sin(a) * dist / _kx, p[1] + Math.Cos(a) * dist / _ky };
        }

        private static double WrapLongitude(double deg)
        {
            while (deg < -180d) deg += 360d;
            while (deg > 180d) deg -= 360d;
            return deg;
        }
    }

    /// <summary>Calls of <see cref="CheapRuler"/> with <see cref="Vector2d"/> points.</summary>
    public static class MapBoxExtensions
    {
        /// <summary>Distance between two points given as x = longitude, y = latitude.</summary>
        public static double Distance(this CheapRuler ruler, Vector2d a, Vector2d b) =>
            ruler.Distance(new[] { a.x, a.y }, new[] { b.x, b.y });
    }
}
