using Dorvorio.Pres.MonoBehaviours.Navigation;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components
{
    /// <summary>
    /// A UI element that follows a point in the world: each frame it is placed on the screen
    /// position of WorldPosition, and (unless disabled) hidden while that point is behind or
    /// outside the camera.
    /// </summary>
    public abstract class WorldBasedUi : MonoBehaviour
    {
        private RectTransform _rectTr;

        /// <summary>The element's rect.</summary>
        public RectTransform RectTr => _rectTr ??= GetComponent<RectTransform>();

        /// <summary>The world point the element follows.</summary>
        public Vector3 WorldPosition { get; set; }

        /// <summary>When true the element stays shown wherever the point is.</summary>
        public bool DisableGetVisibleByCamera { get; set; }

        /// <summary>True when the point was in front of the camera and inside its view last frame.</summary>
        public bool IsVisibleByCamera { get; private set; } = true;

        /// <summary>
        /// Places the element on the point's screen position.
        /// </summary>
        protected virtual void LateUpdate()
        {
            var cameraManager = CameraManager.Instance;
            var camera = cameraManager != null ? cameraManager.Camera : Camera.main;
            if (camera == null)
            {
                return;
            }

            Vector3 viewport = camera.WorldToViewportPoint(WorldPosition);
            IsVisibleByCamera = viewport.z > 0 && viewport.x >= 0 && viewport.x <= 1 && viewport.y >= 0 && viewport.y <= 1;

            Vector3 screen = camera.WorldToScreenPoint(WorldPosition);
            RectTr.position = new Vector3(screen.x, screen.y, RectTr.position.z);

            if (!DisableGetVisibleByCamera)
            {
                foreach (Transform child in transform)
                {
                    child.gameObject.SetActive(IsVisibleByCamera);
                }
            }
        }
    }
}
