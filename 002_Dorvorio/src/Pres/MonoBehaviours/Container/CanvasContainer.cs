/*
 * Holds inspector-assigned references to the main canvas and loading screen canvas prefabs.
 */
using Dorvorio.Pres.MonoBehaviours.UI.Canvases;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Container
{
    public class CanvasContainer : MonoBehaviour
    {
        public MainCanvas MainCanvasPrefab;

        public LoadingScreenCanvas _loadingScreenCanvasPrefab;
    }
}
