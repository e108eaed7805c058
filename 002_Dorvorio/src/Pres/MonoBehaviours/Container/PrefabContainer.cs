/*
 * Gathers the other container components under one inspector-assigned root, so code holding a
 * single reference can reach the model, font, well symbol, image, UI and visualizer assets through
 * it.
 */
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Container
{
    public class PrefabContainer : MonoBehaviour
    {
        [Header("Models")]
        public ModelContainer ModelContainer;

        [Header("Fonts")] 
        public FontContainer FontContainer;

        [Header("Symbols")] 
        public WellSymbolsContainer WellSymbolsContainer;

        [Header("Images")]
        public ImageContainer ImageContainer;

        [Header("UI Elements:")] 
        public UiContainer UiContainer;

        [Header("Visualizer prefabs:")]
        public VisualizerPrefabContainer VisualizerContainer;
    }
}
