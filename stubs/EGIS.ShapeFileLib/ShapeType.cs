// Stand-in for EGIS.ShapeFileLib (Esri shapefile reader), written from this project's calls.
namespace EGIS.ShapeFileLib
{
    /// <summary>
    /// The Esri shape types, with their codes from the shapefile header.
    /// </summary>
    public enum ShapeType
    {
        /// <summary>No geometry.</summary>
        NullShape = 0,
        /// <summary>Single point.</summary>
        Point = 1,
        /// <summary>Lines.</summary>
        PolyLine = 3,
        /// <summary>Polygons.</summary>
        Polygon = 5,
        /// <summary>Point set.</summary>
        MultiPoint = 8,
        /// <summary>Point with Z.</summary>
        PointZ = 11,
        /// <summary>Lines with Z.</summary>
        PolyLineZ = 13,
        /// <summary>Polygons with Z.</summary>
        PolygonZ = 15,
        /// <summary>Point set with Z.</summary>
        MultiPointZ = 18,
        /// <summary>Point with measure.</summary>
        PointM = 21,
        /// <summary>Lines with measure.</summary>
        PolyLineM = 23,
        /// <summary>Polygons with measure.</summary>
        PolygonM = 25,
        /// <summary>Point set with measure.</summary>
        MultiPointM = 28,
        /// <summary>Multipatch.</summary>
        MultiPatch = 31
    }

    /// <summary>
    /// An axis-aligned rectangle in double precision.
    /// </summary>
    public struct RectangleD
    {
        /// <summary>Creates the rectangle from its corner and size.</summary>
        public RectangleD(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        /// <summary>Left edge.</summary>
        public double X { get; set; }
        /// <summary>Bottom edge.</summary>
        public double Y { get; set; }
        /// <summary>Width.</summary>
        public double Width { get; set; }
        /// <summary>Height.</summary>
        public double Height { get; set; }
        /// <summary>Left edge.</summary>
        public double Left => X;
        /// <summary>Right edge.</summary>
        public double Right => X + Width;
        /// <summary>Top edge (largest Y).</summary>
        public double Bottom => Y + Height;
        /// <summary>Top edge (smallest Y).</summary>
        public double Top => Y;

        /// <inheritdoc />
        public override string ToString() =>
            string.Format(System.Globalization.CultureInfo.InvariantCulture, "{{X={0},Y={1},Width={2},Height={3}}}", X, Y, Width, Height);
    }
}
