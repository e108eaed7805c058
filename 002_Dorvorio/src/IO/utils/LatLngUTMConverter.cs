using System;

namespace Dorvorio.IO.utils
{
    /// <summary>
    /// Converts UTM coordinates to latitude and longitude on the ellipsoid of a named datum
    /// (inverse transverse Mercator, Snyder's series). No datum shift is applied.
    /// </summary>
    public class LatLngUTMConverter
    {
        /// <summary>
        /// A geographic position in degrees.
        /// </summary>
        public class LatLng
        {
            public double Lat { get; set; }

            public double Lng { get; set; }
        }

        private const double ScaleFactor = 0.9996;
        private const double FalseEasting = 500000.0;
        private const double FalseNorthingSouth = 10000000.0;

        private readonly double _a;
        private readonly double _eccSquared;

        /// <summary>
        /// ED50 (and names with "ED50" or "INTERNATIONAL") use the International 1924 ellipsoid;
        /// any other name uses WGS 84.
        /// </summary>
        public LatLngUTMConverter(string datumName)
        {
            double f;
            var name = (datumName ?? string.Empty).ToUpperInvariant();
            if (name.Contains("ED50") || name.Contains("INTERNATIONAL"))
            {
                _a = 6378388.0;
                f = 1 / 297.0;
            }
            else
            {
                _a = 6378137.0;
                f = 1 / 298.257223563;
            }
            _eccSquared = f * (2 - f);
        }

        /// <summary>
        /// Easting and northing in metres in the given zone; latZone "S" (or a latitude band letter
        /// before "N") marks the southern hemisphere.
        /// </summary>
        public LatLng convertUtmToLatLng(double utmEasting, double utmNorthing, int zone, string latZone)
        {
            var southern = !string.IsNullOrEmpty(latZone) &&
                           (latZone.Equals("S", StringComparison.OrdinalIgnoreCase) ||
                            (latZone.Length == 1 && char.ToUpperInvariant(latZone[0]) < 'N' && char.ToUpperInvariant(latZone[0]) >= 'C'));

            var e2 = _eccSquared;
            var ePrime2 = e2 / (1 - e2);
            var e1 = (1 - Math.Sqrt(1 - e2)) / (1 + Math.Sqrt(1 - e2));

            var x = utmEasting - FalseEasting;
            var y = southern ? utmNorthing - FalseNorthingSouth : utmNorthing;
            var longOrigin = (zone - 1) * 6 - 180 + 3;

            var m = y / ScaleFactor;
            var mu = m / (_a * (1 - e2 / 4 - 3 * e2 * e2 / 64 - 5 * e2 * e2 * e2 / 256));

            var phi1 = mu
                       + (3 * e1 / 2 - 27 * Math.Pow(e1, 3) / 32) * Math.Sin(2 * mu)
                       + (21 * e1 * e1 / 16 - 55 * Math.Pow(e1, 4) / 32) * Math.Sin(4 * mu)
                       + (151 * Math.Pow(e1, 3) / 96) * Math.Sin(6 * mu)
                       + (1097 * Math.Pow(e1, 4) / 512) * Math.Sin(8 * mu);

            var sinPhi1 = Math.Sin(phi1);
            var cosPhi1 = Math.Cos(phi1);
            var tanPhi1 = Math.Tan(phi1);

            var n1 = _a / Math.Sqrt(1 - e2 * sinPhi1 * sinPhi1);
            var t1 = tanPhi1 * tanPhi1;
            var c1 = ePrime2 * cosPhi1 * cosPhi1;
            var r1 = _a * (1 - e2) / Math.Pow(1 - e2 * sinPhi1 * sinPhi1, 1.5);
            var d = x / (n1 * ScaleFactor);

            var lat = phi1 - (n1 * tanPhi1 / r1) *
                (d * d / 2
                 - (5 + 3 * t1 + 10 * c1 - 4 * c1 * c1 - 9 * ePrime2) * Math.Pow(d, 4) / 24
                 + (61 + 90 * t1 + 298 * c1 + 45 * t1 * t1 - 252 * ePrime2 - 3 * c1 * c1) * Math.Pow(d, 6) / 720);

            var lng = (d
                       - (1 + 2 * t1 + c1) * Math.Pow(d, 3) / 6
                       + (5 - 2 * c1 + 28 * t1 - 3 * c1 * c1 + 8 * ePrime2 + 24 * t1 * t1) * Math.Pow(d, 5) / 120) / cosPhi1;

            return new LatLng
            {
                Lat = lat * 180 / Math.PI,
                Lng = longOrigin + lng * 180 / Math.PI
            };
        }
    }
}
