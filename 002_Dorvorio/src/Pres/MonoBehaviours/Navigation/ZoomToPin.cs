/*
 * Component on an object with a box collider that stores a pin's latitude and longitude, set
 * through Init.
 */
using Dorvorio.Core.Managers;
using Mapbox.Utils;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Navigation
{
    [RequireComponent(typeof(BoxCollider))]
    public class ZoomToPin : MonoBehaviour
    {
        public Vector2d LatLon;

        public void Init(Vector2d pinPos)
        {
            this.LatLon = pinPos;
        }

        public void OnMouseDown()
        {
        }
    }
}
