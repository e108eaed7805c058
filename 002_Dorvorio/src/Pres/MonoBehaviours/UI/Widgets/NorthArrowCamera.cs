using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Widgets
{
    /// <summary>
    /// The camera that films the north arrow model: every frame it takes the main camera's
    /// orientation and stands at a fixed distance from the arrow's pivot, so the arrow is seen
    /// from the same angle as the map.
    /// </summary>
    public class NorthArrowCamera : MonoBehaviour
    {
        [SerializeField] private Transform _pivot;
        [SerializeField] private float _distance = 10f;

        private void LateUpdate()
        {
            var main = Camera.main;
            if (main == null || _pivot == null) return;
            var rotation = main.transform.rotation;
            transform.rotation = rotation;
            transform.position = _pivot.position - rotation * Vector3.forward * _distance;
        }
    }
}
