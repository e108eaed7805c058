/*
 * A Layers search tag whose active state drives the IsEnabled setting of one sub-layer.
 */
using Dorvorio.Pres.Layers;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Search.Search
{
    public class LayerToggleTag : SearchTag
    {
        private readonly SubLayer _layer;
        public override TagGrouping TagGrouping => TagGrouping.Layers;

        /// <summary>
        /// The starting active flag is copied from the layer setting without calling Activate.
        /// Later changes made to that setting elsewhere do not update this tag.
        /// </summary>
        public LayerToggleTag(SubLayer layer) : base(layer.Name, layer.Settings.IsEnabled)
        {
            _layer = layer;
        }

        protected override void Activate()
        {
            _layer.Settings.IsEnabled = true;
        }
        
        protected override void Deactivate()
        {
            _layer.Settings.IsEnabled = false;
        }
    }
}
