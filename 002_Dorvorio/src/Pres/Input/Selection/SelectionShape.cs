/*
 * Base for drag selection shapes: subclasses receive start, update and end calls with geographic
 * positions, share one static stroke style, and convert positions to screen pixels through the
 * map's world position and the map camera, with the depth dropped by the Vector2 conversion.
 */
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Mapbox.Utils;
using PrimitiveUI;
using UnityEngine;

namespace Dorvorio.Pres.Input.Selection
{
    public abstract class SelectionShape
    {
        protected static StrokeStyle _borderStyle { get; private set; }

        public abstract void StartSelection(Vector2d startPosLatLong);
        public abstract void UpdateSelection(Vector2d latLong);
        public abstract void EndSelection(Vector2d endPosLatLong);

        public static void SetStrokeStyle(StrokeStyle strokeStyle)
        {
            _borderStyle = strokeStyle;
        }

        protected Vector2 GeoToScreenPosition(Vector2d latLong)
        {
            return CameraManager.Instance.MapCamera.Camera.WorldToScreenPoint(Core.Managers.AppManagers.MapManager.Instance.GeoToWorldPosition(latLong));
        }
    }
}
