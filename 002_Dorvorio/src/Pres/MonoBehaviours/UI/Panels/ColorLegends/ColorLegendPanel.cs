/*
 * Builds a scrollable legend panel that lists the named colors used by each color attribute active
 * on a main layer's sub-layers. Init(Guid) waits for the content to be registered and then for its
 * HasContent flag, and passes the content's layer to Init(MainLayer). That overload picks the
 * sub-layers to show, subscribes to their color-attribute changes and calls RefreshPalettes.
 * RefreshPalettes builds one color list per active attribute through GetPalette, then creates or
 * destroys ColorLegendPalette widgets to match those lists. Finally it gives each widget the
 * sub-layers that use its attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.Factories;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.ColorLegends
{
    public class ColorLegendPanel : UiPanel
    {
        RectTransform _colorItemContainer;
        Pool<LayerTintButton> _layerTintButtonPool;
        Pool<ColorLegendItem> _itemsPool;
        ScrollRect _scrollRect;
        Guid _contentId;

        /// <summary>
        /// Sub-layers shown in the legend, filled by Init(MainLayer); RefreshPalettes and Clear
        /// both walk this list.
        /// </summary>
        readonly List<SubLayer> _layers = new List<SubLayer>();
        /// <summary>
        /// Palette widgets on screen, keyed by attribute value name; RefreshPalettes keeps them in
        /// step with _paletteCache.
        /// </summary>
        readonly Dictionary<string, ColorLegendPalette> _palettes = new Dictionary<string, ColorLegendPalette>();
        /// <summary>
        /// Scratch map from attribute name to its colors, filled and emptied within each
        /// RefreshPalettes pass.
        /// </summary>
        readonly Dictionary<string, IEnumerable<NamedColor>> _paletteCache = new Dictionary<string, IEnumerable<NamedColor>>();
        /// <summary>
        /// Scratch list that GetPalette fills and then empties on every call, so it holds nothing
        /// between calls.
        /// </summary>
        readonly List<NamedColor> _colorsCache = new List<NamedColor>();
        protected override string InitialPanelName => "Color Legend";
        public override UiManager.UiSectionRef SectionRef => UiManager.UiSectionRef.ColorLegend;
        /// <summary>
        /// The content id, as a string, is the only section parameter.
        /// </summary>
        public override string[] SectionRefParams => new[] { _contentId.ToString() };

        /// <summary>
        /// Built on first use; the last delegate hides a button and moves it back under this panel.
        /// </summary>
        Pool<LayerTintButton> LayerTintButtonPool => _layerTintButtonPool ??=
            new Pool<LayerTintButton>(
                () => Instantiate(UiManager.Instance.UiContainer.Panels.ColorLegendTintButtonPrefab),
                _ => { },
                (g) =>
                {
                    g.gameObject.SetActive(false);
                    g.transform.SetParent(transform);
                }
            );

        // New items are made under this panel, where returned ones wait: ColorLegendItem.Init reads
        // its parent.
        Pool<ColorLegendItem> ItemsPool => _itemsPool ??=
            new Pool<ColorLegendItem>(
                () => Instantiate(UiManager.Instance.UiContainer.Panels.ColorLegendItemPrefab, transform),
                _ => { },
                (g) =>
                {
                    g.gameObject.SetActive(false);
                    g.transform.SetParent(transform);
                }
            );

        /// <summary>
        /// Sets the panel up from a content id; if the content is not known yet, it retries on
        /// each layer collection update until the content is found.
        /// </summary>
        public ColorLegendPanel Init(Guid contentId)
        {
            InitUiPanel(null);
            // Init(Guid) reaches Init(MainLayer) later, which calls this again; the _scrollRect
            // check keeps it to a single scroll view.
            InitComponents();

            _contentId = contentId;
            // Shown until the content resolves; Init(MainLayer) then replaces it with the layer's
            // name.
            PanelName.Value = "[...] Color Legend";
            Header.SetIcon(ApplicationSettings.Theme.UiStyle.UiIcons.ColorLegend);
            if (!TrySetupPanel())
            {
                // Retries on each layer collection update; the OnDestroying handler unsubscribes
                // if the panel closes before the content appears.
                LayerManager.OnLayersCollectionUpdated += SetupPanel;
                OnDestroying += () => LayerManager.OnLayersCollectionUpdated -= SetupPanel;
            }

            return this;

            void SetupPanel()
            {
                // Unsubscribes itself after the first success, so the content lookup stops
                // retrying.
                if (TrySetupPanel())
                    LayerManager.OnLayersCollectionUpdated -= SetupPanel;
            }

            bool TrySetupPanel()
            {
                // Returns false only when the content is not registered yet; a known content
                // without data still counts as success and waits on HasContent.
                if (!ContentManager.Instance.ContentFactory.TryGetContent(contentId, out var content))
                    return false;

                void InitFromContent() => Init(content.Layer);

                if (content.State.HasContent)
                {
                    InitFromContent();
                }
                else
                {
                    // InitFromContent runs on each HasContent change until the panel is destroyed.
                    content.State.HasContent.OnValueChanged += InitFromContent;
                    OnDestroying += () => content.State.HasContent.OnValueChanged -= InitFromContent;
                }

                return true;
            }
        }

        /// <summary>
        /// Fills the legend from a main layer, either called directly or from Init(Guid). A null
        /// layer logs an error and returns the panel with an empty scroll view.
        /// </summary>
        public ColorLegendPanel Init(MainLayer mainLayer)
        {
            InitUiPanel(null);
            InitComponents();

            if (mainLayer == null)
            {
                Debug.LogError("ColorLegendPanel.Init, MainLayer is null");
                return this;
            }

            // Taken from the layer so SectionRefParams works for both entry points.
            _contentId = mainLayer.Settings.ContentId;
            PanelName.Value = mainLayer.Name + " Color Legend";
            Header.SetIcon(ApplicationSettings.Theme.UiStyle.UiIcons.ColorLegend);

            if (mainLayer.HasChildren)
            {
                foreach (var subLayer in mainLayer.ChildLayers)
                {
                    // A direct cast, so a child that is not a MapObjectSubLayer throws
                    // InvalidCastException here.
                    var layer = (MapObjectSubLayer)subLayer;
                    // Skips layers without preset color data and goes on with the rest.
                    if (layer.ColorableAttribute?.AttributeWithPresetColor == null)
                        continue;

                    // A layer is listed only when it has at least one preset-color attribute and
                    // also has draw data.
                    if (layer.ColorableAttribute.AttributeWithPresetColor.Any() && layer.HasDrawData)
                        _layers.Add(subLayer);
                }
            }

            foreach (var subLayer in _layers)
            {
                // A change to any listed layer's color attribute rebuilds the palettes; Clear
                // removes these handlers on destroy.
                subLayer.Settings.WatchableColorAttribute.OnValueChanged += RefreshPalettes;
            }

            RefreshPalettes();

            OnDestroying += Clear;

            SetTheme(ApplicationSettings.Theme.UiStyle);

            return this;
        }

        /// <summary>
        /// Creates the scroll view once per panel; later calls return at the check, so the theme
        /// handler is added only once.
        /// </summary>
        void InitComponents()
        {
            if (_scrollRect) return;

            _scrollRect = Instantiate(UiManager.Instance.PrefabContainer.UiContainer.StandardScrollView, ContentBlock);
            _scrollRect.RectTr().Stretch();
            _scrollRect.verticalNormalizedPosition = 1;

            // The vertical layout and preferred-size fitter let the content grow with each
            // palette, so the view can scroll.
            var vt = _scrollRect.content.gameObject.AddComponent<VerticalLayoutGroup>();
            vt.padding = new RectOffset(10, 10, 5, 5);
            vt.spacing = 20;
            _scrollRect.content.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            OnSetTheme += SetTheme;
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        /// <summary>
        /// Restyles the scroll view and every palette widget currently shown.
        /// </summary>
        void SetTheme(Theme.IUiStyle style)
        {
            _scrollRect.StyleScrollRect(style);
            foreach (var palette in _palettes.Values)
                palette.SetTheme(style);
        }

        void RefreshPalettes()
        {
            // The rebuild is handed to CallNextFrame instead of running inside the calling event.
            InputHandler.Instance.CallNextFrame(() =>
            {
                foreach (var layer in _layers)
                {
                    // Each active attribute name is computed once; layers that share it reuse the
                    // first entry, and layers with an empty name get no palette.
                    var attributeName = ((MapObjectSubLayer)layer).ColorableAttribute.ActiveAttribute.ValueName;
                    if (!string.IsNullOrEmpty(attributeName) && !_paletteCache.ContainsKey(attributeName))
                        _paletteCache.Add(attributeName,
                            GetPalette(attributeName, (MapObjectSubLayer)layer));
                }


                // The first callback builds a widget from the cached colors for a key and records
                // it; the second clears, destroys and forgets the widget for a key.
                _paletteCache.Keys.SyncCollection(_palettes.Keys, palette =>
                    {
                        var colorLegendPalette = Instantiate(
                                UiManager.Instance.PrefabContainer.UiContainer.ColorLegendPalettePrefab,
                                _scrollRect.content)
                            .InitBase(ItemsPool, LayerTintButtonPool)
                            .InitPalette(palette, _paletteCache[palette], SetCustomAttributeColor);
                        _palettes.Add(palette, colorLegendPalette);
                    },
                    palette =>
                    {
                        var colorLegendPalette = _palettes[palette];
                        colorLegendPalette.Clear();
                        Destroy(colorLegendPalette.gameObject);
                        _palettes.Remove(palette);
                    });
                // Emptied so the next pass recomputes colors from the current settings.
                _paletteCache.Clear();

                // Each palette receives every listed sub-layer whose active attribute matches its
                // key, which may be several layers.
                foreach (var pair in _palettes)
                {
                    var mapObjectSubLayers = _layers.Select(x => x as MapObjectSubLayer);
                    var legendPanelParent = pair.Value;
                    var materialSubLayers = mapObjectSubLayers
                        .Where(l => l.ColorableAttribute.ActiveAttribute.ValueName == pair.Key).ToArray();
                    legendPanelParent.InitLayers(materialSubLayers);
                }
            }, 1);
        }

        void SetCustomAttributeColor(string arg1, string arg2, Color arg3)
        {
        }

        /// <summary>
        /// Returns the distinct named colors for an attribute, or an empty list when the layer's
        /// active attribute is a different one. The name is compared with the lowercased layer name
        /// plus "theme": for a layer named "Wells", "wellstheme" takes the theme branch and any
        /// other name takes the filter-value branch.
        /// </summary>
        IEnumerable<NamedColor> GetPalette(string attribute, MapObjectSubLayer layer)
        {
            if (layer.ColorableAttribute.ActiveAttribute.ValueName == attribute) //this layer uses this attribute space
            {
                if (attribute != layer.Name.ToLower() + "theme") //basic attribute
                {
                    var activeSection = ColorManager.Instance.ColorAttributeName(attribute);
                    // First throws if no filter group matches the layer's data type or if no
                    // attribute in that group has this name.
                    var fAtt = Dorvorio.Core.Managers.ContentManagers.FilterManager.Instance
                        .AdvancedFilterAttributes
                        .First(x => x.FilterDataType == layer.DataType.ToString()).Attributes
                        .First(y => y.Name == attribute);
                    var namedRGBPairs = ColorManager.Instance.GetSectionColorsDictionary(activeSection);
                    // fAtt.Value is enumerated untyped, and each value is looked up in the section
                    // by its lowercased text.
                    foreach (var v in (System.Collections.IEnumerable)fAtt.Value)
                    {
                        if (namedRGBPairs.ContainsKey(v.ToString().ToLower()))
                        {
                            _colorsCache.Add(new NamedColor(v.ToString(),
                                namedRGBPairs[v.ToString().ToLower()].ToUnityColor()));
                        }
                        else
                        {
                            // In this section, a value containing "/" is split into components,
                            // and each component's color fills a slot of a two-slot array that
                            // starts gray.
                            if (activeSection == "Custom hydrocarbon type" && v.ToString().Contains("/")) //pairs
                            {
                                var components = MaterialFactory.HcTypeToComponents(v.ToString().ToUpper());
                                var colors = new Color[] { Color.gray, Color.gray };
                                var iNamedColor = new NamedColor(v.ToString(), colors[0]);

                                for (var i = 0; i < components.Length; i++)
                                {
                                    colors[i] = ColorManager.Instance
                                        .GetColor(activeSection, components[i].ToLower()).ToUnityColor();
                                }

                                iNamedColor.StrippedColor = colors;
                                _colorsCache.Add(iNamedColor);
                            }

                            _colorsCache.Add(new NamedColor(v.ToString(), Color.gray));
                        }
                    }
                }
                else // theme layer attribute, no palettes, only a single color from config
                {
                    // Only the first key and the first value of the section are used.
                    var namedRGBPairs = ColorManager.Instance.GetSectionColorsDictionary(attribute.ToLower());
                    _colorsCache.Add(new NamedColor(namedRGBPairs.Keys.FirstOrDefault(),
                        namedRGBPairs.Values.FirstOrDefault().ToUnityColor()));
                }
            }

            // Distinct relies on NamedColor's equality; the cache is cleared after copying, so the
            // next call starts empty.
            var distinct = _colorsCache.Distinct().ToList();
            _colorsCache.Clear();
            return distinct;
        }

        /// <summary>
        /// Removes the color-attribute handlers added by Init(MainLayer); it is registered on
        /// OnDestroying.
        /// </summary>
        void Clear()
        {
            foreach (var layer in _layers)
            {
                layer.Settings.WatchableColorAttribute.OnValueChanged -= RefreshPalettes;
            }
        }
    }
}
