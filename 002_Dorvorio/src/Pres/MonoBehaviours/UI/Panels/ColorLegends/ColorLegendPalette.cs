/*
 * Lists one palette's colors as pooled ColorLegendItems, next to a column of tint buttons made of
 * a fixed "no tint" button and one pooled button per sublayer. InitBase must run first to supply
 * the pools. InitPalette then rebuilds the items and InitLayers rebuilds the tint buttons.
 * Choosing a tint button subscribes to that sublayer's opacity and saturation watchables, so every
 * item's tint follows the layer's settings. Clear returns pooled objects and drops the
 * subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using FlexVerticalLayout = Dorvorio.Pres.MonoBehaviours.UI.Components.FlexVerticalLayout;
using Image = UnityEngine.UI.Image;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.ColorLegends
{
    public class ColorLegendPalette : MonoBehaviour
    {
        [SerializeField] private Image _colorIcon;
        [SerializeField] private TMP_Text _paletteLabel;
        [SerializeField] private TMP_Text _tintLabel;
        [SerializeField] private Button _noTintButton;

        [SerializeField] private FlexVerticalLayout _layerTintContainer;
        [SerializeField] private RectTransform _colorItemsContainer;

        /// <summary>
        /// Items currently taken from _itemsPool; they are returned through ClearPalette.
        /// </summary>
        public List<ColorLegendItem> _activeColorItems = new List<ColorLegendItem>();
        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so each SubLayer can appear only once per
        /// InitLayers call.
        /// </summary>
        private readonly Dictionary<SubLayer, LayerTintButton> _activeLayerButtons = new Dictionary<SubLayer, LayerTintButton>();

        private Pool<LayerTintButton> _layerTintButtonPool;
        private Pool<ColorLegendItem> _itemsPool;

        /// <summary>
        /// Null means no tint, which SetTints turns into saturation 1 and opacity 1.
        /// </summary>
        private SubLayer _currentTintLayer;
        private Button _currentTintButton;
        
        private Action _onDestroying;
        
        private string PaletteName { get; set; }

        public ColorLegendPalette InitBase(
            Pool<ColorLegendItem> itemsPool,
            Pool<LayerTintButton> layerTintPool)
        {
            _itemsPool = itemsPool;
            _layerTintButtonPool = layerTintPool;

            _layerTintContainer.Spacing = Vector2.one * 3f;
            _layerTintContainer.Padding = new RectOffset(5, 0, 5, 5);
            
            return this;
        }

        public ColorLegendPalette InitPalette(
            string paletteName,
            IEnumerable<NamedColor> colors,
            Action<string, string, Color> attributeValueCustomColor)
        {
            // Removes the last six characters and appends "(Theme)". For example, "sea_theme" (9
            // characters) becomes Remove(3), giving "sea(Theme)". The unchanged name is still
            // stored in PaletteName.
            if (paletteName.Contains("theme"))
            {
                int indexLastChar = paletteName.Length - 1;
                string tempColorName = paletteName.Remove(indexLastChar - 5) + "(Theme)";
                _paletteLabel.text = tempColorName;
            }
            else
            {
                _paletteLabel.text = paletteName;
            }

            PaletteName = paletteName;

            var palette = new List<NamedColor>();

            ClearPalette();
            foreach (var color in colors)
            {
                // Items are built read-only with an empty content id, so they get no picker
                // trigger or delete button.
                var item = _itemsPool.Get().Init(color, paletteName, false, Guid.Empty);
                item.transform.SetParent(_colorItemsContainer);
                // Reparenting can carry over a scale, so it is reset to one.
                item.transform.localScale = new Vector3(1f, 1f, 1f);
                item.transform.SetAsLastSibling();
                item.gameObject.SetActive(true);
                item.CustomColorSelected = attributeValueCustomColor;
                _activeColorItems.Add(item);
                palette.Add(color);
            }

            // Resets to no tint without tweening, which also drops any subscription to a previous
            // layer.
            OnTintButtonClicked(_noTintButton, null, false);

            SetTheme(ApplicationSettings.Theme.UiStyle);

            return this;
        }

        public ColorLegendPalette InitLayers(SubLayer[] layers)
        {
            ClearTintButtons();
            foreach (var layer in layers)
            {
                LayerTintButton button = _layerTintButtonPool.Get();
                button.Init
                (
                    () => OnTintButtonClicked(button.Button, layer),
                    layer.DataType.Sprite(), layer.Name
                );
                button.transform.SetParent(_layerTintContainer.transform);
                button.transform.localScale = Vector3.one;
                button.gameObject.SetActive(true);
                _activeLayerButtons.Add(layer, button);
            }
            
            // The "no tint" button is kept first, both among its siblings and in the array passed
            // to SetChildren; Union also drops duplicate transforms.
            _noTintButton.transform.SetAsFirstSibling();
            _layerTintContainer.SetChildren
            (
                new[] { _noTintButton.RectTr() }.Union(_activeLayerButtons.Values.Select(b => b.RectTr())).ToArray(),
                immediate: true
            );
            // The layout is marked dirty at once and again after half a second through the input
            // timer.
            _layerTintContainer.SetLayoutDirty();
            InputHandler.Instance.CallTimer(.5f, _layerTintContainer.SetLayoutDirty);

            // Replacing the listener keeps repeated InitLayers calls from stacking click handlers.
            _noTintButton.onClick.RemoveAllListeners();
            _noTintButton.onClick.AddListener(()=>OnTintButtonClicked(_noTintButton, null));
            
            // The previously tinted layer keeps its highlight when it is still among the new
            // buttons; otherwise "no tint" is highlighted. The watchable subscription itself is
            // not changed here.
            if (_currentTintLayer != null)
                _currentTintButton = _activeLayerButtons.TryGetValue(_currentTintLayer, out var b)
                    ? b.Button
                    : _noTintButton;
            else _currentTintButton = _noTintButton;
            
            StyleTintButtons(ApplicationSettings.Theme.UiStyle);

            return this;
        }

        public void SetTheme(IUiStyle style)
        {
            _colorIcon.color = style.IconColor;
            _paletteLabel.StyleText(TextType.Menu);
            _tintLabel.StyleText(TextType.Menu);

            foreach (ColorLegendItem colorItem in _activeColorItems)
            {
                colorItem.SetTheme(style);
            }
            
            StyleTintButtons(style);
        }

        private void StyleTintButtons(IUiStyle style)
        {
            // Inactive buttons are included so hidden buttons are styled too; the current button
            // is then marked Active over that base style.
            foreach (var button in _layerTintContainer.GetComponentsInChildren<Button>(true))
                button.StyleSelectable(style);

            _currentTintButton.SetSelectableColors(SelectableStyle.Active);
        }

        /// <summary>
        /// The current button is set before restyling so StyleTintButtons highlights the new
        /// choice, and the subscription changes before SetTints reads _currentTintLayer.
        /// </summary>
        private void OnTintButtonClicked(Button button, SubLayer layer, bool tweenTints = true)
        {
            _currentTintButton = button;
            SubscribeLayerTints(layer);
            SetTints(tweenTints);
            StyleTintButtons(ApplicationSettings.Theme.UiStyle);
        }

        /// <summary>
        /// Parameterless overload used as the watchable handler, so the same method group can be
        /// added and later removed.
        /// </summary>
        private void SetTints() => SetTints(true);

        private void SetTints(bool tween)
        {
            float saturation = _currentTintLayer?.Settings.Saturation ?? 1;
            float opacity = _currentTintLayer?.Settings.Opacity ?? 1;

            foreach (var item in _activeColorItems)
            {
                item.SetTint(saturation, opacity, tween);
            }
        }

        private void SubscribeLayerTints(SubLayer layer)
        {
            // The old layer is unsubscribed first so that at most one layer drives the tints;
            // passing null leaves none.
            if (_currentTintLayer != null)
            {
                _currentTintLayer.Settings.WatchableOpacity.OnValueChanged -= SetTints;
                _currentTintLayer.Settings.WatchableSaturation.OnValueChanged -= SetTints;
            }

            if (layer != null)
            {
                layer.Settings.WatchableOpacity.OnValueChanged += SetTints;
                layer.Settings.WatchableSaturation.OnValueChanged += SetTints;
            }

            _currentTintLayer = layer;
        }

        private void ClearPalette() { _activeColorItems.ReturnToPoolAndClear(_itemsPool);}

        private void ClearTintButtons()
        {
            _activeLayerButtons.Values.ReturnToPool(_layerTintButtonPool);
            _activeLayerButtons.Clear();
        }

        /// <summary>
        /// Returns all pooled items and buttons and unsubscribes from the tint layer, so pooled
        /// objects do not keep reacting to a layer after the palette is cleared.
        /// </summary>
        public void Clear()
        {
            ClearPalette();
            ClearTintButtons();
            SubscribeLayerTints(null);
            _onDestroying?.Invoke();
        }
    }
}
