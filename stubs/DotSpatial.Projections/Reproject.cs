// Stand-in for DotSpatial.Projections (coordinate reprojection), written from this project's calls.
using ProjNet.CoordinateSystems.Transformations;

namespace DotSpatial.Projections
{
    /// <summary>
    /// Reprojects interleaved x/y coordinates in place from one projection to another.
    /// </summary>
    public static class Reproject
    {
        private static readonly CoordinateTransformationFactory Factory = new CoordinateTransformationFactory();

        /// <summary>
        /// Reprojects <paramref name="numPoints"/> points starting at point <paramref name="startIndex"/>.
        /// <paramref name="xy"/> holds x0, y0, x1, y1... (longitude first for lat/lon systems);
        /// <paramref name="z"/> holds one height per point and may be null.
        /// </summary>
        public static void ReprojectPoints(double[] xy, double[] z, ProjectionInfo source, ProjectionInfo dest, int startIndex, int numPoints)
        {
            var transform = Factory.CreateFromCoordinateSystems(source.CoordinateSystem, dest.CoordinateSystem).MathTransform;
            for (int i = startIndex; i < startIndex + numPoints; i++)
            {
                double x = xy[i * 2];
                double y = xy[i * 2 + 1];
                double h = z != null && i < z.Length ? z[i] : 0d;
                transform.Transform(ref x, ref y, ref h);
                xy[i * 2] = x;
                xy[i * 2 + 1] = y;
                if (z != null && i < z.Length)
                {
                    z[i] = h;
                }
            }
        }
    }
}
