// Stand-in for LatLngUTMConverter (UTM to latitude/longitude on a named datum's ellipsoid), written from this project's calls.
using System;

/// <summary>
/// Converts UTM coordinates to latitude and longitude on the ellipsoid of a datum: "ED50"
/// (International 1924) or "WGS84" (and any other name: WGS84). No datum shift is applied.
/// </summary>
public class LatLngUTMConverter
{
    private const double K0 = 0.9996;
    private readonly double _a;
    private readonly double _e2;

    /// <summary>Latitude and longitude in degrees.</summary>
    public class LatLng
    {
        /// <summary>Latitude.</summary>
        public double Lat { get; set; }

        /// <summary>Longitude.</summary>
        public double Lng { get; set; }
    }

    /// <summary>Creates the converter for a datum name.</summary>
    public LatLngUTMConverter(string datumName)
    {
        double f;
        if (string.Equals(datumName, "ED50", StringComparison.OrdinalIgnoreCase))
        {
            _a = 6378388d;
            f = 1d / 297d;
        }
        else
        {
            _a = 6378137d;
            f = 1d / 298.257223563;
        }
        _e2 = f * (2 - f);
    }

    /// <summary>
    /// Converts an easting/northing in a zone to latitude/longitude; a latitude band letter
    /// below "N" (or "S") means the southern hemisphere.
    /// </summary>
    public LatLng convertUtmToLatLng(double utmEasting, double utmNorthing, int utmZone, string latZone)
    {
        bool south = !string.IsNullOrEmpty(latZone) && char.ToUpperInvariant(latZone[0]) < 'N';
        double ep2 = _e2 / (1 - _e2);
        double x = utmEasting - 500000d;
        double y = south ? utmNorthing - 10000000d : utmNorthing;
        double lon0 = (utmZone * 6 - 183) * Math.PI / 180d;

        double mu = y / K0 / (_a * (1 - _e2 / 4 - 3 * _e2 * _e2 / 64 - 5 * _e2 * _e2 * _e2 / 256));
        double e1 = (1 - Math.Sqrt(1 - _e2)) / (1 + Math.Sqrt(1 - _e2));
        double phi1 = mu + (3 * e1 / 2 - 27 * Math.Pow(e1, 3) / 32) * Math.Sin(2 * mu)
                      + (21 * e1 * e1 / 16 - 55 * Math.Pow(e1, 4) / 32) * Math.Sin(4 * mu)
                      + (151 * Math.Pow(e1, 3) / 96) * Math.Sin(6 * mu)
                      + (1097 * Math.Pow(e1, 4) / 512) * Math.Sin(8 * mu);

        double sin1 = Math.Sin(phi1), cos1 = Math.Cos(phi1), tan1 = Math.Tan(phi1);
        double n1 = _a / Math.Sqrt(1 - _e2 * sin1 * sin1);
        double t1 = tan1 * tan1;
        double c1 = ep2 * cos1 * cos1;
        double r1 = _a * (1 - _e2) / Math.Pow(1 - _e2 * sin1 * sin1, 1.5);
        double d = x / (n1 * K0);

        double lat = phi1 - n1 * tan1 / r1 * (d * d / 2
                     - (5 + 3 * t1 + 10 * c1 - 4 * c1 * c1 - 9 * ep2) * Math.Pow(d, 4) / 24
                     + (61 + 90 * t1 + 298 * c1 + 45 * t1 * t1 - 252 * ep2 - 3 * c1 * c1) * Math.Pow(d, 6) / 720);
        double lon = lon0 + (d - (1 + 2 * t1 + c1) * Math.Pow(d, 3) / 6
                     + (5 - 2 * c1 + 28 * t1 - 3 * c1 * c1 + 8 * ep2 + 24 * t1 * t1) * Math.Pow(d, 5) / 120) / cos1;

        return new LatLng { Lat = lat * 180d / Math.PI, Lng = lon * 180d / Math.PI };
    }
}
