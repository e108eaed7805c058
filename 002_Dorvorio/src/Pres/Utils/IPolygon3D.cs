using UnityEngine;

namespace Dorvorio.Pres.Utils
{
    /// <summary>
    /// A polygon of 3D vertices that can be read by index.
    /// </summary>
    public interface IPolygon3D
    {
        int VertexCount { get; }

        Vector3 this[int index] { get; }
    }
}
