/*
 * Gives a length equal to the map camera's orthographic size times a fixed multiplier, so sizes
 * follow zoom. The camera is looked up once and shared by every instance.
 */
using Dorvorio.Pres.MonoBehaviours.Navigation;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Map.MapTools
{
    public class BaseOrthoScale
    {
        private static Camera _cam;
        private static Camera Cam => _cam ??= CameraManager.Instance.MapCamera.Camera;
        
        private readonly float _orthoSizeMultiplier;

        public float Value => Cam.orthographicSize * _orthoSizeMultiplier;
        
        public BaseOrthoScale(float orthoSizeMultiplier)
        {
            _orthoSizeMultiplier = orthoSizeMultiplier;
        }

    }
}
