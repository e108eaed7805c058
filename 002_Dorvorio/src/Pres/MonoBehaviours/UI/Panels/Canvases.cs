using Dorvorio.Pres.MonoBehaviours.Container;
using Dorvorio.Pres.MonoBehaviours.UI.Canvases;
using UnityEngine.Rendering;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels
{
    /// <summary>
    /// Handles the initialization of the "scene canvases".
    /// i.e. the canvases that exist within the main/lab scene
    /// and not in the splash/login scenes.
    /// </summary>
    public class Canvases
    {
        /// <summary>
        /// The main canvas that is open at all times unless
        /// the main scene is transitioned away.
        /// </summary>
        public MainCanvas MainCanvas { get; private set; }

        /// <summary>
        /// The container argument is not used. The prefab comes from the first CanvasContainer
        /// found in the loaded scene, so one must exist before Init.
        /// </summary>
        public void Init(UiContainer container)
        {
            MainCanvas = UnityEngine.Object.Instantiate(UnityEngine.Object.FindObjectOfType<CanvasContainer>().MainCanvasPrefab);
        }
    }
}
