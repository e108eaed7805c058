/*
 * Describes a polygon tool by name, its point array, and fill and outline colours.
 */
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Map.MapTools
{
    public interface IPolygonTool
    {
        string ToolName { get; }
        Vector3[] ToolPoints { get; }
        Color FillColor { get; }
        Color OutlineColor { get; }
    }
}
