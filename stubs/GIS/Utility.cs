// Stand-in for the GIS utility library (line simplification), written from this project's calls.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GIS
{
    /// <summary>
    /// Line simplification.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Douglas-Peucker reduction: keeps the end points and every point farther than
        /// <paramref name="tolerance"/> from the line between the points kept around it, in order.
        /// </summary>
        public static List<Vector2> DouglasPeuckerReduction(List<Vector2> points, double tolerance)
        {
            if (points == null || points.Count < 3)
            {
                return points == null ? new List<Vector2>() : new List<Vector2>(points);
            }

            int first = 0;
            int last = points.Count - 1;
            // A closed line (last equals first) is reduced against the last distinct point.
            while (last > first && points[first] == points[last])
            {
                last--;
            }

            var keep = new List<int> { first, last };
            Reduce(points, first, last, tolerance, keep);
            keep.Sort();

            var result = new List<Vector2>(keep.Count);
            foreach (int index in keep)
            {
                result.Add(points[index]);
            }
            return result;
        }

        private static void Reduce(List<Vector2> points, int first, int last, double tolerance, List<int> keep)
        {
            double maxDistance = 0;
            int farthest = 0;
            for (int i = first + 1; i < last; i++)
            {
                double distance = PerpendicularDistance(points[first], points[last], points[i]);
                if (distance > maxDistance)
                {
                    maxDistance = distance;
                    farthest = i;
                }
            }

            if (maxDistance > tolerance && farthest != 0)
            {
                keep.Add(farthest);
                Reduce(points, first, farthest, tolerance, keep);
                Reduce(points, farthest, last, tolerance, keep);
            }
        }

        private static double PerpendicularDistance(Vector2 a, Vector2 b, Vector2 p)
        {
            double dx = b.x - a.x, dy = b.y - a.y;
            double length = Math.Sqrt(dx * dx + dy * dy);
            if (length == 0)
            {
                double px = p.x - a.x, py = p.y - a.y;
                return Math.Sqrt(px * px + py * py);
            }
            return Math.Abs(dx * (a.y - p.y) - (a.x - p.x) * dy) / length;
        }
    }
}
