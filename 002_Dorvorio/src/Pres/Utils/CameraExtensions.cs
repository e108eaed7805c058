using UnityEngine;

namespace Dorvorio.Pres.Utils
{
    /// <summary>
    /// Visibility checks of world points against a camera.
    /// </summary>
    public static class CameraExtensions
    {
        /// <summary>
        /// True when the world point lies in front of the camera and inside its view.
        /// </summary>
        public static bool IsVisibleByCamera(this Camera camera, Vector3 worldPosition)
        {
            if (camera == null) return false;
            Vector3 viewport = camera.WorldToViewportPoint(worldPosition);
            return viewport.z > 0 && viewport.x >= 0 && viewport.x <= 1 && viewport.y >= 0 && viewport.y <= 1;
        }
    }
}
