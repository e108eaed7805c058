/*
 * Builds a quick-load list with one pooled row per data source, plus a nested pooled row for each
 * of that source's sub-layers that is not yet loaded. Init creates the pool on its first call,
 * returns every row from the previous call, fills the list again, and defers a rebuild of the
 * whole list's layout. SetTheme restyles only the rows currently shown.
 */
using System.Linq;
using Dorvorio.Core.DataLayer;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.Theme;
using Dorvorio.Startup;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.DataQuickLoader
{
    public class QuickLoaderLayout : MonoBehaviour
    {
        private RectTransform _rectTr;
        public RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());
        
        [Header("Prefab")]
        [SerializeField] private LayerQuickLoaderUi _layerPrefab;
        private readonly System.Collections.Generic.List<LayerQuickLoaderUi> _activeLayerUi = new();
        private Pool<LayerQuickLoaderUi> _layerUiPool;

        /// <summary>
        /// Returns early after the first call, so the pool and its callbacks are created once. Each
        /// row gets the current theme when it is taken from the pool and is deactivated when it
        /// goes back.
        /// </summary>
        private void InitBase()
        {
            if (_layerUiPool != null) return;
            
            _layerUiPool = new Pool<LayerQuickLoaderUi>(
                create: () => Instantiate(_layerPrefab, RectTr),
                onGet: i => i.SetTheme(ApplicationSettings.Theme.UiStyle),
                onReturn: i => i.gameObject.SetActive(false)
            );

            SetTheme(ApplicationSettings.Theme.UiStyle);
        }
        
        public void Init(DataSource[] dataSources)
        {
            InitBase();
            // Returns every row from the previous Init to the pool, so calling Init again replaces
            // the list instead of adding to it.
            _activeLayerUi.ReturnToPoolAndClear(_layerUiPool);

            foreach (var dataSource in dataSources)
            {
                var dataSourceUi = _layerUiPool.Get();
                dataSourceUi.InitDataSource(dataSource);
                dataSourceUi.RectTr.SetParent(RectTr);
                dataSourceUi.RectTr.SetAsLastSibling();
                
                // Except keeps only the sub-layers missing from LoadedSubLayers. A source whose
                // sub-layers are all loaded gets a header row with an empty container.
                foreach (var layer in dataSource.SubLayers.Except(dataSource.LoadedSubLayers))
                {
                    var layerUi = _layerUiPool.Get();
                    layerUi.InitLayer(layer as SubLayer);
                    layerUi.RectTr.SetParent(dataSourceUi.LayersContainer);
                    layerUi.RectTr.SetAsLastSibling();
                    layerUi.gameObject.SetActive(true);
                    _activeLayerUi.Add(layerUi);
                }
                
                _activeLayerUi.Add(dataSourceUi);
                dataSourceUi.gameObject.SetActive(true);
                
                // Rebuilds this source's row at once, so its size includes the nested rows added
                // above. The root is rebuilt later through CallNextFrame, after every source row
                // has been sized.
                LayoutRebuilder.ForceRebuildLayoutImmediate(dataSourceUi.RectTr);
            }
            
            InputHandler.Instance.CallNextFrame(() =>
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(RectTr);
            }, 1);
        }

        public void SetTheme(IUiStyle style)
        {
            foreach (var layerUi in _activeLayerUi)
                layerUi.SetTheme(style);
        }
    }
}
