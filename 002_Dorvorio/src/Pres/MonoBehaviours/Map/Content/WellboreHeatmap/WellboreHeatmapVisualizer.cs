using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Map.Content.WellboreHeatmap
{
    /// <summary>
    /// The prefab component that draws a wellbore heatmap on the map. The container only holds the
    /// prefab; nothing in the program creates or calls it.
    /// </summary>
    public class WellboreHeatmapVisualizer : MonoBehaviour
    {
    }
}
