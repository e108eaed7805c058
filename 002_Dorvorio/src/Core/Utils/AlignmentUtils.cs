using System.Collections.Generic;
using UnityEngine;

namespace Dorvorio.Core.Utils
{
    /// <summary>
    /// Conversions between sides, corners and axes.
    /// </summary>
    public static class AlignmentUtils
    {
        /// <summary>
        /// The four sides.
        /// </summary>
        public static readonly Alignment[] AlignmentEdges = { Alignment.Left, Alignment.Right, Alignment.Top, Alignment.Bottom };

        /// <summary>
        /// The side across; None stays None.
        /// </summary>
        public static Alignment Opposite(this Alignment alignment)
        {
            switch (alignment)
            {
                case Alignment.Left: return Alignment.Right;
                case Alignment.Right: return Alignment.Left;
                case Alignment.Top: return Alignment.Bottom;
                case Alignment.Bottom: return Alignment.Top;
                default: return Alignment.None;
            }
        }

        /// <summary>
        /// The other axis.
        /// </summary>
        public static AlignmentAxis Opposite(this AlignmentAxis axis)
        {
            return axis == AlignmentAxis.Horizontal ? AlignmentAxis.Vertical : AlignmentAxis.Horizontal;
        }

        /// <summary>
        /// True for the four corners.
        /// </summary>
        public static bool IsCorner(this CornerAlignment alignment)
        {
            return alignment == CornerAlignment.TopLeft || alignment == CornerAlignment.TopRight ||
                   alignment == CornerAlignment.BottomLeft || alignment == CornerAlignment.BottomRight;
        }

        /// <summary>
        /// The side of a side value; corners and None give None.
        /// </summary>
        public static Alignment GetAlignment(this CornerAlignment alignment)
        {
            switch (alignment)
            {
                case CornerAlignment.Left: return Alignment.Left;
                case CornerAlignment.Right: return Alignment.Right;
                case CornerAlignment.Top: return Alignment.Top;
                case CornerAlignment.Bottom: return Alignment.Bottom;
                default: return Alignment.None;
            }
        }

        /// <summary>
        /// The same side as a corner alignment value.
        /// </summary>
        public static CornerAlignment GetCornerAlignment(this Alignment alignment)
        {
            switch (alignment)
            {
                case Alignment.Left: return CornerAlignment.Left;
                case Alignment.Right: return CornerAlignment.Right;
                case Alignment.Top: return CornerAlignment.Top;
                case Alignment.Bottom: return CornerAlignment.Bottom;
                default: return CornerAlignment.None;
            }
        }

        /// <summary>
        /// The sides joined: one side gives that side, a vertical and a horizontal side give their
        /// corner. Opposite sides, more than two sides or none give None.
        /// </summary>
        public static CornerAlignment GetCornerAlignment(this IEnumerable<Alignment> alignments)
        {
            var result = CornerAlignment.None;
            var count = 0;
            foreach (var alignment in alignments)
            {
                if (alignment == Alignment.None) continue;
                result |= alignment.GetCornerAlignment();
                count++;
            }

            if (count == 0 || count > 2) return CornerAlignment.None;
            if (count == 1) return result;
            return result.IsCorner() ? result : CornerAlignment.None;
        }

        /// <summary>
        /// Offset of the given length towards the side (y up); None gives zero.
        /// </summary>
        public static Vector2 GetOffset(this Alignment alignment, float spacing)
        {
            switch (alignment)
            {
                case Alignment.Left: return new Vector2(-spacing, 0);
                case Alignment.Right: return new Vector2(spacing, 0);
                case Alignment.Top: return new Vector2(0, spacing);
                case Alignment.Bottom: return new Vector2(0, -spacing);
                default: return Vector2.zero;
            }
        }

        /// <summary>
        /// The axis a side lies across: Left and Right are horizontal, the rest vertical.
        /// </summary>
        public static AlignmentAxis GetAxis(this Alignment alignment)
        {
            return alignment == Alignment.Left || alignment == Alignment.Right
                ? AlignmentAxis.Horizontal
                : AlignmentAxis.Vertical;
        }

        /// <summary>
        /// Unit steps towards the sides of the value (y up); a corner gives both steps.
        /// </summary>
        public static Vector2 Vector(this CornerAlignment alignment)
        {
            var x = ((alignment & CornerAlignment.Right) != 0 ? 1 : 0) - ((alignment & CornerAlignment.Left) != 0 ? 1 : 0);
            var y = ((alignment & CornerAlignment.Top) != 0 ? 1 : 0) - ((alignment & CornerAlignment.Bottom) != 0 ? 1 : 0);
            return new Vector2(x, y);
        }

        /// <summary>
        /// The sides or corner across; None stays None.
        /// </summary>
        public static CornerAlignment Opposite(this CornerAlignment alignment)
        {
            var result = CornerAlignment.None;
            if ((alignment & CornerAlignment.Left) != 0) result |= CornerAlignment.Right;
            if ((alignment & CornerAlignment.Right) != 0) result |= CornerAlignment.Left;
            if ((alignment & CornerAlignment.Top) != 0) result |= CornerAlignment.Bottom;
            if ((alignment & CornerAlignment.Bottom) != 0) result |= CornerAlignment.Top;
            return result;
        }

        /// <summary>
        /// True when the sides join into a corner (one vertical and one horizontal side).
        /// </summary>
        public static bool IsValidCorner(this Alignment[] alignments)
        {
            return alignments.GetCornerAlignment().IsCorner();
        }
    }
}
