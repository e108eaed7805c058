/*
 * Simplifies GeoJSON geometries with the Douglas-Peucker algorithm, measuring distances directly
 * in latitude and longitude, so the tolerance is in degrees. PointReduced dispatches by geometry
 * type. Polygons go ring by ring through ProcessRing, which reduces, closes, fixes the winding
 * order and checks the point count, falling back to the untouched ring on any failure. Line
 * strings with fewer than 35 points pass through unchanged. Some entry points throw on empty
 * coordinates, while PointReducedPolygon returns an empty polygon as is.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using GeoJSON.Net;
using GeoJSON.Net.Geometry;

namespace Dorvorio.Pres.Utils { 
    public static class PointReduction
    {

        /// <summary>
        /// Reduces each member polygon with PointReducedPolygon and builds a new MultiPolygon; the
        /// single-polygon branch gives the same result as the loop. An empty MultiPolygon throws.
        /// </summary>
        public static MultiPolygon PointReducedMultiPolygon(MultiPolygon originalPolygon, double tolerance)
        {
            if (originalPolygon.Coordinates.Count < 1)
            {
                throw new ArgumentOutOfRangeException("", "Coordinates can not be empty.");
            }

            if (originalPolygon.Coordinates.Count == 1)
            {
                var polygon = PointReducedPolygon(originalPolygon.Coordinates.First(), tolerance);
                return new MultiPolygon(new List<Polygon> { polygon });
            }

            List<Polygon> reduced = new List<Polygon>();
            foreach (Polygon poly in originalPolygon.Coordinates)
            {       
                Polygon reducedPoly = PointReducedPolygon(poly, tolerance);
                reduced.Add(reducedPoly);
            }
            return new MultiPolygon(reduced);
        }
        
        /// <summary>
        /// Tolerance in degrees when none is given: a thousandth of a degree (about 100 m), fine
        /// enough for shapes drawn as previews.
        /// </summary>
        public const double DefaultTolerance = 0.001;

        public static IGeometryObject PointReduced(IGeometryObject geo) => PointReduced(geo, DefaultTolerance);

        /// <summary>
        /// Returns a new geometry for line strings, polygons and their multi forms. Every other
        /// type, including points and collections, comes back as the same instance, unreduced.
        /// </summary>
        public static IGeometryObject PointReduced(IGeometryObject geo, double tolerance)
        {
            switch (geo.Type)
            {
                case GeoJSONObjectType.LineString:
                    return PointReducedLineString((LineString)geo, tolerance);
                case GeoJSONObjectType.MultiLineString:
                    return new MultiLineString(((MultiLineString)geo).Coordinates.Select(
                        c => (LineString)PointReduced(c, tolerance)));
                case GeoJSONObjectType.Polygon:
                    return PointReducedPolygon((Polygon)geo, tolerance);
                case GeoJSONObjectType.MultiPolygon:
                    return new MultiPolygon(((MultiPolygon)geo).Coordinates.Select(
                        c => (Polygon)PointReduced(c, tolerance)));
                case GeoJSONObjectType.GeometryCollection:
                case GeoJSONObjectType.Feature:
                case GeoJSONObjectType.FeatureCollection:
                case GeoJSONObjectType.Point:
                case GeoJSONObjectType.MultiPoint:
                default:
                    return geo;
            }
        }
        
        /// <summary>
        /// Rebuilds each ring position by position, through an OpenCV Point with x as longitude and
        /// y as latitude and back into a Position. Rings keep their latitude and longitude in
        /// order, while any altitude is not carried over. Empty input throws.
        /// </summary>
        public static Polygon PointReducedPolygonOpenCv(Polygon originalPolygon, double tolerance)
        {
            if (originalPolygon.Coordinates.Count < 1)
            {
                throw new ArgumentOutOfRangeException("", "Coordinates can not be empty.");
            }

            List<LineString> reducedLineStrings = new List<LineString>();
            
            foreach (LineString lineString in originalPolygon.Coordinates)
            {
                LineString reduced = new LineString(lineString.Coordinates
                    .Select(coord => new OpenCVForUnity.CoreModule.Point(coord.Longitude, coord.Latitude))
                    .ToList().Select(point => new Position(point.y, point.x)).ToList());
                reducedLineStrings.Add(reduced);
            }
            
            return new Polygon(reducedLineStrings);
        }

        /// <summary>
        /// Treats ring 0 as the exterior and every later ring as a hole, and reduces each through
        /// ProcessRing. Null throws; a polygon with a null or empty ring list comes back as the
        /// same instance.
        /// </summary>
        public static Polygon PointReducedPolygon(Polygon originalPolygon, double tolerance)
        {
            if (originalPolygon == null)
            {
                throw new ArgumentNullException(nameof(originalPolygon), "Polygon cannot be null");
            }
            if (originalPolygon.Coordinates == null || originalPolygon.Coordinates.Count == 0)
            {
                return originalPolygon; // Return as-is if no coordinates
            }

            bool hasHoles = originalPolygon.Coordinates.Count > 1;

            // Process exterior ring
            LineString exteriorRing = ProcessRing(originalPolygon.Coordinates[0], tolerance, isHole: false);
            
            // Process holes if they exist
            List<LineString> holes = new List<LineString>();
            if (hasHoles)
            {
                for (int i = 1; i < originalPolygon.Coordinates.Count; i++)
                {
                    LineString hole = ProcessRing(originalPolygon.Coordinates[i], tolerance, isHole: true);
                    
                    holes.Add(hole);
                }
            }

            // Combine exterior ring and holes
            var polygonCoordinates = new List<LineString> { exteriorRing };
            polygonCoordinates.AddRange(holes);

            // If the Polygon constructor rejects the rebuilt rings, the error is logged and the
            // input polygon is returned whole, instead of an exception.
            try
            {
                return new Polygon(polygonCoordinates);
            }
            catch (Exception ex)
            {
                Debug.LogError($"Failed to create reduced polygon: {ex.Message}. Returning original.");
                return originalPolygon;
            }
        }

        /// <summary>
        /// Closing must come before the winding check, because IsClockwise sums only consecutive
        /// pairs and needs the closing edge to exist. Exterior rings end counter-clockwise and
        /// holes clockwise; a wrongly oriented ring is logged and reversed.
        /// </summary>
        private static LineString ProcessRing(LineString ring, double tolerance, bool isHole)
        {
            try
            {
                // Apply point reduction (Douglas-Peucker Milenkovic Algoritmus)
                LineString reducedRing = PointReducedLineString(ring, tolerance);
                
                // Close the ring after reduction
                reducedRing = CloseContour(reducedRing);
                
                // Validate winding order and correct if needed
                bool isClockwise = IsClockwise(reducedRing);
                
                // Exterior rings should be counter-clockwise, holes clockwise
                if ((isHole && !isClockwise) || (!isHole && isClockwise))
                {
                    Debug.LogWarning($"Correcting winding order for {(isHole ? "hole" : "exterior ring")}");
                    reducedRing = ReverseRing(reducedRing);
                }

                // Validate minimum coordinates
                if (reducedRing.Coordinates.Count < 4)
                {
                    throw new InvalidOperationException(
                        $"Reduced ring has only {reducedRing.Coordinates.Count} points (minimum 4 required)");
                }

                return reducedRing;
            }
            catch (Exception ex)
            {
                Debug.LogError(
                    $"Failed to process {(isHole ? "hole" : "exterior ring")}: {ex.Message}. Using original.");
                return ring;
            }
        }
        
        /// <summary>
        /// Sums (x2 - x1) * (y2 + y1) over consecutive points, with longitude as x and latitude as
        /// y; a positive sum means clockwise. The square (0,0), (0,1), (1,1), (1,0), (0,0) gives 0
        /// + 2 + 0 + 0 = 2, so it is clockwise.
        /// </summary>
        private static bool IsClockwise(LineString ring)
        {
            // Calculate signed area to determine winding order
            double area = 0;
            var coords = ring.Coordinates.ToList();
            
            for (int i = 0; i < coords.Count - 1; i++)
            {
                area += (coords[i + 1].Longitude - coords[i].Longitude) * 
                        (coords[i + 1].Latitude + coords[i].Latitude);
            }
            
            return area > 0;
        }

        private static LineString ReverseRing(LineString ring)
        {
            var reversedCoords = ring.Coordinates.Reverse().ToList();
            return new LineString(reversedCoords);
        }

        /// <summary>
        /// Appends the first position only when the last one differs, so a ring that is already
        /// closed keeps its length. A null or empty list is returned untouched.
        /// </summary>
        private static LineString CloseContour(LineString ring)
        {
            if (ring.Coordinates == null || ring.Coordinates.Count == 0)
                return ring;

            // Convert to a List to avoid double enumeration exceptions
            var coordsList = ring.Coordinates.ToList();
            if (!coordsList.First().Equals(coordsList.Last()))
            {
                coordsList.Add(coordsList.First());
            }
            return new LineString(coordsList);
        }

        public static LineString PointReducedLineString(LineString originalLines, double tolerance)
        {
            if (originalLines.Coordinates.Count < 1)
            {
                throw new ArgumentOutOfRangeException("", "Coordinates can not be empty.");
            }

            var points = originalLines.Coordinates;
            var pointIndexesToKeep = DouglasPeuckerReduction(points.ToList(), tolerance);
            return new LineString(pointIndexesToKeep);
        }
        
        /// <summary>
        /// Keeps the first and last index, then lets the recursive overload add every index lying
        /// beyond tolerance from its chord. The indexes are sorted before output because recursion
        /// adds them out of path order.
        /// </summary>
        public static List<IPosition> DouglasPeuckerReduction(List<IPosition> points, //[(x1, y1), …, (xd, yd)]
            double tolerance)
        {
            // Null and lists of fewer than 35 points are returned as the same object, without
            // reduction.
            if (points == null || points.Count < 35)
            {
                return points;
            }

            int firstPoint = 0;
            int lastPoint = points.Count - 1;

            List<int> pointIndexsToKeep = new List<int>();
            pointIndexsToKeep.Add(firstPoint);
            pointIndexsToKeep.Add(lastPoint);

            // In a closed ring the first and last point are equal, so the chord would have zero
            // length. The search end moves back to the last distinct point, while the original
            // last index stays in the keep list, so the ring stays closed.
            while (points[firstPoint].Equals(points[lastPoint]))
            {
                lastPoint--;
            }
            
            DouglasPeuckerReduction(points, firstPoint, lastPoint, tolerance, ref pointIndexsToKeep);

            List<IPosition> returnPoints = new List<IPosition>();

            pointIndexsToKeep.Sort();
            foreach (int index in pointIndexsToKeep)
            {
                returnPoints.Add(points[index]);
            }

            return returnPoints;
        }

        /// <summary>
        /// Finds the point between firstPoint and lastPoint farthest from the line through both. If
        /// it lies beyond tolerance, it is kept and both halves are searched again; otherwise every
        /// point strictly between the ends is dropped.
        /// </summary>
        private static void DouglasPeuckerReduction(List<IPosition> points, int firstPoint, int lastPoint,
            double tolerance, ref List<int> pointIndexsToKeep)
        {
            double maxDistance = 0;
            int indexFarthest = 0;

            for (int index = firstPoint; index < lastPoint; index++)
            {
                double distance = PerpendicularDistance(points[firstPoint], points[lastPoint], points[index]);
                if (distance > maxDistance)
                {
                    maxDistance = distance;
                    indexFarthest = index;
                }
            }

            // The farthest point becomes the shared end of both halves, and each loop stops before
            // its last point, so the point is not picked and added twice.
            if (maxDistance > tolerance && indexFarthest != 0)
            {
                //Add the largest point that exceeds the tolerance
                pointIndexsToKeep.Add(indexFarthest);

                DouglasPeuckerReduction(points, firstPoint,
                    indexFarthest, tolerance, ref pointIndexsToKeep);

                DouglasPeuckerReduction(points, indexFarthest,
                    lastPoint, tolerance, ref pointIndexsToKeep);
            }
        }

        /// <summary>
        /// Gives the distance from point to the line through point1 and point2, using (latitude,
        /// longitude) as plane coordinates: twice the triangle area divided by the base. For point1
        /// (0,0), point2 (0,2) and point (1,1), area 1 and base 2 give height 1.
        /// </summary>
        public static double PerpendicularDistance
        (IPosition point1, IPosition point2, IPosition point)
        {
            //Area = |(1/2)(x1y2 + x2y3 + x3y1 - x2y1 - x3y2 - x1y3)|   *Area of triangle
            //Base = √((x1-x2)²+(x1-x2)²)                               *Base of Triangle*
            //Area = .5*Base*H                                          *Solve for height
            //Height = Area/.5/Base

            double area = Math.Abs(0.5 * (point1.Latitude * point2.Longitude + point2.Latitude * point.Longitude +
                                          point.Latitude * point1.Longitude - point2.Latitude * point1.Longitude - point.Latitude * point2.Longitude - point1.Latitude * point.Longitude));
            double bottom = Math.Sqrt(Math.Pow(point1.Latitude - point2.Latitude, 2) +
                                      Math.Pow(point1.Longitude - point2.Longitude, 2));
            double height = area / bottom * 2;

            return height;
        }
        
        

    }
}
