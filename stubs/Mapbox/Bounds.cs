// Stand-in for the Mapbox Unity SDK (maps and geo utilities), written from this project's calls.
using System;

namespace Mapbox.Utils
{
    /// <summary>
    /// Geographic bounds from the south-west to the north-east corner (x is latitude, y longitude).
    /// </summary>
    [Serializable]
    public struct Vector2dBounds
    {
        /// <summary>South-west corner.</summary>
        public Vector2d SouthWest;

        /// <summary>North-east corner.</summary>
        public Vector2d NorthEast;

        /// <summary>Creates the bounds from its corners.</summary>
        public Vector2dBounds(Vector2d sw, Vector2d ne)
        {
            SouthWest = sw;
            NorthEast = ne;
        }

        /// <summary>Southern latitude.</summary>
        public double South => SouthWest.x;

        /// <summary>Western longitude.</summary>
        public double West => SouthWest.y;

        /// <summary>Northern latitude.</summary>
        public double North => NorthEast.x;

        /// <summary>Eastern longitude.</summary>
        public double East => NorthEast.y;

        /// <summary>Centre of the bounds.</summary>
        public Vector2d Center => new Vector2d((SouthWest.x + NorthEast.x) / 2d, (SouthWest.y + NorthEast.y) / 2d);

        /// <summary>Whether the point lies inside, edges included.</summary>
        public bool Contains(Vector2d point) =>
            point.x >= SouthWest.x && point.x <= NorthEast.x && point.y >= SouthWest.y && point.y <= NorthEast.y;

        /// <summary>The bounds as a GeoJSON bbox: [west, south, east, north].</summary>
        public double[] ToArray() => new[] { West, South, East, North };

        /// <inheritdoc />
        public override string ToString() => SouthWest + ", " + NorthEast;
    }

    /// <summary>
    /// A double-precision rectangle from a corner and a size.
    /// </summary>
    public struct RectD
    {
        /// <summary>Creates the rectangle from its minimum corner and its size.</summary>
        public RectD(Vector2d min, Vector2d size)
        {
            Min = min;
            Size = size;
            Max = min + size;
            Center = new Vector2d(min.x + size.x / 2d, min.y + size.y / 2d);
        }

        /// <summary>Minimum corner.</summary>
        public Vector2d Min { get; }

        /// <summary>Maximum corner (Min + Size).</summary>
        public Vector2d Max { get; }

        /// <summary>Size.</summary>
        public Vector2d Size { get; }

        /// <summary>Centre.</summary>
        public Vector2d Center { get; }

        /// <summary>Whether the point lies inside, edges included.</summary>
        public bool Contains(Vector2d point) =>
            point.x >= Math.Min(Min.x, Max.x) && point.x <= Math.Max(Min.x, Max.x) &&
            point.y >= Math.Min(Min.y, Max.y) && point.y <= Math.Max(Min.y, Max.y);
    }
}
