/*
 * A row in the quick loader that shows one data source or one of its sub-layers, and loads and
 * draws it on the map when the button is clicked. InitDataSource or InitLayer fills the icon and
 * label. Each one also clears the reference the other one set, so Load follows exactly one branch.
 * SetTheme only restyles the row and can be called at any time after the serialized references are
 * assigned.
 */
using System;
using Dorvorio.Core.DataLayer;
using Dorvorio.Core.Managers;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.DataQuickLoader
{
    public class LayerQuickLoaderUi : MonoBehaviour
    {
        private RectTransform _rectTr;

        [SerializeField] private Image _icon;
        [SerializeField] private TMP_Text _label;

        [Space]
        [SerializeField] private Button _loadButton;
        [SerializeField] private TMP_Text _loadButtonText;

        [Space]
        [SerializeField] private RectTransform _layersContainer;

        /// <summary>
        /// Looks up the RectTransform on first access and then reuses the cached reference.
        /// </summary>
        public RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());
        public RectTransform LayersContainer => _layersContainer;

        private DataSource _dataSource;
        private SubLayer _subLayer;

        public void InitDataSource(DataSource dataSource)
        {
            _dataSource = dataSource;
            _subLayer = null;
            InitBasics(dataSource.Icon, dataSource.Name, true);
        }

        public void InitLayer(SubLayer layer)
        {
            _dataSource = null;
            _subLayer = layer;
            InitBasics(layer.DataTypeInfo.Type.Sprite(), layer.Name, false);
        }

        private void InitBasics(Sprite sprite, string label, bool isMainLayer)
        {
            _icon.sprite = sprite;
            _label.text = label;

            // Only a data source row shows its child container, which is exposed through
            // LayersContainer so that sub-layer rows can be placed under it.
            _layersContainer.gameObject.SetActive(isMainLayer);

            // The same row can be initialised more than once. Removing the old listeners first
            // means one click runs Load once, not once per past Init call.
            _loadButton.onClick.RemoveAllListeners();
            _loadButton.onClick.AddListener(Load);
        }

        public void SetTheme(IUiStyle style)
        {
            _icon.StyleIcon(style);
            _label.StyleText(TextType.Regular);
            _loadButton.StyleButton(style, SelectableStyle.Standard, true);
        }

        private void Load()
        {
            if (_dataSource != null)
            {
                // Passing the source's full SubLayers collection loads every layer of the source
                // in one call.
                _dataSource.LoadAndDrawData(_dataSource.SubLayers);
            }
            else if (_subLayer != null)
            {
                // Wrapping the single layer in an array makes its parent source load and draw only
                // this layer.
                _subLayer.Parent.LoadAndDrawData(new[] {_subLayer});
            }
            else
            {
                Debug.LogError("Load() not possible. No reference to anything?");
            }
        }
    }
}
