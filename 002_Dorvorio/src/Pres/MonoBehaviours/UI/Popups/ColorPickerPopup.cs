/*
 * Wraps a ColorPicker in a popup with a preview image, updating the preview and forwarding each
 * picked color to OnColorSelected; InitBase sets it up once and returns the popup for chaining.
 */
using System;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using UnityEngine;
using UnityEngine.UI;


namespace Dorvorio.Pres.MonoBehaviours.UI.Popups
{
    public class ColorPickerPopup : PopupPanel
    {
        [SerializeField, Space(8)]
        private Image _colorPreview;
        [SerializeField]
        private ColorPicker _colorPicker;

        public Action<Color> OnColorSelected;
        private bool _baseInited;

        public ColorPickerPopup InitBase()
        {
            if (_baseInited)
            {
                return this;
            }
            _baseInited = true;

            RectTr.SetDeltaHeight(200);
            // Existing listeners are removed first so that ColorPicked is the only one.
            _colorPicker.onValueChanged.RemoveAllListeners();
            _colorPicker.onValueChanged.AddListener(ColorPicked);
            SetTheme2(ApplicationSettings.Theme.UiStyle);

            return this;
        }

        protected override void SetTheme2(IUiStyle style)
        {
            _colorPicker.StyleColorPicker(style);
        }

        private void ColorPicked(Color color)
        {
            _colorPreview.color = color;
            OnColorSelected?.Invoke(color);
        }

        public void SetUseAlpha(bool useAlpha)
        {
            // With alpha off, the current alpha is forced to 1 and the slider is hidden; for
            // example, (1, 0, 0, 0.4) becomes (1, 0, 0, 1).
            _colorPicker.CurrentColor = _colorPicker.CurrentColor.Alpha(useAlpha ? _colorPicker.CurrentColor.a : 1);
            _colorPicker.AlphaSlider.gameObject.SetActive(useAlpha);
        }
        
        public void SetColor(Color color)
        {
            _colorPreview.color = color;
            _colorPicker.CurrentColor = color;
        }
    }
}
