/*
 * Builds surface coordinate utilities from GDAL metadata or from a ZMap+ header, passing the base
 * class bounds, depth range, grid size, per-axis scales and corner strings. Corners and size
 * arrive as "x,y" strings that DeserializeCoordinate parses, and the ZMap+ path writes its corners
 * in that same format. Every constructor ends with InvertMinMaxDepth, which may negate and swap
 * the depth range after the base has stored it. One constructor also keeps a 2D surface object and
 * its vertices.
 */
using System;
using System.Globalization;
using Dorvorio.Core.DataTypes.ZMapPlus;
using Dorvorio.Surfaces;
using Dorvorio.Shared.Models.Surfaces;
using UnityEngine;

namespace Dorvorio.Pres.Surfaces
{
    public class SurfaceCoordinateUtilitiesClient: SurfaceCoordinateUtilities
    {
        /// <summary>
        /// Set only by the constructor that takes a SurfaceObject2D; like _surfaceObject2D, it
        /// stays null with the other constructors.
        /// </summary>
        private readonly Vector3[] _originalVertices;
        private SurfaceObject2D _surfaceObject2D;
        
        /// <summary>
        /// Bounds come from the LowerLeft and UpperRight corners and size is read as
        /// "columns,rows". The x scale is (columns - 1) / (UpperRight.x - LowerLeft.x): 101 columns
        /// over x 0 to 500 give 100/500 = 0.2. The y scale divides by LowerLeft.y - UpperRight.y,
        /// so 51 rows over y 1000 to 2000 give 50/-1000 = -0.05. A malformed corner parses as zero,
        /// and with float division a zero extent gives an infinite or NaN scale instead of an
        /// exception.
        /// </summary>
        public SurfaceCoordinateUtilitiesClient(GdalMetaData surfaceMetadata) : 
            base(
                DeserializeCoordinate(surfaceMetadata.CornerCoordinates.LowerLeft).x,
                DeserializeCoordinate(surfaceMetadata.CornerCoordinates.UpperRight).x,
                DeserializeCoordinate(surfaceMetadata.CornerCoordinates.UpperRight).y,
                DeserializeCoordinate(surfaceMetadata.CornerCoordinates.LowerLeft).y,
                (float)surfaceMetadata.Band1_Statistics_Min,
                (float)surfaceMetadata.Band1_Statistics_Max,
                (int)DeserializeCoordinate(surfaceMetadata.Size).x,
                (int)DeserializeCoordinate(surfaceMetadata.Size).y,
                ((int)DeserializeCoordinate(surfaceMetadata.Size).x - 1) / 
                (DeserializeCoordinate(surfaceMetadata.CornerCoordinates.UpperRight).x -
                 DeserializeCoordinate(surfaceMetadata.CornerCoordinates.LowerLeft).x),
                ((int)DeserializeCoordinate(surfaceMetadata.Size).y - 1) / 
                (DeserializeCoordinate(surfaceMetadata.CornerCoordinates.LowerLeft).y -
                 DeserializeCoordinate(surfaceMetadata.CornerCoordinates.UpperRight).y), 
            surfaceMetadata.CornerCoordinates
        )
        {
            // Runs after the base constructor, so it adjusts the depth values the base has already
            // stored.
            InvertMinMaxDepth();
        }
        
        /// <summary>
        /// The grid of a ZMap+ file, from its header's bounds, node counts and depth range; the
        /// scales follow the GDAL constructor (nodes per unit, y running from top to bottom).
        /// </summary>
        public SurfaceCoordinateUtilitiesClient(ZMapPlusHeaderDTO header) :
            base(header.MinX, header.MaxX, header.MaxY, header.MinY,
                header.MinDepth, header.MaxDepth,
                header.NumColumns, header.NumRows,
                (header.NumColumns - 1) / (header.MaxX - header.MinX),
                (header.NumRows - 1) / (header.MinY - header.MaxY),
                new GdalMetaData.CornerCoordinatesClass
                {
                    UpperLeft = FormatCoordinate(header.MinX, header.MaxY),
                    LowerLeft = FormatCoordinate(header.MinX, header.MinY),
                    UpperRight = FormatCoordinate(header.MaxX, header.MaxY),
                    LowerRight = FormatCoordinate(header.MaxX, header.MinY)
                })
        {
            InvertMinMaxDepth();
        }

        /// <summary>
        /// Invariant culture keeps '.' as the decimal point, so the comma split in
        /// DeserializeCoordinate reads the pair back in any locale.
        /// </summary>
        private static string FormatCoordinate(float x, float y) =>
            x.ToString(CultureInfo.InvariantCulture) + "," + y.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Same bounds and scales as the metadata-only constructor, plus the 2D surface object and
        /// its Vertices as read at construction.
        /// </summary>
        public SurfaceCoordinateUtilitiesClient(GdalMetaData surfaceMetadata, SurfaceObject2D surfaceObject2D) : 
            base(DeserializeCoordinate(surfaceMetadata.CornerCoordinates.LowerLeft).x,
                DeserializeCoordinate(surfaceMetadata.CornerCoordinates.UpperRight).x,
                DeserializeCoordinate(surfaceMetadata.CornerCoordinates.UpperRight).y,
                DeserializeCoordinate(surfaceMetadata.CornerCoordinates.LowerLeft).y,
                (float)surfaceMetadata.Band1_Statistics_Min,
                (float)surfaceMetadata.Band1_Statistics_Max,
                (int)DeserializeCoordinate(surfaceMetadata.Size).x,
                (int)DeserializeCoordinate(surfaceMetadata.Size).y,
                ((int)DeserializeCoordinate(surfaceMetadata.Size).x - 1) / 
                (DeserializeCoordinate(surfaceMetadata.CornerCoordinates.UpperRight).x -
                 DeserializeCoordinate(surfaceMetadata.CornerCoordinates.LowerLeft).x),
                ((int)DeserializeCoordinate(surfaceMetadata.Size).y - 1) / 
                (DeserializeCoordinate(surfaceMetadata.CornerCoordinates.LowerLeft).y -
                 DeserializeCoordinate(surfaceMetadata.CornerCoordinates.UpperRight).y),
            surfaceMetadata.CornerCoordinates
            )
        {
            _surfaceObject2D = surfaceObject2D;
            _originalVertices = surfaceObject2D.Vertices;
            InvertMinMaxDepth();
        }

        /// <summary>
        /// Expects exactly two comma-separated invariant-culture floats: "12.5,-3" gives (12.5,
        /// -3). Anything else logs an error and returns (0, 0) rather than throwing.
        /// </summary>
        private static Vector2 DeserializeCoordinate(string value)
        {
            var parts = value.Split(',');
            if (parts.Length == 2 && float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture,
                    out var x) &&
                float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var y))
                return new Vector2(x, y);
            Debug.LogError("Invalid coordinate format: " + value);
            return Vector2.zero;
        }
        
        /// <summary>
        /// When both depths lie within 1..255 they stay as they are. When both are otherwise
        /// non-negative (including 0 or above 255), each is negated and they are swapped: min 100
        /// and max 2500 become min -2500 and max -100. When both are non-positive and min exceeds
        /// max, the same negate-and-swap runs. Mixed signs and already-ordered non-positive pairs
        /// stay unchanged.
        /// </summary>
        private void InvertMinMaxDepth()
        {
            if (MinValueDepth >= 1 && MinValueDepth <= 255 && 
                MaxValueDepth >= 1 && MaxValueDepth <= 255)
            {
                return;
            }
            if (MinValueDepth >= 0 && MaxValueDepth >= 0)
            {
                var temMinValueDepth = -MinValueDepth;
                MinValueDepth = -MaxValueDepth;
                MaxValueDepth = temMinValueDepth;
            }
            else if (MinValueDepth <= 0 && MaxValueDepth <= 0 )
            {
                if (MinValueDepth > MaxValueDepth)
                {
                    var temMinValueDepth = -MinValueDepth;
                    MinValueDepth = -MaxValueDepth;
                    MaxValueDepth = temMinValueDepth;
                }
            }
        }
    }
}
