using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Map.Content.WellboreHeatmap
{
    /// <summary>
    /// The prefab component that places the contour labels of a wellbore heatmap. The container
    /// only holds the prefab; nothing in the program creates or calls it.
    /// </summary>
    public class ContoursLabelsController : MonoBehaviour
    {
    }
}
