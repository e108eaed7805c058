using Dorvorio.Pres.MonoBehaviours.Navigation;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Map.Content.Modifiers
{
    /// <summary>
    /// How many world units one screen pixel covers at a point, for the active camera: from the
    /// orthographic size, or from the distance and field of view.
    /// </summary>
    public static class ScreenScale
    {
        /// <summary>World units per pixel at the given world position.</summary>
        public static float WorldUnitsPerPixel(Vector3 position)
        {
            var cameraManager = CameraManager.Instance;
            var camera = cameraManager != null ? cameraManager.Camera : Camera.main;
            if (camera == null || Screen.height <= 0)
            {
                return 1f;
            }
            if (camera.orthographic)
            {
                return camera.orthographicSize * 2f / Screen.height;
            }
            var distance = Vector3.Distance(camera.transform.position, position);
            return 2f * distance * Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad) / Screen.height;
        }
    }
}
