/*
 * Holds fixed scale, size and camera speed constants for scene visualization; the component has no
 * behavior.
 */
namespace Dorvorio.Pres.SceneObjects
{
    using UnityEngine;

    public class VisualizationMultipliers : MonoBehaviour
    {
        public const float Radius = 6.41f;
        public const float Circumference = 40.075f;
        public const float ScaleMultiplier = 159.7f;
        public const float CameraAnimationSpeed = 2f;
    }
}
