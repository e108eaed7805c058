using UnityEngine;

namespace Dorvorio.Core.Utils.PointTransformations
{
    /// <summary>
    /// Transforms points given in a geodetic datum and UTM zone.
    /// </summary>
    public interface IPointTransformation
    {
        Vector3[] Transform(Vector3[] points, string geodeticDatum, int utmZone);
    }
}
