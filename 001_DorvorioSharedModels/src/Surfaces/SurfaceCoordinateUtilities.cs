using Dorvorio.Shared.Models.BELNEZA;
using Newtonsoft.Json;

namespace Dorvorio.Shared.Models.Surfaces
{
    /// <summary>
    ///     <para>Serializable values needed to regenerate parts of the surface.</para>
    /// </summary>
    public class SurfaceCoordinateUtilities
    {
        /// <value>
        ///     <para>The width of the geometrical surface in pixels.</para>
        /// </value>
        public int MaxWidth;
        
        /// <value>
        ///     <para>The height of the geometrical surface in pixels.</para>
        /// </value>
        public int MaxHeight;

        /// <value>
        ///     <para>The maximum and minimum utm values of the geospatial surface.</para>
        /// </value>
        public GdalMetaData.CornerCoordinatesClass SurfaceBoundaries;
        
        /// <value>
        ///     <para>The multiplier on the X avxis to make the geospatial surface fit the geometrical surface.</para>
        /// </value>
        public float ScaleX;
        
        /// <value>
        ///     <para>The multiplier on the Y axis to make the geospatial surface fit the geometrical surface.</para>
        /// </value>
        public float ScaleY;
        
        /// <summary>
        ///     <para>compacted from <see cref="Surface.SurfaceCoordinateUtilities"/></para>
        /// </summary>
        /// <value>
        ///     <para>The minimum XYZ values for the point cloud.</para>
        /// </value>
        public float MinX = float.MinValue;
        
        /// <summary>
        ///     <para>compacted from <see cref="Surface.SurfaceCoordinateUtilities"/></para>
        /// </summary>
        /// <value>
        ///     <para>The maximum XYZ values for the point cloud.</para>
        /// </value>
        public float MaxX = float.MaxValue;
        
        /// <summary>
        ///     <para>compacted from <see cref="Surface.SurfaceCoordinateUtilities"/></para>
        /// </summary>
        /// <value>
        ///     <para>The minimum XYZ values for the point cloud.</para>
        /// </value>
        public float MinY = float.MinValue;
        
        /// <summary>
        ///     <para>compacted from <see cref="Surface.SurfaceCoordinateUtilities"/></para>
        /// </summary>
        /// <value>
        ///     <para>The maximum XYZ values for the point cloud.</para>
        /// </value>
        public float MaxY  = float.MaxValue;
        
        /// <summary>
        ///     <para>compacted from <see cref="Surface.SurfaceCoordinateUtilities"/></para>
        /// </summary>
        /// <value>
        ///     <para>The minimum XYZ values for the point cloud.</para>
        /// </value>
        public float MinValueDepth = float.MinValue;
        
        /// <summary>
        ///     <para>compacted from <see cref="Surface.SurfaceCoordinateUtilities"/></para>
        /// </summary>
        /// <value>
        ///     <para>The maximum XYZ values for the point cloud.</para>
        /// </value>
        public float MaxValueDepth = float.MaxValue;

        /// <summary>
        /// Json.NET uses this constructor and binds its parameters to JSON keys by name, so
        /// renaming a parameter breaks loading that value; a missing key arrives as 0.
        /// </summary>
        [JsonConstructor]
        public SurfaceCoordinateUtilities(float minX, float maxX, float minY, float maxY, float minValueDepth, float maxValueDepth, 
            int maxWidth, int maxHeight, float scaleX, float scaleY, GdalMetaData.CornerCoordinatesClass surfaceBoundaries)
        {
            // Every field is assigned here and this is the only constructor, so the float.MinValue
            // and float.MaxValue initializers never survive construction.
            MinX = minX;
            MaxX = maxX;
            MinY = minY;
            MaxY = maxY;
            MinValueDepth = minValueDepth;
            MaxValueDepth = maxValueDepth;
            // Positional callers must keep the argument order: min and max for each axis and depth
            // first, then pixel size, scale and boundaries.
            MaxWidth = maxWidth;
            MaxHeight = maxHeight;
            // Stored without checks; zero or negative scales are accepted.
            ScaleX = scaleX;
            ScaleY = scaleY;
            // Stores the passed reference, not a copy, so later changes to that object show
            // through here.
            SurfaceBoundaries = surfaceBoundaries;
        }
    }
}
