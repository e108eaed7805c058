using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using UnityEngine;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.Utils;
using Mapbox.Examples;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Search
{
    public class UseMapboxSearch : MonoBehaviour
    {
        [SerializeField]
        private ForwardGeocodeUserInput _forwardGeocoder;

        private Coroutine _reloadRoutine;
        private WaitForSeconds _wait;
        public void Awake()
        {
            _forwardGeocoder.OnGeocoderResponse += OnGeocoderResponseReceived;
            // One cached wait object, reused, so no new one is allocated per use.
            _wait = new WaitForSeconds(0.3f);
        }

        private void OnGeocoderResponseReceived(Mapbox.Geocoding.ForwardGeocodeResponse response)
        {
            // Null-conditional access means a null response, null features or an empty list all
            // skip the move.
            if (response?.Features?.Count > 0)
            {
                foreach (var gotoFeature in response.Features.Select(x => x.PlaceName))
                {
                    Debug.Log(gotoFeature);
                }

                // move the map to that coordinates
                var center = response.Features[0].Center;
                var worldPosition = MapManager.Instance.GeoToWorldPosition(center);
                var bbox = response.Features[0].Bbox;
                if (bbox != null)
                {
                    var bounds = bbox.Value;
                    var zoomRect = BoundsAround(bounds);

                    var minimumSize = 0.05f;
                    // Each offset part is zero or positive. It grows a side shorter than 0.05
                    // world units up to 0.05. For example, a width of 0.02 gives an offset of
                    // 0.03, so the size becomes 0.05.
                    var offset = new Vector2(Mathf.Max(minimumSize, zoomRect.width) - zoomRect.width, Mathf.Max(minimumSize, zoomRect.height) - zoomRect.height);
                    zoomRect.size += offset;
                    // Moving back by half the growth keeps the rect centred where it was.
                    zoomRect.position -= offset * .5f;

                    CameraManager.Instance.MapCamera.ZoomToRectAnimated(zoomRect);
                }
                else
                {
                    CameraManager.Instance.MapCamera.RepositionCameraAnimated(worldPosition);
                }
            }
        }

        private Rect BoundsAround(Mapbox.Utils.Vector2dBounds points)
        {
            // The south-west and north-east corners are turned into world x/z and used as the min
            // and max corners of the rect.
            var point1 = MapManager.Instance.GeoToWorldPosition(new Mapbox.Utils.Vector2d(points.South, points.West));
            var point2 = MapManager.Instance.GeoToWorldPosition(new Mapbox.Utils.Vector2d(points.North, points.East));

            return Rect.MinMaxRect(point1.x, point1.z, point2.x, point2.z);
        }
    }
}
