/*
 * Converts between geographic latitude/longitude, UTM and Unity world positions, and adds
 * polyline, averaging and unit helpers. Map-view positions go through the Mapbox map manager.
 * Wellbore-view and UTM positions go through a converter created on first use, and are then
 * multiplied by the content manager's scale factors, so results depend on that global state at
 * call time. Most lat/lon inputs carry longitude in x and latitude in y, and are swapped into
 * (lat, lon) order before the map manager or converter sees them, while UtmToLatLon returns
 * latitude in x. The world/UTM helpers put UTM y on world z and depth on world y.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using DotSpatial.Projections;
using GeoJSON.Net.Geometry;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Utils.GeographicConversions;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Shared.Models.GeoJson;
using GIS;
using Mapbox.Unity.Utilities;
using Mapbox.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.Utils
{
    public static class GeoConversions
    {
        private static ICoordinateConverter _geoCon;
        /// <summary>
        /// The converter is built on first access and reused by every later UTM and zone call.
        /// </summary>
        private static ICoordinateConverter GeoCon => _geoCon ?? (_geoCon = CoordinateSharpGeographicConversions.Create());

        /// <summary>
        /// Converts geo (LatLon) coordinate to a world position vector,
        /// for the current main camera.
        /// </summary>
        /// <param name="position"></param>
        /// <param name="depth"></param>
        /// <returns></returns>
        public static Vector3 GeoToWorldPosition(Vector2d position, float depth = 0f) =>
            GeoToWorldPosition(CameraManager.Instance.ActiveCamera.ViewType, position, depth);

        /// <summary>
        /// Converts geo (LatLon) coordinate to a world position vector,
        /// for a specific ViewMode.
        /// </summary>
        private static Vector3 GeoToWorldPosition(ViewType viewMode, Vector2d position, float depth = 0f)
        {
            // The active camera's view type picks the projection: Map asks the map manager for a
            // Mapbox world position, Wellbore projects to scaled UTM, and any other view type
            // throws.
            switch (viewMode)
            {
                case ViewType.Map:
                    // position holds longitude in x and latitude in y, so the components are
                    // swapped to hand the map manager (lat, lon).
                    return AppManagers.MapManager.Instance.GeoToWorldPosition(new Vector2d(position.y, position.x));
                case ViewType.Wellbore:
                    // The UTM result's x becomes world x and its y becomes world z, while depth is
                    // scaled separately onto world y; e.g. depth -100 with DepthScaleFactor 0.01
                    // gives y = -1.
                    var utmPoint =
                        LatLonToUtm(position.y, position.x, AppManagers.ContentManager.UtmScaleFactor);
                    return new Vector3((float)utmPoint.x, depth * AppManagers.ContentManager.DepthScaleFactor,
                        (float)utmPoint.y);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Attempts to parse[lat, lon] string array into a Vec2D LatLon coordinate.
        /// </summary>
        /// <returns></returns>
        public static Vector2d TryParseLatLon(string[] coords)
        {
            // coords[0] is latitude and coords[1] longitude; the result puts longitude in x to
            // match the other lat/lon helpers, and an array shorter than two entries throws.
            var lon = TryParseCoordinate(coords[1]);
            var lat = TryParseCoordinate(coords[0]);
            return new Vector2d(lon, lat);
        }

        private static double TryParseCoordinate(string coord)
        {
            double result;
            // The success flag is ignored, so an empty or malformed string yields 0;
            // NumberStyles.Any with the invariant culture treats '.' as the decimal point and ','
            // as a group separator, so "1,5" parses as 15.
            double.TryParse(coord, NumberStyles.Any, CultureInfo.InvariantCulture,
                out result);
            return (result);
        }

        public static int GetUtmZone(double latitude, double longitude)
        {
            return GeoCon.GetUtmZone(latitude, longitude);
        }

        public static Vector2[] LatLonToMercatorMapbox(this Vector2[] points)
        {
            for (var i = 0; i < points.Length; i++)
            {
                var lon = points[i].x;
                var lat = points[i].y;

                // Each (lon, lat) point is replaced in place by the x and z of its Mapbox world
                // position, so the caller's array is overwritten and the same instance is
                // returned.
                points[i] = AppManagers.MapManager.Instance.GeoToWorldPosition(new Vector2d(lat, lon)).ToVector2xz();
            }

            return points;
        }

        public static Vector3 LatLonToMercatorMapbox(LatLonCoordinate coordinate)
        {
            return AppManagers.MapManager.Instance.GeoToWorldPosition(coordinate.ToVector2D());
        }

        public static Vector2 LatLonToScreenPos(Vector2 coordinate, Camera camera = null)
        {
            var targetPoint =
                AppManagers.MapManager.Instance.GeoToWorldPosition(new Vector2d(coordinate.y, coordinate.x))
                    .ToVector2xz();
            // Without a camera argument the map camera is used; the world height is dropped before
            // projecting, and the screen depth is discarded from the result.
            var point = (camera ?? CameraManager.Instance.MapCamera.Camera).WorldToScreenPoint(targetPoint.ToVector3xz());
            return new Vector2(point.x, point.y);
        }

        public static Vector3 LatLonToVector3(double lat, double lon, bool scale)
        {
            // Scaled-down Earth figures shared by both axes.
            const float earthRadius = 6.41f; //6371.0 scaled down
            const float earthCircum = 40.075f;
            const float unityDistance = 159.7f;

            // Longitude maps linearly onto half the scaled circumference: lon 90 gives 90 / 180 ×
            // 40.075 / 2 ≈ 10.02, and ±180 gives ±20.04.
            var x = (float) lon / 180.0f * earthCircum / 2.0f;
            //mercator projection (asin(sin(lat)) is mathematically the same as lat) - use actual latitude in radians for scaling
            var z = Mathf.Log(Mathf.Tan(0.78539816339f + Mathf.Deg2Rad * (float) lat / 2.0f)) * earthRadius;

            // Latitude uses the Mercator term ln(tan(π/4 + lat/2)) × 6.41, so lat 0 gives z = 0
            // and z grows without bound toward the poles; with scale, both axes are multiplied by
            // 159.7, e.g. x 10.02 becomes about 1600.
            if (scale)
            {
                x = x * unityDistance;
                z = z * unityDistance;
                return new Vector3(x, 0.0f, z);
            }

            return new Vector3(x, 0.0f, z);
        }

        /// <summary>
        /// Convert GPS position to UTM on a Dorvorio Content scale.
        /// Because Mapbox does not support prime meridians.
        /// </summary>
        /// <param name="latitude"></param>
        /// <param name="longitude"></param>
        /// <param name="scaleFactor"></param>
        /// <param name="datum"> (Default ED50)</param>
        /// <returns></returns>
        public static Vector2d LatLonToUtm(double latitude, double longitude, float scaleFactor, string datum = "ED50")
        {
            // The projected pair comes back in the Latitude and Longitude fields of the
            // converter's position; both are multiplied by scaleFactor, e.g. 500000 with factor
            // 0.001 becomes 500.
            var point = GeoCon.LatLonToUtm(new Position(latitude, longitude));
            var latitude1 = point.Latitude * scaleFactor;
            var longitude1 = point.Longitude * scaleFactor;
            return new Vector2d(latitude1, longitude1);
        }

        /// <summary>
        /// Converts GPS position to UTM without applying scaling factors.
        /// </summary>
        /// <param name="point"> (LatLon)</param>
        /// <returns></returns>
        public static IPosition LatLonToUtm(IPosition point)
        {
            // Returns the converter's result with no content scale applied.
            return GeoCon.LatLonToUtm(point);
        }

        public static List<Vector2> LatLonToUtm(this IEnumerable<Vector2> points, float scaleFactor,
            string datum = "ED50")
        {
            // An exception on any point is logged and an empty list is returned, so points
            // converted before the failure are discarded.
            try
            {
                var utmCoordinates = new List<Vector2>();
                foreach (var vector2 in points)
                {
                    // Input x is longitude and y latitude; the output keeps the converter's field
                    // order and is cast to float.
                    var lat = vector2.y;
                    var lon = vector2.x;
                    var point = GeoCon.LatLonToUtm(new Position(lat, lon));
                    var latitudeUtm = point.Latitude * scaleFactor;
                    var longitudeUtm = point.Longitude * scaleFactor;
                    utmCoordinates.Add(new Vector2((float)latitudeUtm, (float)longitudeUtm));
                }

                return utmCoordinates;
            }
            catch (Exception e)
            {
                PlatformSpecificCodeSwitcher.Log($"Conversions.LatLonToUtm failed: {e}");
            }

            return new List<Vector2>(0);
        }

        public static UtmCoordinate LatLonToUtmCoordinate(double lat, double lon, double depth = 0.0)
        {
            try
            {
                // Both UTM fields use the content manager's UtmScaleFactor, the zone comes from
                // the original lat/lon, and depth is stored unscaled.
                var point = GeoCon.LatLonToUtm(new Position(lat, lon));
                var latitudeUtm = point.Latitude * AppManagers.ContentManager.UtmScaleFactor;
                var longitudeUtm = point.Longitude * AppManagers.ContentManager.UtmScaleFactor;
                var zone = GeoCon.GetUtmZone(lat, lon);

                return new UtmCoordinate(latitudeUtm, longitudeUtm, depth, zone);
            }
            catch (Exception e)
            {
                // On any exception only the message is logged, and a coordinate with every field
                // zero, including zone 0, is returned.
                PlatformSpecificCodeSwitcher.Log($"GeographicConversions failed with error {e.Message}.");
            }

            return new UtmCoordinate(0, 0, 0, 0);
        }

        public static Vector2d UtmToLatLon(double utmX, double utmY, int utmZone = 32, string datum = "ED50")
        {
            // Expects unscaled UTM values; the zone defaults to 32, and the result puts latitude
            // in x and longitude in y, the opposite of the order TryParseLatLon produces.
            var point = GeoCon.UtmToLatLon(new Position(utmX, utmY), utmZone);
            var lat = point.Latitude;
            var lon = point.Longitude;
            return new Vector2d(lat, lon);
        }

        public static IPosition[] UtmToLatLon(IPosition[] points, int utmZone)
        {
            return GeoCon.UtmToLatLon(points, utmZone);
        }

        public static Vector3 UtmCoordinateToWorldPos(UtmCoordinate utmCoordinate)
        {
            // UtmX and UtmY take UtmScaleFactor and land on world x and z, and Depth takes
            // DepthScaleFactor on world y.
            return new Vector3(
                (float)utmCoordinate.UtmX * AppManagers.ContentManager.UtmScaleFactor,
                (float)utmCoordinate.Depth * AppManagers.ContentManager.DepthScaleFactor,
                (float)utmCoordinate.UtmY * AppManagers.ContentManager.UtmScaleFactor);
        }

        /// <summary>
        /// Point reduction algorithm. Retains a minimum list of vertices of a polyline based on a tolerance
        /// Seeds start and end index
        /// Find vertex with greatest distance from line <paramref name="pointsList" />
        /// If greater than tolerance recursive call <paramref name="tolerance" />
        /// If less than has reached bottom therefore add start and end index to results
        /// <example>
        /// <code>
        ///  DouglasPeuckerReduction(dataStruct.XYData, 0.1)
        /// </code>
        /// </example>
        /// </summary>
        /// <param name="pointsList"></param>
        /// <param name="tolerance"></param>
        /// <returns></returns>
        public static Vector2[] DouglasPeuckerReduction(this Vector2[] pointsList, double tolerance)
        {
            // A zero tolerance is replaced with 0.00001 before reduction; negative values pass
            // through unchanged.
            if (tolerance == 0d)
            {
                tolerance = 0.00001;
            }

            // The points are copied into a list for GIS.Utility; the reduced points form a new
            // array, and reassigning the parameter leaves the caller's array as it was.
            var list = new List<Vector2>();
            for (var i = 0; i < pointsList.Length; i++)
            {
                list.Add(pointsList[i]);
            }

            pointsList = GIS.Utility.DouglasPeuckerReduction(list, tolerance).ToArray();
            return pointsList;
        }

        /// <summary>
        /// Chaikins smoothing
        /// </summary>
        /// <param name="points"></param>
        /// <param name="levels"></param>
        /// <returns></returns>
        public static Vector2[] ChaikinsSmoothing(Vector2[] points, int levels = 1)
        {
            // Inputs with two points or fewer, including empty ones, come back as the same array.
            if (!points.Any())
            {
                return points;
            }

            if (points.Length <= 2)
            {
                return points;
            }

            // Each interior point is replaced by two cut points while both end points are kept, so
            // n points become 2(n − 2) + 2; e.g. 3 points give 4.
            var smoothPoints = new Vector2[((points.Length - 2) * 2) + 2];
            smoothPoints[0] = points.First();
            smoothPoints[smoothPoints.Length - 1] = points.Last();
            var idx = 1;

            for (var i = 0; i < points.Length - 2; i++)
            {
                // The first cut sits 3/4 along the incoming segment and the second 1/4 along the
                // outgoing one: (0,0), (4,0), (4,4) becomes (0,0), (3,0), (4,1), (4,4).
                smoothPoints[idx] = points[i] + ((points[i + 1] - points[i]) * 0.75f);
                smoothPoints[idx + 1] = points[i + 1] + ((points[i + 2] - points[i + 1]) * 0.25f);
                idx += 2;
            }

            return smoothPoints;
        }

        public static Vector3 GetAveragePosition(Vector3[] positions)
        {
            var average = Vector3.zero;
            foreach (var pos in positions)
            {
                // Assigning when the running sum is zero equals adding to zero, so this is a plain
                // sum; an empty array divides zero by zero and every component is NaN.
                if (average == Vector3.zero)
                {
                    average = pos;
                }
                else
                {
                    average += pos;
                }
            }

            return average / positions.Length;
        }

        public static Vector3 GetMidpointPosition(Vector3[] positions)
        {
            // Tracks the x/z bounding box, so the result is the box centre rather than the mean: x
            // values 2, 3 and 10 give 6, where the mean would be 5.
            double maxX = double.MinValue;
            double maxY = double.MinValue;
            double minX = double.MaxValue;
            double minY = double.MaxValue;

            foreach (var pos in positions)
            {
                if (pos.x > maxX)
                {
                    maxX = pos.x;
                }

                if (pos.z > maxY)
                {
                    maxY = pos.z;
                }

                if (pos.x < minX)
                {
                    minX = pos.x;
                }

                if (pos.z < minY)
                {
                    minY = pos.z;
                }
            }

            var xRange = (maxX - minX) / 2.0;
            var yRange = (maxY - minY) / 2.0;
            // maxX − (maxX − minX) / 2 equals (maxX + minX) / 2; the result's y is always 0 and
            // its z comes from the input z.
            var xPos = (float) maxX - (float) xRange;
            var yPos = (float) maxY - (float) yRange;
            return new Vector3(xPos, 0, yPos);
        }

        public static Vector2d Centroid(List<Vector2d> path)
        {
            // Plain arithmetic mean of all points; an empty list divides a zero sum by a zero
            // count.
            var centroid = path.Aggregate(Vector2d.zero, (current, point) => current + point) / path.Count;

            return centroid;
        }

        public static Vector3 GetMidpointPosition(Vector2[] positions)
        {
            var positions3 = new Vector3[positions.Length];
            for (var i = 0; i < positions.Length; i++)
            {
                // Vector2 y is placed on z so that the x/z bounding-box overload applies.
                positions3[i] = new Vector3(positions[i].x, 0, positions[i].y);
            }

            return GetMidpointPosition(positions3);
        }

        public static Vector2[] DoubleArrayToVector2s(IList<double[][]> inputValues)
        {
            // Only the first list entry is read: its first array supplies x, its second y, and the
            // x array's length sets the count; e.g. { [[1, 2], [3, 4]] } gives (1, 3) and (2, 4),
            // and a shorter y array throws.
            var outputValues = new Vector2[inputValues[0][0].Length];
            var inner = inputValues[0];

            for (var i = 0; i < inputValues[0][0].Length; i++)
            {
                var x = inner[0][i];
                var y = inner[1][i];

                outputValues[i] = new Vector2((float)x, (float)y);
            }

            return outputValues;
        }

        public static Vector2d[] DoubleArrayToVector2ds(IList<double[][]> inputValues)
        {
            // Same layout as DoubleArrayToVector2s, but keeps double precision.
            var outputValues = new Vector2d[inputValues[0][0].Length];
            var inner = inputValues[0];

            for (var i = 0; i < inputValues[0][0].Length; i++)
            {
                var x = inner[0][i];
                var y = inner[1][i];

                outputValues[i] = new Vector2d(x, y);
            }

            return outputValues;
        }

        public static IList<double[][]> Vector2sToDoubleArray(Vector2[] inputValues)
        {
            // Builds the layout the DoubleArrayToVector2s methods read: a one-element list holding
            // [xs, ys].
            var xValues = inputValues.Select(vector => (double)vector.x).ToArray();
            var yValues = inputValues.Select(vector => (double)vector.y).ToArray();
            var doubleArray = new[] { xValues, yValues };
            return new List<double[][]>(1) { doubleArray };
        }

        public static Vector3 UtmToWorldPosition(Vector3 utmPosition)
        {
            // UTM x and y share the x scale and land on world x and z; UTM z (depth) uses the z
            // scale and lands on world y, e.g. scale (0.01, _, 0.1) turns UTM (1000, 2000, -50)
            // into world (10, -5, 20).
            var scaleVec = AppManagers.ContentManager.Content3DScale;
            var xScale = scaleVec.x;
            var yScale = scaleVec.z;
            return new Vector3(utmPosition.x * xScale, utmPosition.z * yScale, utmPosition.y * xScale);
        }

        /// <summary>
        /// Converts the world position to a UTM position. Important to note is that the Z axis always becomes the Y axis - YZ below the plane becomes XZ above the plane
        /// </summary>
        /// <param name="worldPosition"></param>
        /// <returns></returns>
        public static Vector3 WorldToUtmPosition(Vector3 worldPosition)
        {
            var scaleVec = AppManagers.ContentManager.Content3DScale;
            var xScale = scaleVec.x;
            var yScale = scaleVec.z;
            // Undoes UtmToWorldPosition: world (10, -5, 20) with the same scale returns (1000,
            // 2000, -50); a zero scale component gives infinities.
            return new Vector3(worldPosition.x / xScale, worldPosition.z / xScale, worldPosition.y / yScale);
        }

        public static Vector3[] UtmToWorldPosition(Vector3[] utmPts)
        {
            // Converts element by element into a new array, leaving the input unchanged.
            var worldPts = new Vector3[utmPts.Length];
            for (var i = 0; i < utmPts.Length; i++)
            {
                worldPts[i] = UtmToWorldPosition(utmPts[i]);
            }

            return worldPts;
        }

        public static float WorldToUtmDepth(float worldDepth)
        {
            // Depth uses only Content3DScale.z, the same factor the vector conversions apply to
            // the depth axis.
            return worldDepth / AppManagers.ContentManager.Content3DScale.z;
        }

        public static float UtmToWorldDepth(float utmDepth)
        {
            return utmDepth * AppManagers.ContentManager.Content3DScale.z;
        }

        /// <summary>
        /// Metres per international foot.
        /// </summary>
        private static float FootToMeter => 0.3048f;

        public static float FeetToMeters(float feet) => feet * FootToMeter;
        public static double FeetToMeters(double feet) => feet * FootToMeter;

        /// <summary>
        /// Converted values are rounded to whole metres with halves away from zero: 10 ft → 3.048 →
        /// 3, 5 ft → 1.524 → 2.
        /// </summary>
        public static List<double> FeetToMeters(List<double> values) =>
            values.Select(FeetToMeters).Select(x => Math.Round(x, 0, MidpointRounding.AwayFromZero)).ToList();

        /// <summary>
        /// Inverse of FeetToMeters, e.g. 3.048 m gives 10 ft.
        /// </summary>
        public static float MetersToFeet(float meters) => meters / FootToMeter;
        /// <summary>
        /// Scales a fraction to percent, e.g. 0.25 gives 25.
        /// </summary>
        public static float ToPercentage(double value) => (float) (value * 100);
    }
}
