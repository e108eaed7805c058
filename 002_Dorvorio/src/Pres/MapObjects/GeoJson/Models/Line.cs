using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Pres.MapObjects.Geometry;
using Dorvorio.Pres.Utils;
using UnityEngine;

namespace Dorvorio.Pres.MapObjects.GeoJson.Models
{
    /// <summary>
    /// A polyline in 2D world (map) positions, projected from lat/lon vertices. Enumerates its
    /// points in order, so it can be handed to the line objects as is.
    /// </summary>
    public class Line : IEnumerable<Vector2>
    {
        private readonly Vector2[] _points;

        public int Count => _points.Length;
        public Vector2 this[int index] => _points[index];

        public Line(Vector2[] worldPoints)
        {
            _points = worldPoints;
        }

        /// <summary>One world line per lat/lon line, in order.</summary>
        public static Line[] Create(LatLonLine[] lines)
        {
            return lines.Select(l => FromLatLon(l.Vertices)).ToArray();
        }

        /// <summary>
        /// One world line per polygon (its outer ring), in order, so index i matches the polygon's
        /// mesh i.
        /// </summary>
        public static Line[] Create(LatLonPolygon[] polygons)
        {
            return polygons.Select(p => FromLatLon(p.Vertices)).ToArray();
        }

        private static Line FromLatLon(IEnumerable<Mapbox.Utils.Vector2d> vertices)
        {
            // Vertices hold x = longitude, y = latitude, as GeoConversions expects.
            Vector2[] points = vertices.Select(v => new Vector2((float)v.x, (float)v.y)).ToArray();
            return new Line(GeoConversions.LatLonToMercatorMapbox(points));
        }

        /// <summary>
        /// True when the world position lies within pointSize of a segment of any of the lines.
        /// </summary>
        public static bool Intersects(Line[] lines, Vector2 worldPosition, float pointSize)
        {
            foreach (Line line in lines)
            {
                if (line.Intersects(worldPosition, pointSize))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when the world position lies within pointSize of one of the segments (or of the
        /// single point).
        /// </summary>
        public bool Intersects(Vector2 worldPosition, float pointSize)
        {
            if (_points.Length == 1)
            {
                return Vector2.Distance(_points[0], worldPosition) <= pointSize;
            }
            for (int i = 0; i < _points.Length - 1; i++)
            {
                if (DistanceToSegment(worldPosition, _points[i], _points[i + 1]) <= pointSize)
                {
                    return true;
                }
            }
            return false;
        }

        private static float DistanceToSegment(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 ab = b - a;
            float lengthSquared = ab.sqrMagnitude;
            if (lengthSquared <= 0f)
            {
                return Vector2.Distance(p, a);
            }
            float t = Mathf.Clamp01(Vector2.Dot(p - a, ab) / lengthSquared);
            return Vector2.Distance(p, a + ab * t);
        }

        public IEnumerator<Vector2> GetEnumerator() => ((IEnumerable<Vector2>)_points).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
