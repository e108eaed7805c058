using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Models.DataSourceLayer;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using SolmeRex.Unity.Framework.Core.Diagnostics;
using UnityEngine;
using UnityEngine.UI;
using Debug = SolmeRex.Unity.Framework.Core.Diagnostics.Debug;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ColorEditor
{
    /// <summary>
    /// Popup that lets the user pick a colour either from a free picker or from the library of
    /// mapped colours; every pick updates the preview and raises OnColorSelected.
    /// </summary>
    public class AttributeColorPickerPopup : PopupPanel
    {
        #region SerializeFields

        [SerializeField]
        private List<Button> _tabButton;
        [SerializeField]
        private LibraryColorPicker _libraryColorPicker;
        [SerializeField, Space]
        private Image _colorPreview;
        [SerializeField]
        private ColorPicker _colorPicker;


        #endregion

        public Action<Color> OnColorSelected;

        private bool _baseInited;
        [SerializeField]
        private Text[] _labels;


        [UsedImplicitly]
        public AttributeColorPickerPopup InitBase()
        {
            // InitBase may be called more than once, so listeners and theme subscriptions are only
            // added on the first call to avoid duplicate handlers.
            if (_baseInited)
            {
                return this;
            }

            _baseInited = true;

            RectTr.SetDeltaHeight(200);

            foreach (var button in _tabButton)
            {
                // The lambda captures the foreach variable, which in C# is a fresh variable per
                // iteration, so each listener passes its own button.
                button.onClick.AddListener(() => SetTabButtonState(button));
            }

            // Initialize library color picker and subscribe to its event
            _libraryColorPicker.Init();
            _libraryColorPicker.ColorPicked += LibraryColorPicked;

            // Apply initial theme
            SetTheme2(ApplicationSettings.Theme.UiStyle);

            // Subscribe to theme changes
            ApplicationSettings.OnSetTheme += OnThemeChanged;

            return this;
        }

        // Handle theme change events
        private void OnThemeChanged(ITheme theme)
        {
            SetTheme2(theme.UiStyle);
        }

        // Clean up event subscriptions
        private void OnDestroy()
        {
            // Matches the subscription in InitBase; without it the static event would keep calling
            // into a destroyed popup.
            ApplicationSettings.OnSetTheme -= OnThemeChanged;
        }

        /// <summary>
        /// Called when a colour is picked from the library; looks up its colour and applies it.
        /// </summary>
        void LibraryColorPicked(Guid mappedColorId)
        {


            var rgb = (Singleton<ColorManager>.Instance.GetSectionElementColorFromId(mappedColorId));
            ColorPicked(rgb.ToUnityColor());

        }

        // When a colour swatch or library colour is clicked, this method is called to update the value of the object being coloured.
        void ColorPicked(Color color)
        {
            _colorPreview.color = color;

            OnColorSelected?.Invoke(color);

        }

        /// <summary>
        /// Sets the picker and the preview to the given colour without raising the selection callback.
        /// </summary>
        public void SetColor(Color color)
        {
            // Listeners are removed while CurrentColor is set so that setting the colour
            // programmatically does not call ColorPicked and raise OnColorSelected; the listener
            // is then restored for user edits.
            _colorPicker.onValueChanged.RemoveAllListeners();
            _colorPreview.color = color;
            _colorPicker.CurrentColor = color;
            _colorPicker.onValueChanged.AddListener(ColorPicked);
        }

        public void SetUseAlpha(bool useAlpha)
        {
            // Turning alpha off forces the current colour fully opaque, so a colour that was
            // previously translucent does not stay hidden once the slider is gone.
            _colorPicker.CurrentColor = ColorTools.Alpha(_colorPicker.CurrentColor, useAlpha ? _colorPicker.CurrentColor.a : 1);

            _colorPicker.AlphaSlider.gameObject.SetActive(useAlpha);
        }

        /// <summary>
        /// Called when a tab button is clicked; shows the picker that belongs to that tab.
        /// </summary>
        void SetTabButtonState(Button button)
        {
            // Tab switching depends on the GameObject names of the buttons; renaming a button in
            // the scene stops its case from matching and leaves both pickers as they were.
            ToggleColorPickerVisibility(button.name);
            switch (button.name)
            {
                case "Case1TabButton":
                    _colorPicker.transform.gameObject.SetActive(true);
                    _libraryColorPicker.transform.gameObject.SetActive(false);
                    break;

                case "Case2TabButton":
                    _libraryColorPicker.transform.gameObject.SetActive(true);
                    _colorPicker.transform.gameObject.SetActive(false);
                    break;
            }
        }        

        #region Theming

        void ToggleColorPickerVisibility(string buttonName)
        {
            foreach (var buttonObj in _tabButton)
            {
                // The first child of each tab button is its highlight; only the clicked tab keeps
                // it active.
                buttonObj.transform.GetChild(0).gameObject.SetActive(buttonObj.name == buttonName);
            }
        }
       

        /// <summary>
        /// Applies the style of the theme to the tab buttons and the labels.
        /// </summary>
        protected override void SetTheme2(IUiStyle style)
        {
            foreach (var button in _tabButton)
            {
                ComponentStyling.StyleButton(button, style, SelectableStyle.Standard, true);
                // Assumes each tab button's first child holds an Image, the same highlight toggled
                // in ToggleColorPickerVisibility.
                button.transform.GetChild(0).gameObject.GetComponent<Image>().color = style.UiActivePrimary;
            }
            foreach (var text in _labels)
            {
                text.color = style.IconColor;
            }
        }
        #endregion
    }
}
