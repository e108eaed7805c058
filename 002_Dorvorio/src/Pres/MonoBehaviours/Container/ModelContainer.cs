/*
 * Holds inspector-assigned prefab references for the cluster renderer, the polygon edit view
 * indicator and custom map pins, so other code can instantiate them through one component.
 */
using Dorvorio.Pres.MonoBehaviours.Map.Content.Clusters;
using Dorvorio.Pres.MonoBehaviours.Map.MapTools;
using Dorvorio.Pres.MonoBehaviours.UI.Views.PolygonEditView;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Container
{
    public class ModelContainer : MonoBehaviour
    {
        [Header("Clusters")]
        public ClusterRenderer ClusterPrefab;

        [Header("Prefabs")]
        public EditViewInteractionBlock EditViewIndicatorPrefab;

        [Header("Custom pins")]
        public MapPinPrefab MapPinPrefab;
    }
}
