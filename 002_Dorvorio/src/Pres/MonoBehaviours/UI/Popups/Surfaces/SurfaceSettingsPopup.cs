/*
 * Lets the user edit how one surface is drawn on the map: color band count, depth range, gradient,
 * hillshade strength, light direction and altitude, outlines and contour lines.
 * InitSurfaceSettingPopup first detaches the handlers bound for the previous surface. It then
 * fetches the surface by content id and copies its saved SurfacePopupUserSettings into the
 * controls. Only after that are listeners attached, so loading values fires no handler. Each edit
 * handler clamps and parses field text with the invariant culture, writes the result back into
 * SurfacePopupUserSettings and calls the surface object to redraw. A new depth range held in
 * minMaxDepth also rebuilds the dropdown's band-count choices.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DG.Tweening;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.Styling;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Pres.ViewModes;
using Dorvorio.Startup;
using Dorvorio.Surfaces;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Popups.Surfaces
{
    public class SurfaceSettingsPopup : PopupPanel
    {
        /// <summary>
        /// Each gradient button's first child holds an Image used as its selection highlight; Init
        /// collects these into _buttonsImages in the same order, so one index addresses both lists.
        /// </summary>
        [SerializeField] private Button[] _gradientButtons;
        [SerializeField] private LabeledElement _labeledDropDownDepthInterval;
        [SerializeField] private LabeledElement _depthRangeLabeledRangeSlider;
        [SerializeField] private LabeledElement _hillshadeStrengthSlider;
        [SerializeField] private LabeledElement _hillshadeLightDirection;
        [SerializeField] private LabeledElement _hillshadeLightAltitude;
        [SerializeField] private TMP_InputField _contoursInputField;
        [SerializeField] private Toggle _labeledToggleOutlines;
        [SerializeField] private TMP_Text _surfaceNameText;
        /// <summary>
        /// Plain labels that SetTheme2 restyles with the menu text type and the main font color.
        /// </summary>
        [SerializeField] private List<TMP_Text> _texts;
        private List<Image> _buttonsImages = new List<Image>();
        [SerializeField] private CanvasGroup _canvasGroupStrengthSlider;
        [SerializeField] private CanvasGroup _canvasGroupLightDirectionSlider;
        [SerializeField] private CanvasGroup _canvasGroupLightAltitudeSlider;
        [SerializeField] private Toggle _hillshadeToggle;
        [SerializeField] private Toggle _contoursToggle;
        [SerializeField] private Sprite _spriteCircleSlider;
        [SerializeField] private GameObject loadingBar;

        private SurfaceObject2D _surfaceObject2D;
        private Action OnRename = null;
        /// <summary>
        /// Full set of ColorsRange names, leading underscores kept; a dropdown index is turned back
        /// into an enum value by indexing this array.
        /// </summary>
        private string[] _depthRangeValue;
        private Guid contentId;
        /// <summary>
        /// Guards Init so the gradient buttons get their click listeners only once, even when the
        /// popup is reopened for another surface.
        /// </summary>
        private bool _baseInited;

        private RectTransform rectTransform;

        /// <summary>
        /// Index into both _gradientButtons and _buttonsImages; loaded from saved settings and
        /// changed by button clicks.
        /// </summary>
        private int _selectedGradient;
        private HillShadeSettings _hillShadeSettings;
        /// <summary>
        /// Filled by SetTheme2 from the first gradient button's tint colors; its selectedColor
        /// tints the chosen gradient's highlight, so SetTheme2 must run before any highlight is
        /// drawn.
        /// </summary>
        private ColorBlock _buttonsColors;

        private MapObject _mapObject;
        
        /// <summary>
        /// Working depth range (x is min, y is max) that filters the band-count dropdown and bounds
        /// the min/max clamping; starts from saved settings and falls back to the surface's initial
        /// depth range when a field is empty.
        /// </summary>
        private Vector2 minMaxDepth;
        /// <summary>
        /// Divisor of the depth span that sets the smallest contour interval GenerateContoursLine
        /// accepts; the same number also caps that smallest interval.
        /// </summary>
        private const int _contoursMaxDivisions = 50;

        /// <summary>
        /// Runs once per popup instance: after the first call the guard returns at once, so click
        /// listeners are never added twice.
        /// </summary>
        public override void Init()
        {
            if (_baseInited)
                return;
            _baseInited = true;

            rectTransform = GetComponent<RectTransform>();

            // Images are collected only while the list is empty, which keeps it parallel to
            // _gradientButtons.
            if (_buttonsImages.Count == 0)
            {
                foreach (var button in _gradientButtons)
                {
                    var image = button.transform.GetChild(0).GetComponent<Image>();
                    _buttonsImages.Add(image);
                }
            }

            for (var i = 0; i < _gradientButtons.Length; i++)
            {
                // The loop variable is copied because a C# for loop shares one variable across
                // iterations; a lambda capturing i directly would see its final value,
                // _gradientButtons.Length, on every click.
                var currentIndex = i;
                _gradientButtons[i].onClick.AddListener(() => { OnGradientSliderValueChanged(currentIndex); });
            }
        }

        /// <summary>
        /// Entry point each time the popup is shown for a map object. Clear runs first so handlers
        /// bound for the previous surface do not fire while new values load, and contentId must be
        /// set before InitializeUi, which looks the surface up by it.
        /// </summary>
        public void InitSurfaceSettingPopup(MapObject mapObject)
        {
            Clear();
            _mapObject = mapObject;
            contentId = mapObject.ContentId;
            InitializeUi(mapObject);
        }

        /// <summary>
        /// Order matters here: saved settings fill the fields before minMaxDepth is read,
        /// minMaxDepth is set before UpdateDropdownOptions filters by it, toggles are set before
        /// AddListeners so loading them triggers no redraw, and SetTheme2 captures the selection
        /// color before the gradient highlight uses it.
        /// </summary>
        private void InitializeUi(MapObject mapObject)
        {
            _surfaceObject2D = DataManagerFactory.GetSurfaceManager().GetSurface(contentId);
            _surfaceNameText.text = (_surfaceObject2D.SurfaceClient.Name);

            GetPopupSettings();

            minMaxDepth = new Vector2(_surfaceObject2D.SurfacePopupUserSettings.DepthRangeMinValue,
                _surfaceObject2D.SurfacePopupUserSettings.DepthRangeMaxValue);

            if (_labeledDropDownDepthInterval.DropdownTmp != null)
            {
                UpdateDropdownOptions();
            }
            else
            {
                Debug.LogError("Dropdown reference not assigned in the inspector!");
            }

            // The saved band count is found by its enum name in the full name array, and that
            // position is shown in the dropdown without raising onValueChanged.
            var index = _depthRangeValue.IndexOf(Enum.GetName(typeof(SurfaceObject2D.ColorsRange),
                _surfaceObject2D.AmountOfColors));
            _labeledDropDownDepthInterval.DropdownTmp.SetValueWithoutNotify(index);
            // The slider spans the surface's initial depth range widened to whole numbers, e.g.
            // initial depths (-3.4, 120.2) give a slider from -4 to 121.
            _depthRangeLabeledRangeSlider.RangeSlider.Init(new FloatRange(Mathf.Floor(_surfaceObject2D.InitialMinMaxDepth.x),
                Mathf.Ceil(_surfaceObject2D.InitialMinMaxDepth.y)));
            _depthRangeLabeledRangeSlider.RangeSlider.SetHandleValueHidden(true);

            
            
            // The three hillshade sliders use only their min handle and field;
            // UpdateCustomHillShadeSettings later clamps their values to 0–100, 0–360 and 0–90.
            _hillshadeStrengthSlider.RangeSlider.Init(new FloatRange(0, 101));
            _hillshadeStrengthSlider.RangeSlider.SetHandleValueHidden(true);
            _hillshadeLightDirection.RangeSlider.Init(new FloatRange(0, 361));
            _hillshadeLightDirection.RangeSlider.SetHandleValueHidden(true);
            _hillshadeLightAltitude.RangeSlider.Init(new FloatRange(0, 91));
            _hillshadeLightAltitude.RangeSlider.SetHandleValueHidden(true);        

            _labeledToggleOutlines.transform.GetChild(1).GetComponent<TMP_Text>().text = "Outlines";

            // Keeps the surface's current hillshade settings; the fields themselves are filled
            // from SurfacePopupUserSettings by UpdateHillShadeSettingsVal.
            _hillShadeSettings = _surfaceObject2D.SurfaceClient.GetHillshadeSettings();
            UpdateHillShadeSettingsVal();
            UpdateMinMaxDepth();

            // Applies the saved hillshade state to slider opacity, interactivity and the toggle;
            // listeners are not attached yet, so setting the toggle here does not call back into
            // ToggleHillshade.
            ToggleHillshade(_surfaceObject2D.SurfacePopupUserSettings.HillShadeToggle);

            // Setting isOn before AddListeners does not reach SetContourToggle, so opening the
            // popup does not regenerate contours.
            _contoursToggle.isOn = _surfaceObject2D.SurfacePopupUserSettings.ContoursToggle;
            _contoursInputField.text = _surfaceObject2D.SurfacePopupUserSettings.ContoursIntervalRange.ToString();

            AddListeners();
            SetTheme2(ApplicationSettings.Theme.UiStyle);
            
            // Hides every highlight, then shows and tints only the saved gradient's highlight.
            foreach (var image in _buttonsImages)
            {
                image.enabled = false;
            }

            _gradientButtons[_selectedGradient].Select();
            _buttonsImages[_selectedGradient].enabled = true;
            _buttonsImages[_selectedGradient].color = _buttonsColors.selectedColor;
            
            
            //Legend
            AppManagers.UiManager.Instance.UiContainer.Widgets.SurfaceLegend.Open();
            AppManagers.UiManager.Instance.UiContainer.Widgets.SurfaceLegend.Init(mapObject.ContentId);

        }

        /// <summary>
        /// The three hillshade sliders share UpdateCustomHillShadeSettings, which rereads all three
        /// fields whichever one was edited.
        /// </summary>
        private void AddListeners()
        {
            _labeledDropDownDepthInterval.DropdownTmp.onValueChanged.AddListener(OnDepthDropdownValueChanged);

            _depthRangeLabeledRangeSlider.RangeSlider.OnEditEnd += UpdateCustomDepth;
            _hillshadeStrengthSlider.RangeSlider.OnEditEnd     += UpdateCustomHillShadeSettings;
            _hillshadeLightDirection.RangeSlider.OnEditEnd     += UpdateCustomHillShadeSettings;
            _hillshadeLightAltitude.RangeSlider.OnEditEnd     += UpdateCustomHillShadeSettings;


            _labeledToggleOutlines.onValueChanged.AddListener(OnOutlineToggleChanged);
            _hillshadeToggle.onValueChanged.AddListener(ToggleHillshade);
            _contoursToggle.onValueChanged.AddListener(SetContourToggle);
            _contoursInputField.onEndEdit.AddListener(GenerateContoursLine);
        }

        /// <summary>
        /// Saves the toggle state and passes it with the typed interval and loadingBar to the
        /// surface. An unparseable interval reaches the surface as 0, since TryParse sets the out
        /// value to zero on failure. A Toggle ignores being set to the value it already holds, so
        /// assigning isOn here raises no second callback.
        /// </summary>
        private void SetContourToggle(bool active)
        {
            _contoursToggle.isOn = active;
            _surfaceObject2D.SurfacePopupUserSettings.ContoursToggle = active;

            int.TryParse(_contoursInputField.text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var contoursDistance);
            
            _surfaceObject2D.ToggleContoursLine(active, contoursDistance, loadingBar);
        }

        /// <summary>
        /// Detaches the dropdown, slider and toggle handlers so writing a new surface's values into
        /// those controls triggers none of them; Clear calls it before each load.
        /// </summary>
        private void RemoveListeners()
        {
            _labeledDropDownDepthInterval.DropdownTmp.onValueChanged.RemoveListener(OnDepthDropdownValueChanged);
            _labeledToggleOutlines.onValueChanged.RemoveListener(OnOutlineToggleChanged);
            _depthRangeLabeledRangeSlider.RangeSlider.OnEditEnd -= UpdateCustomDepth;
            _hillshadeStrengthSlider.RangeSlider.OnEditEnd     -= UpdateCustomHillShadeSettings;
            _hillshadeLightDirection.RangeSlider.OnEditEnd     -= UpdateCustomHillShadeSettings;
            _hillshadeLightAltitude.RangeSlider.OnEditEnd     -= UpdateCustomHillShadeSettings;
            _hillshadeToggle.onValueChanged.RemoveListener(ToggleHillshade);
            _contoursToggle.onValueChanged.RemoveListener(SetContourToggle);
        }

        /// <summary>
        /// The dropdown index is set without notification, depth fields get invariant-culture text
        /// so the later invariant parse reads them back, and the saved gradient index is kept for
        /// InitializeUi to highlight.
        /// </summary>
        private void GetPopupSettings()
        {
            _labeledDropDownDepthInterval.DropdownTmp.SetValueWithoutNotify(_surfaceObject2D.SurfacePopupUserSettings.DepthRangeDropDownIndex);
            _depthRangeLabeledRangeSlider.RangeSlider.MinValueInputField.text =
                _surfaceObject2D.SurfacePopupUserSettings.DepthRangeMinValue.ToString(CultureInfo.InvariantCulture);
            _depthRangeLabeledRangeSlider.RangeSlider.MaxValueInputField.text =
                _surfaceObject2D.SurfacePopupUserSettings.DepthRangeMaxValue.ToString(CultureInfo.InvariantCulture);

            _selectedGradient = _surfaceObject2D.SurfacePopupUserSettings.SelectedGradient;
        }

        /// <summary>
        /// Restores both depth fields from the saved range; UpdateCustomDepth uses it when an edit
        /// left a field empty.
        /// </summary>
        private void UpdateMinMaxDepth()
        {
            _depthRangeLabeledRangeSlider.RangeSlider.MinValueInputField.text =
                _surfaceObject2D.SurfacePopupUserSettings.DepthRangeMinValue.ToString(CultureInfo.InvariantCulture);
            _depthRangeLabeledRangeSlider.RangeSlider.MaxValueInputField.text =
                _surfaceObject2D.SurfacePopupUserSettings.DepthRangeMaxValue.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Strength is stored as a scale and converted back to 0–100 with InvertClampDepthValues,
        /// e.g. a saved scale of 0.004125 shows as 50 and the special scale 1000 shows as 0.
        /// </summary>
        private void UpdateHillShadeSettingsVal()
        {
            var scale = Mathf.RoundToInt(InvertClampDepthValues(_surfaceObject2D.SurfacePopupUserSettings.Scale));
            
            _hillshadeStrengthSlider.RangeSlider.MinValueInputField.text = scale.ToString(CultureInfo.InvariantCulture);

            _hillshadeLightDirection.RangeSlider.MinValueInputField.text = _surfaceObject2D.SurfacePopupUserSettings.Azimuth
                .ToString(CultureInfo.InvariantCulture);

            _hillshadeLightAltitude.RangeSlider.MinValueInputField.text =
                _surfaceObject2D.SurfacePopupUserSettings.Altitude
                    .ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Strength goes through ClampDepthValues before it is saved, so a strength of 0 is stored
        /// as scale 1000 and 100 as 0.00075.
        /// </summary>
        private void UpdateCustomHillShadeSettings()
        {
            var strength  = _hillshadeStrengthSlider.RangeSlider.MinValueInputField;
            var direction = _hillshadeLightDirection.RangeSlider.MinValueInputField;
            var altitude  = _hillshadeLightAltitude.RangeSlider.MinValueInputField;

            // ClampInputField leaves integer text in each field, e.g. direction 400 becomes 360
            // and unparseable text becomes the lower bound 0.
            ClampInputField(strength,  0, 100);
            ClampInputField(direction, 0, 360);
            ClampInputField(altitude,  0, 90);

            if (!string.IsNullOrEmpty(strength.text)
                && !string.IsNullOrEmpty(direction.text)
                && !string.IsNullOrEmpty(altitude.text))
            {
                float.TryParse(strength.text, NumberStyles.Float, CultureInfo.InvariantCulture, out var scale);
                var clampedScale = ClampDepthValues(scale);
                int.TryParse(direction.text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var aziU);
                int.TryParse(altitude.text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var alti);

                _hillShadeSettings = new HillShadeSettings
                {
                    Scale    = clampedScale,
                    Azimuth  = aziU,
                    Altitude = alti
                };

                // The request goes out only when hillshade is on, but the values below are saved
                // either way, so they are still shown the next time the popup loads this surface.
                SendSettingsToBackendService(_hillShadeSettings);
                
                _surfaceObject2D.SurfacePopupUserSettings.Scale    = clampedScale;
                _surfaceObject2D.SurfacePopupUserSettings.Azimuth  = aziU;
                _surfaceObject2D.SurfacePopupUserSettings.Altitude = alti;
            }
        }

        /// <summary>
        /// Rebuilds band-count choices for the current minMaxDepth: an option is kept only if its
        /// number does not exceed the whole-number span, e.g. for a range of 0 to 12.7 a name _10
        /// stays as 10 and _20 is dropped.
        /// </summary>
        private void UpdateDropdownOptions()
        {
            // The handler is detached during the rebuild because assigning value below raises
            // onValueChanged, which would push a band count to the surface mid-rebuild.
            _labeledDropDownDepthInterval.DropdownTmp.onValueChanged.RemoveListener(OnDepthDropdownValueChanged);
            
            // The current label is read before ClearOptions so the same band count can be selected
            // again if it is still offered.
            // An empty list, left by an earlier narrow range, has no current label.
            var selectedOption = _labeledDropDownDepthInterval.DropdownTmp.options.Count > 0
                ? _labeledDropDownDepthInterval.DropdownTmp.options[_labeledDropDownDepthInterval.DropdownTmp.value].text
                : null;
            
            _labeledDropDownDepthInterval.DropdownTmp.ClearOptions();

            // The cast truncates toward zero before Abs, so (0, 12.7) gives 12 and (-5.5, 0) gives
            // 5.
            var customDepth = Mathf.Abs((int)(minMaxDepth.y - minMaxDepth.x));

            _depthRangeValue = Enum.GetNames(typeof(SurfaceObject2D.ColorsRange));

            var filteredOptions = new List<string>();
            foreach (var value in _depthRangeValue)
            {
                // Names carry a leading underscore, which is stripped so the rest parses as an
                // int.
                var optionText = value.TrimStart('_');
                if (int.Parse(optionText) <= customDepth)
                {
                    filteredOptions.Add(optionText);
                }
            }

            _labeledDropDownDepthInterval.DropdownTmp.AddOptions(filteredOptions);

            // The previous label is kept if still offered; otherwise the last remaining option is
            // chosen, or index -1 when none is left.
            if (filteredOptions.Contains(selectedOption))
            {
                _labeledDropDownDepthInterval.DropdownTmp.value = filteredOptions.IndexOf(selectedOption);
            }
            else
            {
                _labeledDropDownDepthInterval.DropdownTmp.value = filteredOptions.Count - 1;
            }
            
            _labeledDropDownDepthInterval.DropdownTmp.onValueChanged.AddListener(OnDepthDropdownValueChanged);
        }

        /// <summary>
        /// Asks the surface to fetch hillshade with these settings; skipped while the hillshade
        /// toggle is off.
        /// </summary>
        private void SendSettingsToBackendService(HillShadeSettings hillShadeSettings)
        {
            if (!_hillshadeToggle.isOn) return;
            _surfaceObject2D.GetHillShadeFromBackend(hillShadeSettings);
        }
        /// <summary>
        /// Clamps both fields, takes the new range into minMaxDepth, rebuilds the dropdown for the
        /// new span and sends band count plus range to the surface. The min field and then the max
        /// field are both clamped against the old minMaxDepth, which changes only after both are
        /// done.
        /// </summary>
        private void UpdateCustomDepth()
        {
            ClampDepthRangeInputField(_depthRangeLabeledRangeSlider.RangeSlider.MinValueInputField, true);
            ClampDepthRangeInputField(_depthRangeLabeledRangeSlider.RangeSlider.MaxValueInputField, false);
            
            if (!string.IsNullOrEmpty(_depthRangeLabeledRangeSlider.RangeSlider.MinValueInputField.text)
                && !string.IsNullOrEmpty(_depthRangeLabeledRangeSlider.RangeSlider.MaxValueInputField.text))
            {
                float.TryParse(_depthRangeLabeledRangeSlider.RangeSlider.MinValueInputField.text,NumberStyles.Float, CultureInfo.InvariantCulture, out var min);
                float.TryParse(_depthRangeLabeledRangeSlider.RangeSlider.MaxValueInputField.text,NumberStyles.Float, CultureInfo.InvariantCulture, out var max);
                minMaxDepth = new Vector2(min,max);
            }
            else
            {
                // With a field empty, both fields are reset from saved settings while this update
                // uses the surface's initial range.
                UpdateMinMaxDepth();
                minMaxDepth = new Vector2(_surfaceObject2D.InitialMinMaxDepth.x, _surfaceObject2D.InitialMinMaxDepth.y);
            }
            
            UpdateDropdownOptions();

            // Mathf.Max keeps the index at 0 or above when the dropdown value is negative; the
            // name at that index in the full enum list is parsed, ignoring case.
            Enum.TryParse(_depthRangeValue[Mathf.Max(0, _labeledDropDownDepthInterval.DropdownTmp.value)], true,
                out SurfaceObject2D.ColorsRange value);

            _surfaceObject2D.OnDepthValueChanged((int)value, minMaxDepth);
        }

        private void OnOutlineToggleChanged(bool arg0) => _surfaceObject2D.ToggleSurfaceOutline(arg0);

        /// <summary>
        /// The enum name at the chosen index is parsed (on failure TryParse leaves the default enum
        /// value); the field range becomes minMaxDepth, or the initial range when a field is empty,
        /// and both go to the surface.
        /// </summary>
        private void OnDepthDropdownValueChanged(int arg0)
        {
            Enum.TryParse(_depthRangeValue[arg0], true, out SurfaceObject2D.ColorsRange value);

            if (!string.IsNullOrEmpty(_depthRangeLabeledRangeSlider.RangeSlider.MinValueInputField.text)
                && !string.IsNullOrEmpty(_depthRangeLabeledRangeSlider.RangeSlider.MaxValueInputField.text))
            {
                float.TryParse(_depthRangeLabeledRangeSlider.RangeSlider.MinValueInputField.text, NumberStyles.Float,CultureInfo.InvariantCulture, out var min);
                float.TryParse(_depthRangeLabeledRangeSlider.RangeSlider.MaxValueInputField.text, NumberStyles.Float,CultureInfo.InvariantCulture, out var max);

                minMaxDepth = new Vector2(min, max);
            }
            else
            {
                minMaxDepth = new Vector2(_surfaceObject2D.InitialMinMaxDepth.x, _surfaceObject2D.InitialMinMaxDepth.y);
            }

            _surfaceObject2D.OnDepthValueChanged((int)value, minMaxDepth);
        }

        /// <summary>
        /// Public so it also serves the gradient buttons wired in Init; stores the index, tells the
        /// surface, and shows only that button's highlight, tinted with the themed selected color.
        /// </summary>
        public void OnGradientSliderValueChanged(int arg0)
        {
            _selectedGradient = arg0;
            _surfaceObject2D.OnGradientValueChanged(_selectedGradient);
            for (var i = 0; i < _buttonsImages.Count; i++)
            {
                if (i == arg0)
                {
                    _buttonsImages[i].enabled = true;
                    _buttonsImages[i].color = _buttonsColors.selectedColor;
                }
                else
                {
                    _buttonsImages[i].enabled = false;
                }
            }
        }

        /// <summary>
        /// Maps strength 0–100 to a scale that shrinks as strength grows: a Lerp from 0.0075 to
        /// 0.00075, so 50 gives 0.004125 and 100 gives 0.00075. Mathf.Lerp clamps t to 0–1, so
        /// inputs above 100 also give 0.00075. Strength 0 returns the special value 1000.
        /// </summary>
        private float ClampDepthValues(float sliderValue)
        {
            if (sliderValue == 0) return 1000;
            
            const float minClampedValue = 0.0075f;
            const float maxClampedValue = 0.00075f;
            
            var clampedValue = Mathf.Lerp(minClampedValue, maxClampedValue, sliderValue / 100f);
            
            return clampedValue;
        }

        /// <summary>
        /// Inverse of ClampDepthValues: 1000 returns 0, other scales go through InverseLerp on the
        /// same bounds, e.g. 0.004125 gives 0.5, times 100 is 50. Scales outside the bounds clamp
        /// to 0 or 100.
        /// </summary>
        private float InvertClampDepthValues(float clampedValue)
        {
            if(clampedValue == 1000) return 0f;
            
           const float minClampedValue = 0.0075f;
           const float maxClampedValue = 0.00075f;

           var sliderValue = Mathf.InverseLerp(minClampedValue, maxClampedValue, clampedValue) * 100f;

           return sliderValue;
        }


        /// <summary>
        /// Restyles all controls for the given UI style. Each hillshade slider gets the circle
        /// handle sprite, a background in the main font color at 0.6 alpha and a hidden fill image.
        /// </summary>
        protected override void SetTheme2(IUiStyle style)
        {
            foreach (var button in _gradientButtons)
            {
                ComponentStyling.StyleSelectable(button, style, DropdownStyle.Regular);
            }
            // Read after every button is styled; index 0 requires at least one gradient button
            // that carries a MultiGraphicsColorTintSelectable.
            _buttonsColors = _gradientButtons[0].gameObject.GetComponent<MultiGraphicsColorTintSelectable>().TintTargets[0].Colors;
            
            _labeledDropDownDepthInterval.SetTheme(style, DropdownStyle.Secondary);
            _depthRangeLabeledRangeSlider.SetTheme(style);
            _hillshadeStrengthSlider.SetTheme(style);
            _hillshadeLightDirection.SetTheme(style);
            _hillshadeLightAltitude.SetTheme(style);
            ComponentStyling.StyleText(_surfaceNameText, TextType.Menu);
            
            _hillshadeStrengthSlider.RangeSlider.MinHandle.image.sprite = _spriteCircleSlider;
            _hillshadeLightDirection.RangeSlider.MinHandle.image.sprite = _spriteCircleSlider;
            _hillshadeLightAltitude.RangeSlider.MinHandle.image.sprite  = _spriteCircleSlider;
            
            _hillshadeStrengthSlider.RangeSlider.SliderBackground.GetComponent<Image>().color
                = style.UiMainFontColor.Alpha(0.6f);
            _hillshadeLightDirection.RangeSlider.SliderBackground.GetComponent<Image>().color
                = style.UiMainFontColor.Alpha(0.6f);
            _hillshadeLightAltitude.RangeSlider.SliderBackground.GetComponent<Image>().color
                = style.UiMainFontColor.Alpha(0.6f);
            
            _hillshadeStrengthSlider.RangeSlider.SliderFill.GetComponent<Image>().enabled = false;
            _hillshadeLightDirection.RangeSlider.SliderFill.GetComponent<Image>().enabled = false;
            _hillshadeLightAltitude.RangeSlider.SliderFill.GetComponent<Image>().enabled  = false;

            foreach (var text in _texts)
            {
                ComponentStyling.StyleText(text, TextType.Menu);
                text.color = style.UiMainFontColor;
            }
            
            ComponentStyling.StyleInputField(_hillshadeStrengthSlider.RangeSlider.MinValueInputField, style);
            ComponentStyling.StyleInputField(_hillshadeLightDirection.RangeSlider.MinValueInputField, style);
            ComponentStyling.StyleInputField(_hillshadeLightAltitude.RangeSlider.MinValueInputField, style);
            ComponentStyling.StyleInputField(_contoursInputField, style);
        }

        /// <summary>
        /// Drops the reference to the previous surface and empties the depth fields before
        /// detaching handlers; the next load refills the fields from saved settings.
        /// </summary>
        private void Clear()
        {
            OnRename = null;
            contentId = Guid.Empty;
            _surfaceObject2D = null;
            _depthRangeLabeledRangeSlider.RangeSlider.MinValueInputField.text = "";
            _depthRangeLabeledRangeSlider.RangeSlider.MaxValueInputField.text = "";
            RemoveListeners();
        }

        /// <summary>
        /// Handler for the hillshade toggle and also called on load: fades the three hillshade
        /// sliders to full or half opacity over 0.2 s with DOTween, switches their interaction,
        /// saves the state through ToggleHillshadeInMaterial and syncs the toggle; a Toggle ignores
        /// being set to its current value, so this does not loop.
        /// </summary>
        public void ToggleHillshade(bool active)
        {
            _canvasGroupStrengthSlider.DOFade(active ? 1 : 0.5f, 0.2f);
            _canvasGroupLightDirectionSlider.DOFade(active ? 1 : 0.5f, 0.2f);
            _canvasGroupLightAltitudeSlider.DOFade(active ? 1 : 0.5f, 0.2f);

            _hillshadeStrengthSlider.RangeSlider.Interactible = active;
            _hillshadeLightDirection.RangeSlider.Interactible = active;
            _hillshadeLightAltitude.RangeSlider.Interactible  = active;

            ToggleHillshadeInMaterial(active);
            
            _hillshadeToggle.isOn = active;
        }

        /// <summary>
        /// Acts only when a map object is set and the current view is the 2D mode, so the hillshade
        /// flag is saved only in that case. The cast to MapObjectSubLayer throws if the layer is of
        /// another type.
        /// </summary>
        private void ToggleHillshadeInMaterial(bool active)
        {
            if (_mapObject != null)
            {
                if (AppManagers.Singleton<ContentManager>.Instance.CurrentViewType is ViewMode2D viewMode2D)
                {
                    var mapObjectLayer = (MapObjectSubLayer)_mapObject.Layer;
                    var layerRenderer = viewMode2D.LayerRenderers[mapObjectLayer];

                    var meshRenderer = new MeshRenderer();

                    foreach (Transform child in layerRenderer.gameObject.transform)
                    {
                        if (child.name.Equals( _mapObject.Name))
                        {
                            meshRenderer = child.GetComponentInChildren<MeshRenderer>();
                        }       
                    }
                    
                    _surfaceObject2D.SurfacePopupUserSettings.HillShadeToggle = active;
                    
                    // After the flag is saved, a map object that is a GeologicalSurface raises
                    // OnSurfacesSettingsChange; other map object types raise nothing.
                    _surfaceObject2D.SurfacePopupUserSettings.HillShadeToggle = active;
                    (_mapObject as GeologicalSurface)?.OnSurfacesSettingsChange?.Invoke();
                }
            }
        }

        /// <summary>
        /// The lower bound is a fiftieth of the initial depth span, floored, at least 1 and at most
        /// 50: span 1200 gives 24, span 30 gives 1, span 5000 gives 50.
        /// </summary>
        private void GenerateContoursLine(string value)
        {
            var minValue = _surfaceObject2D.InitialMinMaxDepth.x;
            var maxValue = _surfaceObject2D.InitialMinMaxDepth.y;
            var diff = Mathf.Abs(maxValue - minValue) / _contoursMaxDivisions;
            var min = diff > _contoursMaxDivisions ? _contoursMaxDivisions : Mathf.Max(1, Mathf.FloorToInt(diff));
            // The maximum is taken from the depth span.
            ClampInputField(_contoursInputField, min, Mathf.FloorToInt(Mathf.Abs(maxValue - minValue)));
            
            int.TryParse(_contoursInputField.text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var contoursDistance);

            // Returning here also skips saving, so an interval typed while contours are off is not
            // stored; SetContourToggle still reads it from the field when contours are turned on.
            if (!_contoursToggle.isOn || _surfaceObject2D.SurfacePopupUserSettings.ContoursIntervalRange == contoursDistance) return;
            
            _surfaceObject2D.SurfacePopupUserSettings.ContoursIntervalRange = contoursDistance;
            // GenerateContours receives the saved toggle state, the loading bar and the surface;
            // the null-conditional call does nothing when no handler is attached.
            _surfaceObject2D.GeologicalSurface.GenerateContours?.Invoke(_surfaceObject2D.SurfacePopupUserSettings.ContoursToggle, loadingBar, _surfaceObject2D.GeologicalSurface);
        }
        
        /// <summary>
        /// Rewrites the field only when needed: an integer above max becomes max, below min becomes
        /// min, and text that is not an invariant integer (empty, or a decimal such as 2.5) becomes
        /// min. Afterwards the field always holds integer text.
        /// </summary>
        private void ClampInputField(TMP_InputField inputField, int min, int max)
        {
            if (int.TryParse(inputField.text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
            {
                if (value > max)
                {
                    inputField.text = max.ToString(CultureInfo.InvariantCulture);
                }
                else if (value < min)
                {
                    inputField.text = min.ToString(CultureInfo.InvariantCulture);
                }
            }
            else
            {
                inputField.text = min.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Checks run in order and the first match wins: a min field is held at least 1 below
        /// minMaxDepth.y, a max field at least 1 above minMaxDepth.x, then either is kept inside
        /// the initial range widened to whole numbers. Unparseable text takes the initial bound for
        /// its end. Example: minMaxDepth (0, 100), min field 150 becomes 99; initial range (-3.4,
        /// 120.2), max field 130 becomes 121.
        /// </summary>
        private void ClampDepthRangeInputField(TMP_InputField inputField, bool isMinValue)
        {
            var min = Mathf.FloorToInt(_surfaceObject2D.InitialMinMaxDepth.x);
            var max = Mathf.CeilToInt(_surfaceObject2D.InitialMinMaxDepth.y);

            if (int.TryParse(inputField.text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
            {
                // minMaxDepth.y - 1 is a float, so a fractional range end writes fractional text
                // such as 99.5, which UpdateCustomDepth then parses as a float.
                if (isMinValue && value > minMaxDepth.y - 1)
                {
                    inputField.text = (minMaxDepth.y - 1).ToString(CultureInfo.InvariantCulture);
                }
                else if (!isMinValue && value < minMaxDepth.x + 1)
                {
                    inputField.text = (minMaxDepth.x + 1).ToString(CultureInfo.InvariantCulture);
                }
                else if (value > max)
                {
                    inputField.text = max.ToString(CultureInfo.InvariantCulture);
                }
                else if (value < min)
                {
                    inputField.text = min.ToString(CultureInfo.InvariantCulture);
                }
            }
            else
            {
                inputField.text = isMinValue ? min.ToString(CultureInfo.InvariantCulture) : max.ToString(CultureInfo.InvariantCulture);
            }
        }
    }
}
