/*
 * Holds axis-aligned bounds as four edges, with Top above Bottom, so Height is Top minus Bottom.
 * Helpers merge bounds and build, test and convert Unity Rects and Mapbox rectangles. RectBounds
 * can be built from two corners, a Rect, a JSON DTO or one repeated value. Combined and the Rect
 * builders grow min and max edges over their inputs, starting from infinities, and the Rect
 * builders return Rect.zero when nothing was added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Utils.PointTransformations;
using Dorvorio.Shared.Models.Internal.InfoPanels;
using UnityEngine;

#nullable enable

namespace Dorvorio.Pres.Utils
{
    [Serializable]
    public struct RectBounds : IEquatable<RectBounds>
    {
        public float Top; // Y sind verkehrt herum angeordnet ("höhere Koordinaten oben" -> invertAxis)
        public float Left;
        public float Bottom;
        public float Right;

        public Vector2 LeftTop => new Vector2(Left, Top);
        public Vector2 LeftBottom => new Vector2(Left, Bottom);
        public Vector2 RightBottom => new Vector2(Right, Bottom);
        public Vector2 RightTop => new Vector2(Right, Top);
        public Vector2 Center => LeftTop.Center(RightBottom);

        public float Width => Right - Left;
        public float Height => Top - Bottom;

        public Vector2 Size => new Vector2(Width, Height);

        /// <summary>
        /// Sets all four edges to the same value, which gives zero-size bounds; Zero uses this with
        /// 0.
        /// </summary>
        public RectBounds(float value) : this(Vector2.one * value, Vector2.one * value)
        {
        }

        public RectBounds(Vector2 leftBottom, Vector2 rightTop) : this(rightTop.y, leftBottom.x, leftBottom.y,
            rightTop.x)
        {
        }

        /// <summary>
        /// Top takes yMax and Bottom takes yMin, keeping Top at the larger y.
        /// </summary>
        public RectBounds(Rect rect) : this(rect.yMax, rect.xMin, rect.yMin, rect.xMax)
        {
        }

        /// <summary>
        ///  Konstruktor für RectBounds, das von anderen Skripten verwendet wird.
        ///  Akzeptiert ein RectBoundsJson-Objekt als Parameter.
        /// </summary>
        public RectBounds(RectBoundsJson dto) : this(dto.Top, dto.Left, dto.Bottom, dto.Right)
        {
        }

        /// <summary>
        /// Konstruktor für RectBounds, das von anderen Skripten verwendet wird.
        /// </summary>
        public RectBounds(float top, float left, float bottom, float right)
        {
            Top = top;
            Left = left;
            Bottom = bottom;
            Right = right;
        }

        public static RectBounds Zero => new RectBounds(0.0f);

        public Rect ToRect()
        {
            return new Rect(Left, Top, Width, Height);
        }

        public RectOffset ToRectOffset()
        {
            // Each edge is cast to int, which truncates toward zero: 2.7 becomes 2 and -2.7
            // becomes -2. RectOffset takes left, right, top and bottom in that order.
            return new RectOffset((int)Left, (int)Right, (int)Top, (int)Bottom);
        }

        /// <summary>
        /// Lets a RectBounds be passed where a RectOffset is expected, with the same truncation.
        /// </summary>
        public static implicit operator RectOffset(RectBounds rb)
        {
            return rb.ToRectOffset();
        }

        public override string ToString()
        {
            return $"(Top: {Top}, Bottom: {Bottom}, Left: {Left}, Right: {Right})";
        }

        /// <summary>
        /// Compares with float.Equals, so two NaN edges count as equal, unlike with ==.
        /// </summary>
        public bool Equals(RectBounds other)
        {
            return Top.Equals(other.Top) && Left.Equals(other.Left) && Bottom.Equals(other.Bottom) &&
                   Right.Equals(other.Right);
        }

        public override bool Equals(object obj)
        {
            if (obj is RectBounds other)
                return Equals(other);
            return false;
        }

        /// <summary>
        /// Mixes the four edge hashes in the same order that Equals compares them, multiplying by
        /// 397 before each XOR, so equal bounds hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = Top.GetHashCode();
            hash = (hash * 397) ^ Left.GetHashCode();
            hash = (hash * 397) ^ Bottom.GetHashCode();
            hash = (hash * 397) ^ Right.GetHashCode();
            return hash;
        }
    }

    public static class RectBoundsExtensions
    {
        /// <summary>
        /// Converts each RectTransform with GetRectBounds and merges the results with Combined.
        /// </summary>
        public static RectBounds GetCombinedRectBounds(this IEnumerable<RectTransform> rectTrs)
        {
            return rectTrs.Select(rt => rt.GetRectBounds()).Combined();
        }

        /// <summary>
        /// Takes the outermost edge on every side. (Top 5, Left 0, Bottom 1, Right 4) with (Top 3,
        /// Left -2, Bottom -1, Right 2) gives (Top 5, Left -2, Bottom -1, Right 4). An empty input
        /// returns the infinite start values, so Width and Height come out as negative infinity.
        /// </summary>
        public static RectBounds Combined(this IEnumerable<RectBounds> rectBounds)
        {
            var top = float.NegativeInfinity;
            var bottom = float.PositiveInfinity;
            var left = float.PositiveInfinity;
            var right = float.NegativeInfinity;

            foreach (var rb in rectBounds)
            {
                top = Mathf.Max(rb.Top, top);
                left = Mathf.Min(rb.Left, left);
                bottom = Mathf.Min(rb.Bottom, bottom);
                right = Mathf.Max(rb.Right, right);
            }

            return new RectBounds(top, left, bottom, right);
        }
    }

    /// <summary>
    /// Rect internally uses a coordinate system with (0, 0) in the top-left, while the coordinates in the dorvorio-a system are based on (0, 0) in the bottom-left.
    /// As the Unity Rect API is not suitable to express coordinates in dorvorio-a system, this class is intended as a supplement.
    /// </summary>
    public static class RectExtensions
    {
        /// <summary>
        /// Counts a point on any edge as inside, including at xMax and yMax.
        /// </summary>
        public static bool ContainsInclusive(this Rect rect, Vector2 point)
        {
            return (point.x >= rect.xMin && point.x <= rect.xMax) && (point.y >= rect.yMin && point.y <= rect.yMax);
        }

        /// <summary>
        /// True when b lies fully within a; shared edges are allowed.
        /// </summary>
        public static bool ContainsInclusive(this Rect a, Rect b)
        {
            return a.xMin <= b.xMin && a.xMax >= b.xMax && a.yMin <= b.yMin && a.yMax >= b.yMax;
        }
        
        /// <summary>
        /// Skips rects that fail IsValid and returns the smallest Rect around the rest, with top
        /// meaning the smaller y, as in Rect. If none is valid, left stays infinite and Rect.zero
        /// is returned.
        /// </summary>
        public static Rect Combine(this IEnumerable<Rect> rects)
        {
            float left = Mathf.Infinity;
            float right = Mathf.NegativeInfinity;
            float top = Mathf.Infinity;
            float bottom = Mathf.NegativeInfinity;
    
            foreach (var rect in rects)
            {
                if (rect.IsValid())
                {
                    left = Mathf.Min(left, rect.xMin);
                    right = Mathf.Max(right, rect.xMax);
                    top = Mathf.Min(top, rect.yMin);
                    bottom = Mathf.Max(bottom, rect.yMax);
                }
            }
            
            if (!left.Equals(Mathf.Infinity))
            {
                return Rect.MinMaxRect(left, top, right, bottom);
            }
            return Rect.zero;
        }

        /// <summary>
        /// A single point gives a Rect of zero width and height placed at that point.
        /// </summary>
        public static Rect CreateFrom(this Vector2 point)
        {
            float left = Mathf.Infinity;
            float right = Mathf.NegativeInfinity;
            float top = Mathf.Infinity;
            float bottom = Mathf.NegativeInfinity;

            left = Mathf.Min(left, point.x);
            right = Mathf.Max(right, point.x);
            top = Mathf.Min(top, point.y);
            bottom = Mathf.Max(bottom, point.y);

            if (!left.Equals(Mathf.Infinity))
            {
                return Rect.MinMaxRect(left, top, right, bottom);
            }

            return Rect.zero;
        }

        /// <summary>
        /// Empty input returns Rect.zero. The points (1,5) and (3,2) give xMin 1, yMin 2, width 2
        /// and height 3.
        /// </summary>
        public static Rect CreateFrom(this IEnumerable<Vector2> points)
        {
            float left = Mathf.Infinity;
            float right = Mathf.NegativeInfinity;
            float top = Mathf.Infinity;
            float bottom = Mathf.NegativeInfinity;

            foreach (var point in points)
            {
                left = Mathf.Min(left, point.x);
                right = Mathf.Max(right, point.x);
                top = Mathf.Min(top, point.y);
                bottom = Mathf.Max(bottom, point.y);
            }

            if (!left.Equals(Mathf.Infinity))
            {
                return Rect.MinMaxRect(left, top, right, bottom);
            }

            return Rect.zero;
        }

        /// <summary>
        /// This is not an extension method. It bounds x against z and ignores y, so 3D points are
        /// measured on the XZ plane.
        /// </summary>
        public static Rect CreateFrom(IEnumerable<Vector3> points)
        {
            float left = Mathf.Infinity;
            float right = Mathf.NegativeInfinity;
            float top = Mathf.Infinity;
            float bottom = Mathf.NegativeInfinity;

            foreach (var point in points)
            {
                left = Mathf.Min(left, point.x);
                right = Mathf.Max(right, point.x);
                top = Mathf.Min(top, point.z);
                bottom = Mathf.Max(bottom, point.z);
            }

            if (!left.Equals(Mathf.Infinity))
            {
                return Rect.MinMaxRect(left, top, right, bottom);
            }

            return Rect.zero;
        }

        /// <summary>
        /// Transforms the points with the given datum and zone, then bounds the result through
        /// CreateFrom.
        /// </summary>
        public static Rect CreateWithTransformation(IEnumerable<Vector3> points, string geodeticDatum, int utmZone,
            IPointTransformation transformation)
            => CreateFrom(transformation.Transform(points.ToArray(), geodeticDatum, utmZone));

        /// <summary>
        /// Expects topLeft to have the larger y: topLeft (0,10) and bottomRight (4,2) give size
        /// (4,8), placed at (0,10).
        /// </summary>
        public static Rect Create(Vector2 topLeft, Vector2 bottomRight)
        {
            var size = new Vector2(bottomRight.x - topLeft.x, topLeft.y - bottomRight.y);
            return new Rect(topLeft, size);
        }

        /// <summary>
        /// Places the Rect at (min.x, max.y), the top-left corner when y grows upward, with the
        /// bounds' width and height. ToRectXZ does the same with z as the vertical axis.
        /// </summary>
        public static Rect ToRectXY(this Bounds bounds) =>
            new Rect(bounds.min.x, bounds.max.y, bounds.max.x - bounds.min.x, bounds.max.y - bounds.min.y);

        public static Rect ToRectXZ(this Bounds bounds) =>
            new Rect(bounds.min.x, bounds.max.z, bounds.max.x - bounds.min.x, bounds.max.z - bounds.min.z);
        
        /// <summary>
        /// Works like the Rect Create above for Mapbox types, with the same top-left convention and
        /// size calculation.
        /// </summary>
        public static Mapbox.Utils.RectD Create(Mapbox.Utils.Vector2d topLeft, Mapbox.Utils.Vector2d bottomRight)
        {
            var size = new Mapbox.Utils.Vector2d(bottomRight.x - topLeft.x, topLeft.y - bottomRight.y);
            return new Mapbox.Utils.RectD(topLeft, size);
        }

        /// <summary>
        /// Returns true only when b lies entirely within a on both axes, edges included.
        /// </summary>
        public static bool Intersect(this Mapbox.Utils.RectD a, Mapbox.Utils.RectD b)
        {
            return a.Min.x <= b.Min.x && a.Max.x >= b.Max.x && a.Min.y <= b.Min.y && a.Max.y >= b.Max.y;
        }
        
        /// <summary>
        /// Both width and height must pass IsValidValue.
        /// </summary>
        public static bool IsValid(this Rect rect)
        {
            return rect.width.IsValidValue() && rect.height.IsValidValue();
        }
    }
    
    public static class Vector2dBoundsExtensions
    {
         /// <summary>
         /// True only when b's south-west and north-east corners both lie within a, edges included.
         /// </summary>
         public static bool Intersect(this Mapbox.Utils.Vector2dBounds a, Mapbox.Utils.Vector2dBounds b)
        {
            return a.SouthWest.x <= b.SouthWest.x && a.NorthEast.x >= b.NorthEast.x && a.SouthWest.y <= b.SouthWest.y && a.NorthEast.y >= b.NorthEast.y;
        }
    }
    
    
}
