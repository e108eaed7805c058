/*
 * Shows and edits the display settings of one map sub-layer, with the option to apply the same
 * edits to its sibling sub-layers. SetQuickSettings starts each session. It runs InitInputValues,
 * which first clears the previous session. It then shows or hides each control according to the
 * settings the layer's geometry type allows, loads the layer's current values, and wires every
 * control to one of the public Action fields. Only after that is the popup passed to the
 * sub-layer's BindQuickSettings. Holding Ctrl, checked in Update, adds the sibling sub-layers to
 * the edited set, and releasing it rebuilds the session for the main layer alone. Colour-attribute
 * rows are taken from a pool, and the "Licensees" attribute gets an extra dropdown whose options
 * come from the filter attributes' JSON. Hiding the popup clears everything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Models.DataSourceLayer;
using Dorvorio.Pres.Factories;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MonoBehaviours.Map.Content;
using Dorvorio.Pres.MonoBehaviours.Map.Content.Clusters;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.SearchableList;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.LayerPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.Colors;
using Dorvorio.Shared.Models.Internal.Filters;
using Dorvorio.Startup;
using JetBrains.Annotations;
using Michsky.UI.ModernUIPack;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.SettingsPanels
{
    public class LayerSettingsPopup : PopupPanel
    {
        /// <summary>
        /// Holds whether Ctrl is held while the popup is active. Update writes it every frame, and
        /// its OnChanged handler SetCopyToSiblings adds the siblings or drops them.
        /// </summary>
        private readonly BoolWatchable _copyToSiblings = new BoolWatchable();
        /// <summary>
        /// The sub-layers being edited: the main one, plus its siblings while copying is on. Each
        /// one has IsUsingSettings set to true while the popup is visible, and Clear sets it back
        /// to false before emptying the list.
        /// </summary>
        private readonly List<SubLayer> _subLayers = new List<SubLayer>();

        /// <summary>
        /// Pool of attribute rows created under the palette list. Returning a row to the pool
        /// deactivates its GameObject.
        /// </summary>
        Pool<AttributeItem> _attributeItemPool;

        /// <summary>
        /// Rows taken from the pool, keyed by the attribute's original name. The key stops
        /// SetAttributes from adding the same attribute twice, and ClearAttributes uses these
        /// values to know what to give back to the pool.
        /// </summary>
        private readonly Dictionary<string, AttributeItem> _attributeItems =
            new Dictionary<string, AttributeItem>();

        /// <summary>
        /// True while the licensee dropdown options are being prepared. Each change runs
        /// SetAttributesParamsLoading.
        /// </summary>
        private readonly BoolWatchable _isLoadingAttrParams = new BoolWatchable();

        /// <summary>
        /// Outgoing change events. The listeners wired in InitInputValues read these fields when a
        /// control fires, so a control forwards to whatever handler is set at that moment.
        /// ClearEvents nulls every one of them between sessions.
        /// </summary>
        public Action<bool> OnLabelsVisibleChanged;
        public Action<bool> OnTintToggleChanged;
        public Action<Size> OnLabelSizeChanged;
        public Action<bool> OnUseClustersChanged;
        public Action<Size> OnPointSizeChanged;
        public Action<float> OnPointSizeFloatChanged;
        public Action<PolygonRenderType> OnPolygonRenderTypeChanged;
        public Action<float> OnLineThicknessChanged;
        public Action<FloatRange> OnLayerRangeChanged;
        public Action<FloatRange> OnLabelRangeChanged;
        public Action<float> OnOpacityChanged;
        public Action<float> OnSaturationChanged;
        Action<bool> OnUseGradientChanged;
        public Action<ParamValue> OnLayerAttributesChanged;
        public Action OnDeleteClicked;

        /// <summary>
        /// Controller of the main sub-layer. Update tests it with Unity's object-to-bool check, and
        /// SetCopyToSiblings finds the siblings through its sub-layer's Parent.
        /// </summary>
        LayerController _currentMainUser;

        AttributeItem AttrItemPrefab => UiManager.Instance.UiContainer.Panels.AttributeItemPrefab;

        [Space]
        [Header("Labels")]
        [SerializeField] Toggle _labelsToggle;
        [SerializeField] RadioButtonGroup _labelSizeRadioGroup;
        [SerializeField] Button[] _labelSizeButtons;

        [Header("Point exclusive")]
        [SerializeField] Toggle _clusterToggle;
        [SerializeField] TMP_Text _pointSizeLabel;
        [SerializeField] RadioButtonGroup _pointSizeRadioGroup;
        [SerializeField] Slider _pointSizeSlider;
        [SerializeField] Button[] _pointSizeButtons;

        [Header("Line and polygon exclusive")]
        [SerializeField] TMP_Text _polygonRenderLabel;
        [SerializeField] RadioButtonGroup _polygonRenderRadioGroup;
        [SerializeField] Button _fillButton;
        [SerializeField] Button _outlineButton;
        [SerializeField] Button _fillAndOutlineButton;
        [SerializeField] TMP_Text _lineThicknessLabel;
        [SerializeField] Slider _lineThicknessSlider;

        [Header("Zoom ranges")]
        [SerializeField] RangeSlider _layerRangeSlider;
        [SerializeField] RangeSlider _labelRangeSlider;

        [Header("Attributes")]
        [SerializeField] Slider _opacitySlider;
        [SerializeField] Slider _saturationSlider;
        [SerializeField] Toggle _gradientToggle;
        [SerializeField] Toggle _tintToggle;
        [SerializeField] RectTransform _attributeContainer;
        [SerializeField] RectTransform _paletteListContainer;
        [SerializeField] ScrollRect _scrollRectPaletteListContainer;

        [Header("Other")]
        [SerializeField] Button _heatmapButton;
        [SerializeField] Button _exportButton;
        [SerializeField] Button _deleteButton;

        [Header("Parameters")]
        [SerializeField] PopupPanel _paramPopup;
        [SerializeField] SearchableDropdown _dropdown;
        [SerializeField] UIManagerProgressBarLoop _paramsDropdownLoadingBar;

        /// <summary>
        /// The option text last picked in the licensee dropdown. It is passed to
        /// ChangeActiveAttribute only when useParams is true, and SetQuickSettings resets it to
        /// empty.
        /// </summary>
        private string _attributeParams;
        /// <summary>
        /// The palette scroll view's full height, read once in Init. It is the cap when the view is
        /// shrunk to fit fewer rows.
        /// </summary>
        private float _maxScrollViewHeight;
        /// <summary>
        /// Height of one attribute row, taken from the prefab, used to size the palette view.
        /// </summary>
        private float _attributeHeight;

        [Header("Stylables")]
        [SerializeField] List<TextMeshProUGUI> _textTmpElements;

        /// <summary>
        /// Turns true the first time SetLicenseeList runs and stays true. Until then the dropdown
        /// can't be used, even when nothing is loading.
        /// </summary>
        bool _dropdownInitialized;
        /// <summary>
        /// The range sliders' events are subscribed with += and ClearEvents never resets them, so
        /// this flag makes sure they are subscribed only once. They still reach each new session's
        /// handlers because they read the Action fields at call time.
        /// </summary>
        bool _rangeSliderListenersAdded;

        /// <summary>
        /// One-time setup, which has to run before SetQuickSettings. It builds the pool and radio
        /// groups, hooks the visibility and Ctrl handlers, and records the layout heights used
        /// later for sizing the palette.
        /// </summary>
        public override void Init()
        {
            PreferredAlignment = Alignment.Right;
            SmartPositionOnUpdate = true;

            _attributeItemPool = new Pool<AttributeItem>(() => Instantiate(AttrItemPrefab, _paletteListContainer),
                a => { },
                a => a.gameObject.SetActive(false));

            foreach (RangeSlider rangeSlider in new[] {_layerRangeSlider, _labelRangeSlider})
            {
                // Both range sliders use the full zoom range and show whole-number values.
                rangeSlider.Init(DefaultMapLayerSettings.FullZoomRange);
                rangeSlider.UseFloatValues = false;
                rangeSlider.SetHandleValueHidden(false);
            }

            _labelSizeRadioGroup.Init(_labelSizeButtons);
            _pointSizeRadioGroup.Init(_pointSizeButtons);

            // The order of these buttons sets the radio index that is later cast to
            // PolygonRenderType.
            _polygonRenderRadioGroup.Init(new[] {_fillButton, _outlineButton, _fillAndOutlineButton});

            _paramPopup.ShowDelay = 0.1f;
            _paramPopup.PreferredAlignment = PreferredAlignment;
            _paramPopup.InitContent(_dropdown.RectTr);

            // While the parameter popup is shown it is registered as this popup's child, and it is
            // removed again when it hides.
            _paramPopup.OnShow += () => { SetChildPopup(_paramPopup); };
            _paramPopup.OnHide += ClearChildPopup;
            _isLoadingAttrParams.OnChanged += SetAttributesParamsLoading;
            // Applies the not-loading state now. Because _dropdownInitialized is still false, the
            // dropdown starts non-interactable.
            SetAttributesParamsLoading(false);

            WIsVisible.OnChanged += OnVisibleChanged;

            _copyToSiblings.OnChanged += SetCopyToSiblings;

            // Has to be read before any session resizes the scroll view, because InitInputValues
            // overwrites this same sizeDelta.
            _maxScrollViewHeight =
                _scrollRectPaletteListContainer.GetComponent<RectTransform>().sizeDelta.y;

            _attributeHeight = AttrItemPrefab.gameObject.GetComponent<RectTransform>().sizeDelta.y;

            SetVisible(false, false);
        }

        /// <summary>
        /// Restyles the texts, sliders, radio groups, buttons and dropdown to the given style.
        /// </summary>
        protected override void SetTheme2(IUiStyle style)
        {
            foreach (TextMeshProUGUI text in _textTmpElements)
            {
                // Restyles each text but keeps its current font size.
                ComponentStyling.StyleTextCustomSize(text, (int) text.fontSize);
            }

            ComponentStyling.StyleText(_lineThicknessLabel, TextType.Regular);

            foreach (RangeSlider rangeSlider in new[] {_labelRangeSlider, _layerRangeSlider})
            {
                ComponentStyling.StyleRangeSlider(rangeSlider, style);
                // Colours the range slider parent's children at index 1 and 2 as icons. This
                // relies on that fixed order in the hierarchy.
                var parent = rangeSlider.transform.parent;
                parent.GetChild(1).GetComponent<Image>().color = style.IconColor;
                parent.GetChild(2).GetComponent<Image>().color = style.IconColor;
            }

            ComponentStyling.StyleScrollRect(_scrollRectPaletteListContainer, style, false);

            _labelSizeRadioGroup.SetTheme(style);
            _pointSizeRadioGroup.SetTheme(style);
            ComponentStyling.StyleSlider(_pointSizeSlider, style);
            _polygonRenderRadioGroup.SetTheme(style);
            ComponentStyling.StyleSlider(_lineThicknessSlider, style);

            ComponentStyling.StyleSlider(_opacitySlider, style);
            ComponentStyling.StyleSlider(_saturationSlider, style);

            ComponentStyling.StyleSelectable(_heatmapButton, style, DropdownStyle.Regular);
            ComponentStyling.StyleSelectable(_exportButton, style, DropdownStyle.Regular);
            ComponentStyling.StyleSelectable(_deleteButton, style, DropdownStyle.Regular);
            _dropdown.SetTheme(style, DropdownStyle.Regular);
            ComponentStyling.StyleProgressBarSubtile(_paramsDropdownLoadingBar, style);

            // Swaps the tint toggle's checkmark sprite, found by a fixed child path.
            _tintToggle.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite =
                style.UiIcons.CheckboxChecked;
            ComponentStyling.StyleText(_tintToggle.transform.GetChild(1).GetComponent<TMP_Text>(), TextType.Regular);
        }

        /// <summary>
        /// Passes the visibility to each edited sub-layer. On hide, Clear then sets them to false
        /// and releases them.
        /// </summary>
        private void OnVisibleChanged(bool isVisible)
        {
            if (_subLayers.Any())
            {
                _subLayers.ForEach(c => c.IsUsingSettings.Value = isVisible);
            }

            if (!isVisible)
            {
                Clear();
            }
        }

        /// <summary>
        /// Starts a session for a controller, and does nothing while the popup is being dragged.
        /// Clearing the UI selection stops a previously focused control from keeping input.
        /// Listeners are wired before BindQuickSettings, so the values seeded into the controls run
        /// while every Action field is still null and are not sent back to the layer as changes.
        /// </summary>
        public void SetQuickSettings(LayerController controller)
        {
            if (IsDragged) return;

            _attributeParams = string.Empty;
            EventSystem.current.SetSelectedGameObject(null);

            _currentMainUser = controller;
            InitInputValues(_currentMainUser.SubLayer);
            _currentMainUser.SubLayer.BindQuickSettings(this);
        }

        /// <summary>
        /// Clear runs first so the AddListener calls below don't stack on top of the previous
        /// session's listeners or pooled rows.
        /// </summary>
        private void InitInputValues(SubLayer layer)
        {
            Clear();

            _subLayers.Add(layer);

            // When hidden, OnVisibleChanged sets the flag later, when the popup is shown.
            if (IsVisible)
            {
                layer.IsUsingSettings.Value = true;
            }

            // The geometry type's available settings decide which sections appear. Graphics gate
            // the labels, ranges, thickness and tint, and points and polygons gate their own
            // controls.
            LayerSettingsModel settingsModel = layer.DataType.GeoType().AvailableSettings();
            var settings = layer.Settings;

            _deleteButton.gameObject.SetActive(layer.IsEditable);
            if (layer.IsEditable)
            {
                // The delete handler is added only for editable layers, whose button is the only
                // one shown.
                _deleteButton.onClick.AddListener(() => { OnDeleteClicked?.Invoke(); });
            }

            _exportButton.onClick.AddListener(() =>
            {
                Singleton<ContentManager>.Instance.ExportLayerFullFileBrowser(layer);
            });

            bool graphicsExist = settingsModel.HasGraphics;

            _labelsToggle.transform.parent.gameObject.SetActive(graphicsExist);
            _labelRangeSlider.transform.parent.gameObject.SetActive(graphicsExist);

            // The cluster toggle needs both the global cluster switch and point geometry.
            _clusterToggle.gameObject.SetActive(ClusterRenderer.ClustersOn && settingsModel.HasPoints);
            _pointSizeRadioGroup.RectTr.parent.gameObject.SetActive(settingsModel.HasPoints);

            _lineThicknessSlider.gameObject.SetActive(graphicsExist);
            // The thickness label and its parent follow whether the slider was just activated.
            _lineThicknessLabel.gameObject.SetActive(_lineThicknessSlider.gameObject.activeSelf);
            _lineThicknessLabel.transform.parent.gameObject.SetActive(
                _lineThicknessSlider.gameObject.activeSelf);

            // The render-type group is shown for point layers as well as polygon layers.
            _polygonRenderRadioGroup.gameObject.SetActive(settingsModel.HasPolygons || settingsModel.HasPoints);
            _polygonRenderLabel.gameObject.SetActive(_polygonRenderRadioGroup.gameObject.activeSelf);
            _polygonRenderLabel.transform.parent.gameObject.SetActive(
                _polygonRenderRadioGroup.gameObject.activeSelf);

            // The attribute section appears only for map-object layers that have colourable
            // attributes and graphics. Inside it, the opacity, saturation and tint controls follow
            // the tint settings the geometry allows.
            if (layer is MapObjectSubLayer mapObjectSubLayer &&
                mapObjectSubLayer.ColorableAttribute.HasAttributes &&
                graphicsExist)
            {
                _attributeContainer.gameObject.SetActive(true);
                _opacitySlider.transform.parent.gameObject.SetActive(settingsModel.Tint.AllowOpacity);
                _saturationSlider.transform.parent.gameObject.SetActive(settingsModel.Tint.AllowSaturation);
                _tintToggle.gameObject.SetActive(settingsModel.Tint.Any);
            }
            else
            {
                _attributeContainer.gameObject.SetActive(false);
            }

            if (graphicsExist)
            {
                // Every value here is set before its listener is added, so Unity's change events
                // raised while seeding have nothing to call.
                _labelsToggle.isOn = settings.LabelSettings.IsEnabled;

                _labelsToggle.onValueChanged.AddListener(visible => OnLabelsVisibleChanged?.Invoke(visible));

                _labelSizeRadioGroup.Value = (int) settings.LabelSettings.Size;

                _labelSizeRadioGroup.OnValueChanged +=
                    index => OnLabelSizeChanged?.Invoke((Size) index);

                // The zoom-range subscriptions are made on the first session only; see
                // _rangeSliderListenersAdded.
                _layerRangeSlider.SetCurrentValue(settings.ZoomRange);
                if (!_rangeSliderListenersAdded)
                {
                    _layerRangeSlider.OnValueChange += range => OnLayerRangeChanged?.Invoke(range);
                }

                _labelRangeSlider.SetCurrentValue(settings.LabelSettings.ZoomRange);
                if (!_rangeSliderListenersAdded)
                {
                    _labelRangeSlider.OnValueChange += range => OnLabelRangeChanged?.Invoke(range);
                    _rangeSliderListenersAdded = true;
                }

                // Converts the stored width from LineObject.WidthRange into the slider's range,
                // and the listener below converts back. For example, with a width range of 0–10
                // and a slider of 0–1, a width of 5 shows as 0.5.
                _lineThicknessSlider.value =
                    FloatRange.RemapValue(LineObject.WidthRange, _lineThicknessSlider.Range(),
                        settings.LineThickness);
                _lineThicknessSlider.onValueChanged.AddListener(value =>
                    OnLineThicknessChanged?.Invoke(FloatRange.RemapValue(_lineThicknessSlider.Range(),
                        LineObject.WidthRange, value)));

                if (settingsModel.HasPoints)
                {
                    _clusterToggle.isOn = settings.UseClusters;
                    _clusterToggle.onValueChanged.AddListener(on => OnUseClustersChanged?.Invoke(on));

                    _pointSizeRadioGroup.Value = (int) settings.PointSize;

                    _pointSizeRadioGroup.OnValueChanged +=
                        index => OnPointSizeChanged?.Invoke((Size) index);

                    // Point size is stored as a fraction of the slider maximum. With a maximum of
                    // 100, a stored 0.25 shows as 25, and moving the slider to 40 sends 0.4.
                    _pointSizeSlider.value = settings.PointSizeFloat * _pointSizeSlider.maxValue;
                    _pointSizeSlider.onValueChanged.AddListener(size =>
                        OnPointSizeFloatChanged?.Invoke(size / _pointSizeSlider.maxValue));
                }

                if (settingsModel.HasPolygons || settingsModel.HasPoints)
                {
                    // Line thickness can be edited only when outlines are drawn, so the Fill
                    // render type locks the slider.
                    void SetLineThicknessInteractable(PolygonRenderType type) =>
                        _lineThicknessSlider.interactable = type is
                            PolygonRenderType.Outline or PolygonRenderType.FillAndOutline;

                    SetLineThicknessInteractable(settings.PolygonRenderType);

                    _polygonRenderRadioGroup.Value = (int) settings.PolygonRenderType;

                    _polygonRenderRadioGroup.OnValueChanged += index =>
                    {
                        // Relies on the radio index matching the enum's numbering, which the
                        // button order from Init sets.
                        PolygonRenderType type = (PolygonRenderType) index;

                        SetLineThicknessInteractable(type);
                        OnPolygonRenderTypeChanged?.Invoke(type);
                    };
                }

                _tintToggle.isOn = layer.Settings.WatchableTintEnabled.Value;
                _tintToggle.onValueChanged.AddListener(visible => OnTintToggleChanged?.Invoke(visible));

                // Opacity and saturation are stored as fractions of the slider maximum, in the
                // same way as point size.
                _opacitySlider.value = settings.Opacity * _opacitySlider.maxValue;

                _opacitySlider.onValueChanged.AddListener(opacity =>
                    OnOpacityChanged?.Invoke(opacity / _opacitySlider.maxValue));

                _saturationSlider.value = settings.Saturation * _saturationSlider.maxValue;

                _saturationSlider.onValueChanged.AddListener(sat =>
                    OnSaturationChanged?.Invoke(sat / _saturationSlider.maxValue));
            }

            // Removes the previous session's triggers before SetAttributes registers the licensee
            // row's trigger.
            _paramPopup.ClearAllTriggers();
            _paramPopup.HideImmediate();

            if (settingsModel.HasAttributes)
            {
                if (layer is MapObjectSubLayer mapObjectLayer)
                {
                    SetAttributes(new ParamValue(mapObjectLayer.ColorableAttribute.ActiveAttribute.ValueName));

                    // The loading flag stays true only briefly, since SetLicenseeList runs
                    // straight away and sets it back to false.
                    _isLoadingAttrParams.Value = true;
                    SetLicenseeList(mapObjectLayer);
                }
            }

            if (layer is MapObjectSubLayer mapObjectSub)
            {
                if (mapObjectSub.ColorableAttribute.HasAttributes &&
                    mapObjectSub.ColorableAttribute.AttributeWithPresetColor != null)
                {
                    // Sizes the palette to fit its rows, up to the recorded maximum. For example,
                    // 3 rows of 40 give 120 when the maximum is 300, while 10 rows would ask for
                    // 400 and get 300.
                    float colorableAttributeHeight =
                        mapObjectSub.ColorableAttribute.AttributeWithPresetColor.Length * _attributeHeight;

                    if (colorableAttributeHeight < _maxScrollViewHeight)
                    {
                        _scrollRectPaletteListContainer.GetComponent<RectTransform>().sizeDelta =
                            new Vector2(_scrollRectPaletteListContainer.GetComponent<RectTransform>().sizeDelta.x,
                                colorableAttributeHeight);
                    }
                    else
                    {
                        _scrollRectPaletteListContainer.GetComponent<RectTransform>().sizeDelta =
                            new Vector2(_scrollRectPaletteListContainer.GetComponent<RectTransform>().sizeDelta.x,
                                _maxScrollViewHeight);
                    }
                }
            }

            _heatmapButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Fills the dropdown, then replaces its handlers with one that stores the chosen option's
        /// text and applies "Licensees" with that parameter.
        /// </summary>
        private void SetLicenseeList(MapObjectSubLayer mapObjectSubLayer)
        {
            SetLicenseesDropdown(mapObjectSubLayer);
            _dropdown.ClearEvents();
            _dropdown.OnValueChanged += valueIndex =>
            {
                var value = _dropdown.OptionsString[valueIndex];

                _attributeParams = value;
                TriggerAttributesChange("Licensees", true);
            };

            // The flag is set before the loading state is applied, so the calls below can make the
            // dropdown interactable. The explicit call also covers the case where the watchable
            // was already false and raised no change.
            _dropdownInitialized = true;
            _isLoadingAttrParams.Value = false;
            SetAttributesParamsLoading(_isLoadingAttrParams);
        }

        /// <summary>
        /// Finds the filter attribute set whose content type and data-type string match the layer,
        /// then the attribute named "Licensees" in it. If there is none, the options are left as
        /// they are. Otherwise the values are sorted alphabetically and "All Companies" is put at
        /// index 0.
        /// </summary>
        private void SetLicenseesDropdown(MapObjectSubLayer mapObjectSubLayer)
        {
            string attributeName = "Licensees";
            var licenseeListAttribute = FilterManager.Instance
                .AdvancedFilterAttributes
                .FirstOrDefault(x => (x.FilterContentType == mapObjectSubLayer.ContentType &&
                                      x.FilterDataType == mapObjectSubLayer.DataType.ToString()))?.Attributes
                .FirstOrDefault(x => x.Name == attributeName);

            if (licenseeListAttribute is null) return;

            var licenseeListAttributeValue = GetDropdownValue(licenseeListAttribute);
            var sortedLicenseeListAttributeValue = licenseeListAttributeValue.Any()
                ? licenseeListAttributeValue.OrderBy(c => c).ToList()
                : new List<string>();
            sortedLicenseeListAttributeValue.Insert(0, "All Companies");

            _dropdown.SetOptions(sortedLicenseeListAttributeValue);
        }

        /// <summary>
        /// Parses the attribute's value as a JSON list of objects and reads only the first object's
        /// "Value" collection. Duplicates and blank strings are dropped and first-seen order is
        /// kept. For example, "B","A","B"," " gives B, A, which the caller then sorts. A null
        /// attribute or an empty list gives an empty result.
        /// </summary>
        private List<string> GetDropdownValue(FilterAttribute licenseeAttributeValue)
        {
            var licenseeListAttributeValue = new List<string>();
            if (licenseeAttributeValue is null)
            {
                return licenseeListAttributeValue;
            }

            var optionsArr = JsonConvert
                .DeserializeObject<List<Dictionary<string, object>>>(licenseeAttributeValue.Value.ToString());
            if (optionsArr.Count > 0)
            {
                foreach (object value in (IEnumerable) optionsArr[0]["Value"])
                {
                    if (!licenseeListAttributeValue.Contains(value.ToString()) &&
                        !string.IsNullOrWhiteSpace(value.ToString()))
                    {
                        licenseeListAttributeValue.Add(value.ToString());
                    }
                }
            }

            return licenseeListAttributeValue;
        }

        /// <summary>
        /// Builds one pooled row for each preset-coloured attribute. Names containing "theme" are
        /// applied as "Theme", and "Licensees" is labelled "Licensee" and is the only one with
        /// parameters. Rows are sorted by label in descending order. An attribute gets a row only
        /// if its colour name is a known colour section, ignoring case. The row shows the section's
        /// first and last colours and is marked active when its computed name equals the active
        /// attribute's ValueName.
        /// </summary>
        private void SetAttributes(ParamValue activeAttribute)
        {
            if (_currentMainUser.SubLayer is not MapObjectSubLayer mapObjectSubLayer) return;
            if (mapObjectSubLayer.ColorableAttribute.AttributeWithPresetColor == null) return;

            foreach (var attribute in
                     mapObjectSubLayer.ColorableAttribute.AttributeWithPresetColor.Select(item =>
                     {
                         string result = item;

                         if (item.Contains("theme"))
                         {
                             result = "Theme";
                         }

                         bool isLicensee = item == "Licensees";
                         string fixedLabel = isLicensee ? "Licensee" : result;

                         return new { OriginalItem = item, CalculatedAttributeName = result, FixedLabel = fixedLabel, HasParameters = isLicensee };
                     }).OrderByDescending(x => x.FixedLabel).ToList())
            {
                string originalItem = attribute.OriginalItem;
                string attributeName = attribute.CalculatedAttributeName;
                string label = attribute.FixedLabel;
                bool hasParameters = attribute.HasParameters;

                var colorLabel = Singleton<ColorManager>.Instance.ColorAttributeName(originalItem);

                if (Singleton<ColorManager>.Instance.ColorSections.Contains(colorLabel,
                    StringComparer.OrdinalIgnoreCase))
                {
                    RGB[] colors = Singleton<ColorManager>.Instance.GetSectionColors(colorLabel);
                    var hexColors = new Color[]
                    {
                        colors.First().ToUnityColor(), colors.Last().ToUnityColor()
                    };

                    if (!_attributeItems.ContainsKey(originalItem))
                    {
                        AttributeItem item = _attributeItemPool.Get().Init(label, hexColors[0], hexColors[1],
                            attributeName == mapObjectSubLayer.ColorableAttribute.ActiveAttribute.ValueName, hasParameters);

                        _attributeItems.Add(originalItem, item);

                        // A click applies the attribute without parameters. For "Licensees" this
                        // is ignored, so the licensee colouring changes only through the dropdown.
                        item.OnClick = () =>
                        {
                            TriggerAttributesChange(attributeName,
                                false);
                        };

                        if (hasParameters)
                        {
                            _paramPopup.AddTrigger(item.ParamTrigger, null);
                            // Preselects the first parameter of the active attribute, if it has
                            // one.
                            _dropdown.TrySetValue(activeAttribute.Parameters?.FirstOrDefault(), true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the attribute to every edited sub-layer, so siblings follow too while Ctrl is
        /// held.
        /// </summary>
        private void TriggerAttributesChange(string attributeName, bool useParams)
        {
            if (attributeName == "Licensees" && !useParams) return;

            foreach (SubLayer subLayer in _subLayers)
            {
                if (subLayer is MapObjectSubLayer mapObjectSubLayer &&
                    mapObjectSubLayer.ColorableAttribute != null)
                {
                    mapObjectSubLayer.ColorableAttribute.ChangeActiveAttribute(attributeName,
                        useParams ? _attributeParams : null);
                }
            }
        }

        /// <summary>
        /// Returns the pooled rows and drops all listeners. It then sets IsUsingSettings to false
        /// on each sub-layer before emptying the list, since after that they could no longer be
        /// reached.
        /// </summary>
        private void Clear()
        {
            ClearAttributes();
            ClearEvents();

            _subLayers.ForEach(l => l.IsUsingSettings.Value = false);
            _subLayers.Clear();
        }

        private void ClearAttributes()
        {
            if (_attributeItems != null)
            {
                foreach (AttributeItem poolItem in _attributeItems.Values)
                {
                    _attributeItemPool.Return(poolItem);
                }

                // Resets the shared active-row reference, because the rows it could point to are
                // back in the pool.
                AttributeItem.ActiveItem = null;
            }
            
            _attributeItems?.Clear();
        }

        /// <summary>
        /// The range sliders' OnValueChange subscriptions are deliberately kept, because they
        /// forward through OnLayerRangeChanged and OnLabelRangeChanged, which are nulled below.
        /// </summary>
        private void ClearEvents()
        {
            _labelSizeRadioGroup.OnValueChanged = null;
            _pointSizeRadioGroup.OnValueChanged = null;
            _polygonRenderRadioGroup.OnValueChanged = null;

            _pointSizeSlider.onValueChanged.RemoveAllListeners();
            _lineThicknessSlider.onValueChanged.RemoveAllListeners();
            _labelsToggle.onValueChanged.RemoveAllListeners();
            _tintToggle.onValueChanged.RemoveAllListeners();
            _clusterToggle.onValueChanged.RemoveAllListeners();

            _opacitySlider.onValueChanged.RemoveAllListeners();
            _saturationSlider.onValueChanged.RemoveAllListeners();
            
            _deleteButton.onClick.RemoveAllListeners();
            _exportButton.onClick.RemoveAllListeners();
            _heatmapButton.onClick.RemoveAllListeners();

            OnTintToggleChanged = null;
            OnLabelsVisibleChanged = null;
            OnUseClustersChanged = null;
            OnPointSizeChanged = null;
            OnPointSizeFloatChanged = null;
            OnPolygonRenderTypeChanged = null;
            OnLineThicknessChanged = null;
            OnLayerRangeChanged = null;
            OnLabelRangeChanged = null;
            OnOpacityChanged = null;
            OnSaturationChanged = null;
            OnUseGradientChanged = null;
            OnLabelSizeChanged = null;
            OnLayerAttributesChanged = null;
            OnDeleteClicked = null;

            _dropdown.OnValueChanged = null;
        }

        /// <summary>
        /// Polls Ctrl only when a main controller exists, the popup is visible and no hide timer is
        /// running.
        /// </summary>
        [UsedImplicitly]
        void Update()
        {
            if (InputHandler.Input == null) return;
            if (!_currentMainUser || !IsVisible || HideTimerActive) return;

            _copyToSiblings.Value = InputHandler.CtrlIsPressed;
        }

        /// <summary>
        /// The dropdown can be used only once it has been initialized and nothing is loading. The
        /// loading bar is shown while loading.
        /// </summary>
        private void SetAttributesParamsLoading(bool isLoading)
        {
            _dropdown.IsInteractable = !isLoading && _dropdownInitialized;
            _paramsDropdownLoadingBar.gameObject.SetActive(isLoading);
        }

        /// <summary>
        /// Siblings are the children of the main sub-layer's parent, apart from the main sub-layer
        /// itself. If there are none, nothing happens. Turning copying on binds each sibling and
        /// adds it to _subLayers without clearing, so the main layer stays. Turning it off rebuilds
        /// the session for the main controller, and its Clear releases the siblings.
        /// </summary>
        private void SetCopyToSiblings(bool copy)
        {
            SubLayer[] layers = _currentMainUser.SubLayer.Parent?.ChildLayers?
                .Where(l => l != _currentMainUser.SubLayer).ToArray();

            if (layers == null || !layers.Any()) return;

            if (copy)
            {
                foreach (SubLayer layer in layers)
                {
                    layer.BindQuickSettings(this);
                    _subLayers.Add(layer);
                    layer.IsUsingSettings.Value = true;
                }
            }
            else
            {
                SetQuickSettings(_currentMainUser);
            }
        }
    }
}
