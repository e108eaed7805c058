// Stand-in for DotSpatial.Projections (coordinate reprojection), written from this project's calls.
using System;
using System.Globalization;
using ProjNet.CoordinateSystems;

namespace DotSpatial.Projections
{
    /// <summary>
    /// A coordinate system known by its EPSG code, built as a ProjNET coordinate system.
    /// Known codes: 4326 (WGS84), 4258 (ETRS89, taken as WGS84), 4230 (ED50), 3857 (Web Mercator), 326zz/327zz (WGS84 UTM),
    /// 230zz (ED50 UTM) and 258zz (ETRS89 UTM, taken as WGS84).
    /// </summary>
    public class ProjectionInfo
    {
        private const string Ed50Geographic =
            "GEOGCS[\"ED50\",DATUM[\"European_Datum_1950\",SPHEROID[\"International 1924\",6378388,297,AUTHORITY[\"EPSG\",\"7022\"]]," +
            "TOWGS84[-87,-98,-121,0,0,0,0],AUTHORITY[\"EPSG\",\"6230\"]],PRIMEM[\"Greenwich\",0,AUTHORITY[\"EPSG\",\"8901\"]]," +
            "UNIT[\"degree\",0.0174532925199433,AUTHORITY[\"EPSG\",\"9122\"]],AUTHORITY[\"EPSG\",\"4230\"]]";

        private static readonly CoordinateSystemFactory Factory = new CoordinateSystemFactory();

        /// <summary>The EPSG code this projection was made from.</summary>
        public int EpsgCode { get; private set; }

        /// <summary>The ProjNET coordinate system behind this projection.</summary>
        public CoordinateSystem CoordinateSystem { get; private set; }

        /// <summary>True for latitude/longitude systems (coordinates in degrees, longitude first).</summary>
        public bool IsLatLon => CoordinateSystem is GeographicCoordinateSystem;

        /// <summary>Builds the projection for an EPSG code.</summary>
        public static ProjectionInfo FromEpsgCode(int code)
        {
            return new ProjectionInfo { EpsgCode = code, CoordinateSystem = Create(code) };
        }

        private static CoordinateSystem Create(int code)
        {
            if (code == 4326 || code == 4258)
            {
                return GeographicCoordinateSystem.WGS84;
            }
            if (code == 4230)
            {
                return Factory.CreateFromWkt(Ed50Geographic);
            }
            if (code == 3857 || code == 900913)
            {
                return ProjectedCoordinateSystem.WebMercator;
            }
            int zone = code % 100;
            int family = code / 100;
            if (zone >= 1 && zone <= 60)
            {
                switch (family)
                {
                    case 326:
                        return ProjectedCoordinateSystem.WGS84_UTM(zone, true);
                    case 327:
                        return ProjectedCoordinateSystem.WGS84_UTM(zone, false);
                    case 258:
                        return ProjectedCoordinateSystem.WGS84_UTM(zone, true);
                    case 230:
                        return Factory.CreateFromWkt(Ed50Utm(zone, code));
                }
            }
            throw new ArgumentException("EPSG code " + code + " is not known to this projection stand-in.", nameof(code));
        }

        private static string Ed50Utm(int zone, int code)
        {
            string centralMeridian = (zone * 6 - 183).ToString(CultureInfo.InvariantCulture);
            return "PROJCS[\"ED50 / UTM zone " + zone + "N\"," + Ed50Geographic +
                   ",PROJECTION[\"Transverse_Mercator\"],PARAMETER[\"latitude_of_origin\",0]," +
                   "PARAMETER[\"central_meridian\"," + centralMeridian + "],PARAMETER[\"scale_factor\",0.9996]," +
                   "PARAMETER[\"false_easting\",500000],PARAMETER[\"false_northing\",0]," +
                   "UNIT[\"metre\",1,AUTHORITY[\"EPSG\",\"9001\"]],AUTHORITY[\"EPSG\",\"" + code + "\"]]";
        }
    }
}
