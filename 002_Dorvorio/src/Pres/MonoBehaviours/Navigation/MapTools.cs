using Dorvorio.Pres.Utils;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Navigation
{
    /// <summary>
    /// Helpers for the top-down map camera.
    /// </summary>
    public static class MapTools
    {
        /// <summary>
        /// The part of the map (x and z in world units) an orthographic camera looking straight
        /// down shows: its position plus or minus the half sizes of the view.
        /// </summary>
        public static RectBounds GetCameraEdges(Camera camera)
        {
            var halfHeight = camera.orthographicSize;
            var halfWidth = halfHeight * camera.aspect;
            var position = camera.transform.position;
            return new RectBounds(position.z + halfHeight, position.x - halfWidth, position.z - halfHeight, position.x + halfWidth);
        }
    }
}
