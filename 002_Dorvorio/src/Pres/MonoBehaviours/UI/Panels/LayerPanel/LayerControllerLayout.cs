/*
 * Rearrangeable layout of main-layer controllers that also builds sub-layer controllers and
 * switches the controllers between narrow and normal modes. The layout counts as narrow at a width
 * of 180 or less. RefreshIsNarrowLayout recomputes this on resize, and the watchable's change
 * event passes the mode to every controller in UiItems. Start subscribes before it runs the first
 * forced refresh. ForceRefreshIsNarrow passes the mode on even when the value has not changed, as
 * happens on enable.
 */
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using JetBrains.Annotations;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.LayerPanel
{
    public class LayerControllerLayout : AbstractRearrangableLayout<MainLayer, LayerController>
    {
        [SerializeField]
        private RectTransform _pooledContainer;

        #region Overrides
        protected override LayerController InitUi(LayerController ui, MainLayer item)
        {
            // Each main-layer controller receives a factory for its sub-layer controllers, this
            // layout's rect and a container for pooled items.
            return ui.MainLayerInit(item, SubLayerControllerConstructor, RectTr, _pooledContainer);
        }

        private LayerController SubLayerControllerConstructor(SubLayer layer, RectTransform parent)
        {
            LayerController inst = Instantiate(UiManager.Instance.UiContainer.Panels.LayerControllerPrefab, parent);
            inst.gameObject.name = layer.Name + " controller";
            // Sibling index 2 places each new sub-layer controller third among its parent's
            // children.
            inst.transform.SetSiblingIndex(2);
            inst.InitSubLayer(layer);
            // The controller takes the narrow state current at the moment it is created.
            inst.SetIsNarrow(_isNarrowLayout);
            return inst;
        }
        #endregion

        #region Switching Sides

        private readonly BoolWatchable _isNarrowLayout = new BoolWatchable();

        [UsedImplicitly]
        private void Start()
        {
            _isNarrowLayout.OnChanged += NarrowLayoutChanged;
            ForceRefreshIsNarrow();

        }

        public void ForceRefreshIsNarrow()
        {
            RefreshIsNarrowLayout();
            NarrowLayoutChanged(_isNarrowLayout);
        }

        private void NarrowLayoutChanged(bool isNarrow)
        {
            foreach (LayerController ctlLayer in UiItems.Values)
            {
                ctlLayer.SetIsNarrow(isNarrow);
            }
        }

        [UsedImplicitly]
        private void OnEnable()
        {
            ForceRefreshIsNarrow();
        }

        [UsedImplicitly]
        private void OnRectTransformDimensionsChange()
        {
            RefreshIsNarrowLayout();
        }

        public void RefreshIsNarrowLayout()
        {
            float width = RectTr.rect.width;
            // For example, a width of 180 counts as narrow and a width of 181 does not.
            _isNarrowLayout.Value = width <= 180;
        }
        #endregion
    }
}
