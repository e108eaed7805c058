// Stand-in for CoordinateSharp (geographic coordinates and UTM conversion), written from this project's calls.
using System;

namespace CoordinateSharp
{
    /// <summary>
    /// A UTM coordinate on the WGS84 ellipsoid (transverse Mercator, scale 0.9996, false easting
    /// 500 000 m, false northing 10 000 000 m south of the equator).
    /// </summary>
    public class UniversalTransverseMercator
    {
        private const double A = 6378137.0;
        private const double F = 1.0 / 298.257223563;
        private const double K0 = 0.9996;
        private const double E2 = F * (2 - F);
        private const double Ep2 = E2 / (1 - E2);
        private const string Bands = "CDEFGHJKLMNPQRSTUVWXX";

        /// <summary>Creates a UTM coordinate from its latitude band, zone, easting and northing.</summary>
        public UniversalTransverseMercator(string latz, int longz, double easting, double northing)
        {
            // This stub stores the arguments without any check, unlike CoordinateSharp, whose
            // constructor throws for a zone outside 1 to 60 or a band letter it does not know.
            // Here a bad band only shows up later, when ConvertUTMtoLatLong compares it with "N"
            // to pick the hemisphere, and a null band counts as north.
            LatZone = latz;
            LongZone = longz;
            Easting = easting;
            Northing = northing;
        }

        /// <summary>Latitude band letter (C to X; N and above are north of the equator).</summary>
        public string LatZone { get; }

        /// <summary>Zone number, 1 to 60.</summary>
        public int LongZone { get; }

        /// <summary>Easting in metres.</summary>
        public double Easting { get; }

        /// <summary>Northing in metres.</summary>
        public double Northing { get; }

        /// <summary>Converts a UTM coordinate to latitude and longitude.</summary>
        public static Coordinate ConvertUTMtoLatLong(UniversalTransverseMercator utm)
        {
            bool south = string.Compare(utm.LatZone?.ToUpperInvariant() ?? "N", "N", StringComparison.Ordinal) < 0;
            double x = utm.Easting - 500000.0;
            double y = south ? utm.Northing - 10000000.0 : utm.Northing;
            double lon0 = ToRad(utm.LongZone * 6 - 183);

            double m = y / K0;
            double mu = m / (A * (1 - E2 / 4 - 3 * E2 * E2 / 64 - 5 * E2 * E2 * E2 / 256));
            double e1 = (1 - Math.Sqrt(1 - E2)) / (1 + Math.Sqrt(1 - E2));
            double phi1 = mu + (3 * e1 / 2 - 27 * Math.Pow(e1, 3) / 32) * Math.Sin(2 * mu)
                          + (21 * e1 * e1 / 16 - 55 * Math.Pow(e1, 4) / 32) * Math.Sin(4 * mu)
                          + (151 * Math.Pow(e1, 3) / 96) * Math.Sin(6 * mu)
                          + (1097 * Math.Pow(e1, 4) / 512) * Math.Sin(8 * mu);

            double sin1 = Math.Sin(phi1), cos1 = Math.Cos(phi1), tan1 = Math.Tan(phi1);
            double n1 = A / Math.Sqrt(1 - E2 * sin1 * sin1);
            double t1 = tan1 * tan1;
            double c1 = Ep2 * cos1 * cos1;
            double r1 = A * (1 - E2) / Math.Pow(1 - E2 * sin1 * sin1, 1.5);
            double d = x / (n1 * K0);

            double lat = phi1 - n1 * tan1 / r1 * (d * d / 2
                         - (5 + 3 * t1 + 10 * c1 - 4 * c1 * c1 - 9 * Ep2) * Math.Pow(d, 4) / 24
                         + (61 + 90 * t1 + 298 * c1 + 45 * t1 * t1 - 252 * Ep2 - 3 * c1 * c1) * Math.Pow(d, 6) / 720);
            double lon = lon0 + (d - (1 + 2 * t1 + c1) * Math.Pow(d, 3) / 6
                         + (5 - 2 * c1 + 28 * t1 - 3 * c1 * c1 + 8 * Ep2 + 24 * t1 * t1) * Math.Pow(d, 5) / 120) / cos1;
            return new Coordinate(ToDeg(lat), ToDeg(lon));
        }

        /// <summary>Converts latitude and longitude to UTM in the zone that holds the point.</summary>
        internal static UniversalTransverseMercator FromLatLong(double latitude, double longitude)
        {
            double lonN = longitude + 180 - Math.Floor((longitude + 180) / 360) * 360 - 180;
            int zone = Zone(latitude, lonN);
            double lat = ToRad(latitude);
            double dLon = ToRad(lonN - (zone * 6 - 183));
            if (dLon > Math.PI) dLon -= 2 * Math.PI;
            if (dLon < -Math.PI) dLon += 2 * Math.PI;

            double sin = Math.Sin(lat), cos = Math.Cos(lat), tan = Math.Tan(lat);
            double n = A / Math.Sqrt(1 - E2 * sin * sin);
            double t = tan * tan;
            double c = Ep2 * cos * cos;
            double a = cos * dLon;
            double m = A * ((1 - E2 / 4 - 3 * E2 * E2 / 64 - 5 * E2 * E2 * E2 / 256) * lat
                            - (3 * E2 / 8 + 3 * E2 * E2 / 32 + 45 * E2 * E2 * E2 / 1024) * Math.Sin(2 * lat)
                            + (15 * E2 * E2 / 256 + 45 * E2 * E2 * E2 / 1024) * Math.Sin(4 * lat)
                            - (35 * E2 * E2 * E2 / 3072) * Math.Sin(6 * lat));

            double easting = K0 * n * (a + (1 - t + c) * Math.Pow(a, 3) / 6
                                       + (5 - 18 * t + t * t + 72 * c - 58 * Ep2) * Math.Pow(a, 5) / 120) + 500000.0;
            double northing = K0 * (m + n * tan * (a * a / 2 + (5 - t + 9 * c + 4 * c * c) * Math.Pow(a, 4) / 24
                                                    + (61 - 58 * t + t * t + 600 * c - 330 * Ep2) * Math.Pow(a, 6) / 720));
            if (latitude < 0)
            {
                northing += 10000000.0;
            }

            int band = (int)Math.Floor((Math.Max(-80, Math.Min(84, latitude)) + 80) / 8);
            return new UniversalTransverseMercator(Bands[Math.Min(band, Bands.Length - 1)].ToString(), zone, easting, northing);
        }

        private static int Zone(double latitude, double lon)
        {
            int zone = (int)Math.Floor((lon + 180) / 6) + 1;
            if (zone > 60) zone = 60;
            if (latitude >= 56.0 && latitude < 64.0 && lon >= 3.0 && lon < 12.0)
            {
                zone = 32;
            }
            if (latitude >= 72.0 && latitude < 84.0)
            {
                if (lon >= 0.0 && lon < 9.0) zone = 31;
                else if (lon >= 9.0 && lon < 21.0) zone = 33;
                else if (lon >= 21.0 && lon < 33.0) zone = 35;
                else if (lon >= 33.0 && lon < 42.0) zone = 37;
            }
            return zone;
        }

        private static double ToRad(double degrees) => degrees * Math.PI / 180.0;

        private static double ToDeg(double radians) => radians * 180.0 / Math.PI;

        /// <inheritdoc />
        public override string ToString() => LongZone + LatZone + " " + Math.Round(Easting) + "mE " + Math.Round(Northing) + "mN";
    }
}
