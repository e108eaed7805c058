/*
 * Measures, converts and draws map distances: great-circle maths on latitude/longitude pairs, with
 * x as latitude and y as longitude, all in kilometres, plus helpers that turn those results into
 * LineRenderer points on the Unity map. Geographic results go through MapManager.Instance to world
 * space, and CameraManager.Instance's camera turns them into screen pixels, which set how many
 * segments a circle or path gets. Two static point lists are reused by every path and circle
 * builder, so these calls must not interleave. Each builder clears its list first and hands back a
 * ToArray copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.Utils;
using Mapbox.CheapRulerCs;
using Mapbox.Utils;
using UnityEngine;
using Camera = UnityEngine.Camera;
using Vector3 = UnityEngine.Vector3;

namespace Dorvorio.Pres.MonoBehaviours.Map.MapTools
{
    public static class RulerExtensions
    {
        # region Constants

        /// <summary>
        /// At .5, a circle 80 pixels in radius on screen gets 40 segments before
        /// GetCircleSegmentCount clamps the count to between 20 and 60.
        /// </summary>
        private const float CircleSegmentsMultiplier = .5f; // Relative to width of circle on screen

        /// <summary>
        /// In kilometres, so every distance, radius and snapped length this class returns is in
        /// kilometres too.
        /// </summary>
        public const double EarthRadius = 6371;

        public static readonly Dictionary<Units, string> UnitNameShort = new Dictionary<Units, string>
        {
            {Units.Kilometers, "km"},
            {Units.Miles, "miles"},
            {Units.NauticalMiles, "nmi"},
            {Units.Meters, "m"},
            {Units.Yards, "yd"},
            {Units.Feet, "ft"},
            {Units.Inches, "''"},
        };

        public static readonly Dictionary<Units, string> UnitNameLong = new Dictionary<Units, string>
        {
            {Units.Kilometers, "kilometers"},
            {Units.Miles, "miles"},
            {Units.NauticalMiles, "nautical miles"},
            {Units.Meters, "meters"},
            {Units.Yards, "yards"},
            {Units.Feet, "feet"},
            {Units.Inches, "inches"},
        };

        /// <summary>
        /// Ruler lengths in kilometres, sorted from largest to smallest; GetAutoGeoLength takes the
        /// first one that fits, so the order matters.
        /// </summary>
        public static readonly float[] GeoSnaps = new[]
        {
            5000000f,
            2500000f,
            2000000f,
            1500000f,
            1000000f,
            500000f,
            250000f,
            100000f,
            75000f,
            50000f,
            30000f,
            15000f,
            10000f,
            5000f,
            2000f,
            1000f,
            500f,
            200f,
            100f,
            50f,
            20f,
            10f,
            5f,
            2f,
            1f,
            .5f,
            .2f,
            .1f,
            .05f,
            .02f,
            .01f,
            .005f,
        };

        /// <summary>
        /// Read once when the class is first used, so a later change in screen height does not
        /// update it.
        /// </summary>
        public static readonly float MaxAutoLengthPixels = Screen.height * .3f;

        /// <summary>
        /// Shared by GetGeoProjectedPath and GetGeoCircle; both clear it before filling it.
        /// </summary>
        private static readonly List<Vector2d> _ptsCache2d = new List<Vector2d>();

        /// <summary>
        /// Used only by the pooled DrawPath, which flushes it into one LineRenderer at a time.
        /// </summary>
        private static readonly List<Vector3> _ptsCache3 = new List<Vector3>();

        /// <summary>
        /// Key for both name tables and for ConvertTo; each member has an entry in both tables and
        /// a case in the switch.
        /// </summary>
        public enum Units
        {
            Kilometers,
            Miles,
            NauticalMiles,
            Meters,
            Yards,
            Feet,
            Inches,
        }

        # endregion

        #region Static

        /// <summary>
        /// Scales a kilometre value by the fixed factor for the target unit, e.g. 2 km to Meters is
        /// 2 × 1000 = 2000. An enum value outside the list throws.
        /// </summary>
        public static double ConvertTo(double kmValue, Units unit)
        {
            double multiplier = 1;
            switch (unit)
            {
                case Units.Kilometers: 
                    multiplier = 1;
                    break;
                case Units.Miles: 
                    multiplier = 0.621371192237334;
                    break;
                case Units.NauticalMiles: 
                    multiplier = 0.5399568034557235;
                    break;
                case Units.Meters: 
                    multiplier = 1000;
                    break;
                case Units.Yards: 
                    multiplier = 1093.6132983377079;
                    break;
                case Units.Feet: 
                    multiplier = 3280.839895013123;
                    break;
                case Units.Inches: 
                    multiplier = 39370.078740157485;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(unit), unit, null);
            }
            return kmValue * multiplier;
        }

        /// <summary>
        /// Turns a geographic length into a world-space length at a given place. It steps geoLength
        /// kilometres due east, bearing 90, from refPosition and measures the world distance
        /// between the two points. The result changes with latitude.
        /// </summary>
        public static float GeoToWorldLength(double geoLength, Vector2d refPosition)
        {
            var ruler = new CheapRuler(refPosition.x, CheapRulerUnits.Kilometers);
            // CheapRuler is built for refPosition's latitude and takes points as {longitude,
            // latitude}, so the pair is swapped here and swapped back below.
            var geoPoint = ruler.Destination(new[] {refPosition.y, refPosition.x}, geoLength, 90);
            var worldPt1 = MapManager.Instance.GeoToWorldPosition(refPosition);
            var worldPt2 = MapManager.Instance.GeoToWorldPosition(new Vector2d(geoPoint[1], geoPoint[0]));
            return Vector3.Distance(worldPt1, worldPt2);
        }

        /// <summary>
        /// Fills the line with a ring in the XZ plane at height posY. Sin drives x and cos drives
        /// z, so the first point sits at +z. Points are offsets from the origin unless
        /// positionRelative adds worldPosition. The loop flag is left as it is.
        /// </summary>
        public static void DrawCircle(LineRenderer line, Vector3 worldPosition, float radiusWorld, bool positionRelative = false, float posY = 0)
        {
            int segmentCount = GetCircleSegmentCount(worldPosition, radiusWorld);
            line.positionCount = segmentCount;
            for (var i = 0; i < segmentCount; i++)
            {
                float step = (360f * i) / segmentCount;
                line.SetPosition(i,
                    new Vector3(Mathf.Sin(Mathf.Deg2Rad * step) * radiusWorld,
                        posY,
                        Mathf.Cos(Mathf.Deg2Rad * step) * radiusWorld) +
                    (positionRelative ? worldPosition : Vector3.zero));
            }
        }

        /// <summary>
        /// The on-screen radius in pixels times CircleSegmentsMultiplier, clamped, e.g. 30 px → 15
        /// → 20 segments and 200 px → 100 → 60.
        /// </summary>
        private static int GetCircleSegmentCount(Vector3 worldPosition, float radiusWorld)
        {
            return (int) Mathf.Clamp(RadiusOnScreen(worldPosition, radiusWorld) * CircleSegmentsMultiplier, 20, 60);
        }

        /// <summary>
        /// Returns the circle radius in screen pixels (approx.) at a given world position and world radius
        /// </summary>
        private static float RadiusOnScreen(Vector3 worldPosition, float radiusWorld)
        {
            // Offsets along world x only, so the figure is the projected length of one horizontal
            // radius.
            return DistanceOnScreenBetween(worldPosition, worldPosition + new Vector3(radiusWorld,0, 0));
        }

        private static float DistanceOnScreenBetween(Vector3 worldPoint1, Vector3 worldPoint2)
        {
            var cam = CameraManager.Instance.Camera;
            var screenPt1 = cam.WorldToScreenPoint(worldPoint1);
            var screenPt2 = cam.WorldToScreenPoint(worldPoint2);
            return Vector2.Distance(screenPt1, screenPt2);
        }

        /// <summary>
        /// Picks a ruler length for the current view. It measures how many kilometres a horizontal
        /// span of maxPixelLength pixels at the screen centre covers on the map. That is then
        /// rounded down to the first GeoSnaps entry no greater than it. A negative argument means
        /// "use the default" or "no cap".
        /// </summary>
        public static double GetAutoGeoLength(float maxPixelLength = -1, double maxKm = -1)
        {
            if (maxPixelLength < 0)
                maxPixelLength = MaxAutoLengthPixels;
            // Screen.width / 2 is integer division, so odd widths lose half a pixel.
            var centerScreen = new Vector2(Screen.width / 2, Screen.height / 2);
            var ptLeftW = MapManager.Instance.ScreenRayToWorldPosition(new Vector2(centerScreen.x - maxPixelLength / 2, centerScreen.y));
            var ptRightW = MapManager.Instance.ScreenRayToWorldPosition(new Vector2(centerScreen.x + maxPixelLength / 2, centerScreen.y));
            var ptLeftGeo = MapManager.Instance.WorldToGeoPosition(ptLeftW);
            var ptRightGeo = MapManager.Instance.WorldToGeoPosition(ptRightW);
            double geoLength = GetGeoDistance(ptLeftGeo, ptRightGeo);
            
            var cappedMaxLength = maxKm >= 0;

            for (var i = 0; i < GeoSnaps.Length; i++)
            {
                // True only when maxKm is unset or the snap is strictly below maxKm. With a
                // measured 37 km and maxKm 20, the snap 20 is refused and 10 is chosen; uncapped,
                // 20 is chosen.
                var lengthNotExceeded = !cappedMaxLength || !(maxKm <= GeoSnaps[i]);

                if (GeoSnaps[i] <= geoLength && lengthNotExceeded)
                {
                    geoLength = GeoSnaps[i];
                    break;
                }
            }
            
            // If the measured length is below every snap, the unrounded distance is returned.
            return geoLength;
        }

        /// <summary>
        /// Initial great-circle bearing from fromPt to toPt in degrees clockwise from north. Atan2
        /// yields −180..180, and adding 360 before the modulo maps, e.g., −90 to 270.
        /// </summary>
        public static double GetBearing(Vector2d fromPt, Vector2d toPt)
        {
            double lat1 = ToRadians(fromPt.x);
            double lon1 = ToRadians(fromPt.y);
            double lat2 = ToRadians(toPt.x);
            double lon2 = ToRadians(toPt.y);

            double dLon = lon2 - lon1;

            double y = Math.Sin(dLon) * Math.Cos(lat2);
            double x = Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(dLon);

            var radians = Math.Atan2(y, x);

            return ((radians * 180 / Math.PI) + 360) % 360;
        }

        /// <summary>
        /// Haversine distance between two latitude/longitude points in kilometres. Callable as an
        /// extension on the first point.
        /// </summary>
        public static double GetGeoDistance(this Vector2d pt1, Vector2d pt2)
        {
            double lat1 = ToRadians(pt1.x);
            double lat2 = ToRadians(pt2.x);
            double dLat = ToRadians(pt2.x - pt1.x);
            double dLong = ToRadians(pt2.y - pt1.y);

            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                       Math.Cos(lat1) * Math.Cos(lat2) *
                       Math.Sin(dLong / 2) * Math.Sin(dLong / 2);
            double c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));

            return EarthRadius * c;
        }

        /// <summary>
        /// Spherical midpoint of the great circle through both points, returned as (latitude,
        /// longitude) in degrees. The longitude is not wrapped back into −180..180.
        /// </summary>
        public static Vector2d GetMidPoint(Vector2d pt1, Vector2d pt2)
        {
            double lat1 = ToRadians(pt1.x);
            double lon1 = ToRadians(pt1.y);
            double lat2 = ToRadians(pt2.x);
            double lon2 = ToRadians(pt2.y);
            
            var Bx = Math.Cos(lat2) * Math.Cos(lon2 - lon1);
            var By = Math.Cos(lat2) * Math.Sin(lon2 - lon1);
            
            var φm = Math.Atan2(Math.Sin(lat1) + Math.Sin(lat2),
                Math.Sqrt((Math.Cos(lat1) + Bx) * (Math.Cos(lat1) + Bx) + By * By));
            var λm = lon1 + Math.Atan2(By, Math.Cos(lat1) + Bx);
            
            var latM = ToDegrees(φm);
            var longM = ToDegrees(λm);

            return new Vector2d(latM, longM);
        }

        /// <summary>
        /// Chooses a segment count from how long the path looks on screen. The great-circle length
        /// is converted to world units at pt1 and laid along world forward from pt1's world
        /// position. The pixel length of that line is then projected through the camera and passed
        /// on.
        /// </summary>
        public static Vector2d[] GetGeoProjectedPath(Vector2d pt1, Vector2d pt2)
        {
            var cam = CameraManager.Instance.Camera;
            float lineLength = GeoToWorldLength(GetGeoDistance(pt1, pt2), pt1);
            var pt1W = MapManager.Instance.GeoToWorldPosition(pt1);
            var screenPt1 = cam.WorldToScreenPoint(pt1W);
            var screenPt2 = cam.WorldToScreenPoint(pt1W + Vector3.forward * lineLength);
            var screenLength = Vector2.Distance(screenPt1, screenPt2);
            return GetGeoProjectedPath(pt1, pt2, screenLength);
        }

        public static Vector2d[] GetGeoProjectedPath(Vector2d pt1, Vector2d pt2, float screenSize)
        {
            // One segment per 20 pixels, rounded up: 130 px gives Ceil(6.5) = 7 segments and 8
            // points. A zero length gives 0 segments and a result holding pt1 alone.
            return GetGeoProjectedPath(pt1, pt2, (int) Mathf.Ceil(screenSize / 20f));
        }

        /// <summary>
        /// Samples the great circle from pt1 to pt2 at segments + 1 evenly spaced fractions,
        /// including both ends.
        /// </summary>
        public static Vector2d[] GetGeoProjectedPath(Vector2d pt1, Vector2d pt2, int segments)
        {
            if (pt1.Equals(pt2))
                return new[] {pt1, pt2}; // Basically it's a point. No point in trying to calculate segmentation in that case.
            
            double toRad(double deg) => deg * Math.PI / 180;
            double toDeg(double rad) => rad * 180 / Math.PI;

            double φ1 = toRad(pt1.x);
            double λ1 = toRad(pt1.y);
            double φ2 = toRad(pt2.x);
            double λ2 = toRad(pt2.y);

            double dφ = φ2 - φ1;
            double dλ = λ2 - λ1;

            var a = Math.Sin(dφ / 2) * Math.Sin(dφ / 2) +
                    Math.Cos(φ1) * Math.Cos(φ2) *
                    Math.Sin(dλ / 2) * Math.Sin(dλ / 2);
            // Angular distance in radians, the same haversine as GetGeoDistance without the Earth
            // radius.
            var δ = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));

            // Spherical linear interpolation: weights A and B blend both points as 3D unit
            // vectors, and the blend is converted back to latitude/longitude in degrees. Dividing
            // by Sin(δ) is why equal points return early above.
            Vector2d GetPoint(float fraction)
            {
                var A = Math.Sin((1 - fraction) * δ) / Math.Sin(δ);
                var B = Math.Sin((fraction) * δ) / Math.Sin(δ);

                var x = A * Math.Cos(φ1) * Math.Cos(λ1) + B * Math.Cos(φ2) * Math.Cos(λ2);
                var y = A * Math.Cos(φ1) * Math.Sin(λ1) + B * Math.Cos(φ2) * Math.Sin(λ2);
                var z = A * Math.Sin(φ1) + B * Math.Sin(φ2);

                var φi = Math.Atan2(z, Math.Sqrt(x * x + y * y));
                var λi = Math.Atan2(y, x);

                var latI = toDeg(φi);
                var longI = toDeg(λi);

                return new Vector2d(latI, longI);
            }

            _ptsCache2d.Clear();
            _ptsCache2d.Add(pt1);
            // Starts at 1 because pt1 is already added, so a fraction of 1 ends the list at pt2.
            for (var i = 1; i <= segments; i++)
            {
                _ptsCache2d.Add(GetPoint(i / (float) segments));
            }

            return _ptsCache2d.ToArray();
        }

        /// <summary>
        /// Draws the great-circle path between two points on one line. Points are stored in the
        /// line's local space relative to its transform position and flattened to Y = 0.
        /// </summary>
        public static void DrawPath(this LineRenderer line, Vector2d fromPt, Vector2d tpPt)
        {
            Func<Vector2d, Vector3> toWorld = MapManager.Instance.GeoToWorldPosition;
            Vector3 renderPos = line.transform.position;
            var pts = GetGeoProjectedPath(fromPt, tpPt).Select(coord => toWorld(coord) - renderPos).Select(pt => pt.SetY(0)).ToArray();
            line.useWorldSpace = false;
            line.positionCount = pts.Length;
            line.SetPositions(pts);
        }

        /// <summary>
        /// Draws a multi-leg path across pooled lines, splitting it wherever it crosses the map's
        /// horizontal wrap. First it trims activeLines to exactly one line, returning extras to
        /// linePool or taking one from it. Each pair of consecutive coords is then sampled as a
        /// great circle.
        /// </summary>
        public static void DrawPath(Vector2d[] coords, Pool<LineRenderer> linePool, List<LineRenderer> activeLines)
        {
            while (activeLines.Count > 1)
            {
                var last = activeLines.GetLast();
                activeLines.Remove(last);
                linePool.Return(last);
            }

            while (activeLines.Count < 1)
            {
                AddLine();
            }
            
            LineRenderer currentLine = activeLines.GetFirst();

            var map = MapManager.Instance;
            Func<Vector2d, Vector3> toWorld = map.GeoToWorldPosition;

            _ptsCache3.Clear();
            // With fewer than two coords the loop does not run, and this default (0,0) coordinate
            // becomes the only point added below.
            var lastCoord = new Vector2d();
            for (var i = 0; i < coords.Length - 1; i++)
            {
                var coord = coords[i];
                lastCoord = coords[i + 1];
                var pts = GetGeoProjectedPath(coord, lastCoord);

                // Handle possible jumping
                for (int ii = 0; ii < pts.Length - 1; ii++)
                {
                    var pt1 = ToWorld(pts[ii]);
                    var pt2 = ToWorld(pts[ii + 1]);

                    if (Jumped(pt1, pt2))
                    {
                        CutLine(pt1, pt2);
                    }
                    else
                    {
                        // Each unbroken step adds both ends, so interior points appear twice in a
                        // row in the line.
                        _ptsCache3.Add(pt1);
                        _ptsCache3.Add(pt2);
                    }
                }
            }

            // The final coordinate closes the last leg, since the loop adds points only in pairs.
            _ptsCache3.Add(ToWorld(lastCoord));

            ApplyPointsCache();

            void AddLine() => activeLines.Add(linePool.Get());
            
            // Positions are relative to whichever line is current when the call runs, and
            // flattened to Y = 0.
            Vector3 ToWorld(Vector2d coord) => (toWorld(coord) - currentLine.transform.position).SetY(0);

            bool Jumped(Vector3 pt1, Vector3 pt2)
            {
                // A jump in x larger than 90% of the map's world width means the two samples
                // landed on opposite sides of the wrap.
                return Mathf.Abs(pt1.x - pt2.x) > MapManager.MapWorldSize * .9f;
            }

            // Ends the current line at the last point before the jump, pushes its points, takes a
            // fresh pooled line and starts it with the point after the jump.
            void CutLine(Vector3 endPtW, Vector3 nextPtW)
            {
                _ptsCache3.Add(endPtW);
                ApplyPointsCache();
                AddLine();
                currentLine = activeLines.GetLast();
                _ptsCache3.Add(nextPtW);
            }

            // Writes the cache into currentLine as local positions, resets the line's local
            // position and empties the cache for the next line.
            void ApplyPointsCache()
            {
                var ptsArray = _ptsCache3.ToArray();
                currentLine.transform.localPosition = Vector3.zero;
                currentLine.useWorldSpace = false;
                currentLine.positionCount = ptsArray.Length;
                currentLine.SetPositions(ptsArray);
                _ptsCache3.Clear();
            }
        }

        /// <summary>
        /// Point reached by going distance kilometres from the start on the given bearing in
        /// degrees, along a great circle. The longitude is not wrapped.
        /// </summary>
        public static Vector2d GetDestination(double startLat, double startLong, double distance, double bearing)
        {
            var R = distance / EarthRadius;
            var brng = ToRadians(bearing);
            var lat1 = ToRadians(startLat);
            var lon1 = ToRadians(startLong);

            double lat2 = Math.Asin(Math.Sin(lat1) * Math.Cos(R) + Math.Cos(lat1) * Math.Sin(R) * Math.Cos(brng));
            double lon2 = lon1 + Math.Atan2(Math.Sin(brng) * Math.Sin(R) * Math.Cos(lat1), Math.Cos(R) - Math.Sin(lat1) * Math.Sin(lat2));

            return new Vector2d(ToDegrees(lat2), ToDegrees(lon2));
        }

        /// <summary>
        /// Ring of points radius kilometres around position, made by stepping the bearing from 0
        /// toward 360. GetSine with start −90 is the cosine of the bearing, so remapValue is 0 at
        /// bearings 0 and 180 and 1 at 90 and 270. FloatRange maps that into a multiplier on the
        /// 20° step, so the spacing changes with direction.
        /// </summary>
        public static Vector2d[] GetGeoCircle(Vector2d position, double radius)
        {
            var start = -90; // Arbitrary start degree of rotation. It is important because we adjust segments (angle step) dynamically
            
            double toRad(double deg) => deg * Math.PI / 180;

            double GetSine(double degrees)
            {
                return Math.Sin(toRad(degrees - start));
            }

            _ptsCache2d.Clear();

            double maxAngleStep = 20d; // IMPORTANT // Angle
            double a = 0;

            while(a < 360)
            {
                _ptsCache2d.Add(GetDestination(position.x, position.y, radius, a));

                var sin = GetSine(a);
                var remapValue = Math.Abs(Math.Abs(sin) - 1);
                var mult = FloatRange.RemapValueFixed(FloatRange.One, new FloatRange(1,.4f), (float) remapValue);
                a += maxAngleStep * mult;
            }

            return _ptsCache2d.ToArray();
        }

        /// <summary>
        /// Draws a geodesic circle that may straddle the map's horizontal wrap. Each point is moved
        /// by one map width into the bounds, made local to the line and flattened.
        /// </summary>
        public static void DrawGeoCircle(this LineRenderer line, Vector2d position, double radius)
        {
            var map = MapManager.Instance;
            Func<Vector2d, Vector3> toWorld = map.GeoToWorldPosition;
            Vector3 renderPos = line.transform.position;
            var mapBounds = map.WorldBounds;
            float mapWidth = mapBounds.Width;
            
            var coords = GetGeoCircle(position, radius);
            var pts = new Vector3[coords.Length];

            for (var i = 0; i < coords.Length; i++)
            {
                var coord = coords[i];
                var pt = toWorld(coord);
                
                if (pt.x < mapBounds.Left)
                {
                    pt.x += mapWidth;
                }

                if (pt.x > mapBounds.Right)
                {
                    pt.x -= mapWidth;
                }
                
                pts[i] = (pt - renderPos).SetY(0);
            }

            // Finds the first gap wider than half the map. The index just after it is handed to
            // ShiftArray so the points are reordered around that seam.
            var firstEnd = 0;
            for (int i = 0; i < pts.Length - 1; i++)
            {
                var pt1 = pts[i];
                var pt2 = pts[i + 1];

                var distance = Vector3.Distance(pt1, pt2);
                if (distance > mapWidth / 2f)
                {
                    firstEnd = i + 1;
                    break;
                }
            }

            if (firstEnd != 0)
            {
                pts = pts.ShiftArray(firstEnd);
            }
            
            var distanceTwoEnds = Vector3.Distance(pts[0], pts.GetLast());
            // Closes the ring only if its two ends are near each other, so a circle split by the
            // wrap is not joined across the whole map.
            line.loop = distanceTwoEnds < mapWidth / 2f;
            
            line.useWorldSpace = false;
            line.positionCount = pts.Length;
            line.SetPositions(pts);
        }
        

        /// <summary>
        /// Degree/radian helpers used by every spherical formula here.
        /// </summary>
        public static double ToRadians(double degrees) => degrees * Math.PI / 180.0;

        public static double ToDegrees(double radians) => radians * 180 / Math.PI;
        
        #endregion
    }
}
