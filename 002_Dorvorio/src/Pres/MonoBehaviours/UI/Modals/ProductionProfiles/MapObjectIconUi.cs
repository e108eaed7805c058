/*
 * Shows a map object's sprite with color indicators tinted from its layer's coloring attribute. It
 * listens both to the object's active attribute and to the layer's color attribute, and recomputes
 * the colors whenever either changes. When the attribute gives no colors, SetDefaultColor paints
 * the indicators from the properties at hand, gray stripes when there is no attribute. SetTheme
 * may then restyle them.
 */
using System;
using Dorvorio.Core.Watchables;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.Attributes;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.ProductionProfiles
{
    public class MapObjectIconUi : MonoBehaviour
    {
        private MapObject _mapObject;
        private SubLayer _layer;
        [SerializeField] private Image _icon;
        [SerializeField] private Image[] _colorIndicators;
        /// <summary>
        /// True when attribute colors are shown; SetTheme then leaves the colors alone.
        /// </summary>
        private bool _hasColors;

        public void InitMapObject(MapObject mapObject)
        {
            // The object is bound before its layer, so the first color pass may still see the
            // previous layer, while the second pass sees both. A null object unbinds both.
            SubscribeMapObject(mapObject);
            SubscribeLayer(mapObject?.Layer);
        }

        public void SetTheme(IUiStyle style)
        {
            if (!_hasColors)
            {
                _icon.color = style.UiLight;
                foreach (var indicator in _colorIndicators)
                {
                    indicator.color = style.IconColor;
                }
            }
        }


        private void SubscribeMapObject(MapObject mapObject)
        {
            // Removes the handler from the old object before adding it to the new one, so only the
            // current object drives updates.
            if (_mapObject != null) _mapObject.ActiveAttribute.OnValueChanged -= UpdateColor;
            if (mapObject != null) mapObject.ActiveAttribute.OnValueChanged += UpdateColor;
            _mapObject = mapObject;
            _icon.sprite = mapObject?.Sprite;

            UpdateColor();
        }

        private void SubscribeLayer(SubLayer layer)
        {
            if (_layer != null) _layer.Settings.WatchableColorAttribute.OnValueChanged -= UpdateColor;
            if (layer != null) layer.Settings.WatchableColorAttribute.OnValueChanged += UpdateColor;
            _layer = layer;

            UpdateColor();
        }

        private void UpdateColor()
        {
            // The default is gray stripes, used when nothing better applies.
            var prop = new MaterialProperties(new[] { Color.gray, Color.gray }, MaterialType.Stripes);
            // Colors need both an object and a layer of type MapObjectSubLayer.
            if (_mapObject is null || _layer is not MapObjectSubLayer layer)
            {
                SetDefaultColor(prop);
                return;
            }

            if (!layer.ColorableAttribute.AttributeWithPresetColor.HasContent())
            {
                _hasColors = false;
                SetDefaultColor(prop);
                return;
            }

            prop = layer.ColorableAttribute.GetMaterialProperties(_mapObject);

            // Attribute colors count only when the properties are not of the Icon type.
            _hasColors = layer.ColorableAttribute.AttributeWithPresetColor.HasContent() && prop.Type != MaterialType.Icon;

            if (!_hasColors)
            {
                SetDefaultColor(prop);
                return;
            }

            switch (prop.Type)
            {
                case MaterialType.Solid:
                {
                    var color = prop.Colors[0];
                    // The icon gets a contrast tint of the fill color so it stays readable.
                    _icon.color = color.GetTintedContrastColor();
                    foreach (var indicator in _colorIndicators)
                    {
                        indicator.color = color;
                    }

                    break;
                }
                case MaterialType.Stripes:
                {
                    // Indicator i takes color i. For example, two indicators over red and blue
                    // stripes show red then blue, and the icon takes red's contrast tint.
                    for (var i = 0; i < _colorIndicators.Length; i++)
                    {
                        _colorIndicators[i].color = prop.Colors[i];
                    }

                    _icon.color = prop.Colors[0].GetTintedContrastColor();

                    break;
                }
                case MaterialType.None:
                    break;
                case MaterialType.Icon:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void SetDefaultColor(MaterialProperties prop)
        {
            // Indicators take the given colors by index, and the icon is tinted from the first
            // color.
            for (var i = 0; i < _colorIndicators.Length; i++)
            {
                _colorIndicators[i].color = prop.Colors[i];
            }

            _icon.color = prop.Colors[0].GetTintedContrastColor();
        }
    }
}
