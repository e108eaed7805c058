/*
 * Builds an on-screen legend of the color sections and attribute values visible on the map, plus a
 * separate tint legend item for each sub layer with tint enabled. InitWidget creates two pools of
 * legend items and subscribes to layer, camera, content, selection and preference events. Those
 * events reach RefreshColorLegendWidget directly through RefreshWidget, after a frame through
 * DirtyWidget, or on a two-second timer through RefreshWidgetDirty once the camera stops. A
 * refresh returns all pooled items, rescans sub layers and on-screen map objects through
 * GetAllActiveAttributes and GetVisibleAttributeValue, then fetches items, sorts them by section
 * name and reorders them under the current layout container. RefreshLayout moves every legend item
 * between the vertical and horizontal containers when the widget sticks to a different edge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Watchables;
using Dorvorio.Models.DataSourceLayer;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.Utils;
using Dorvorio.Pres.Factories;
using Dorvorio.Shared.Models.GeoJson;
using Dorvorio.Pres.Theme;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Widgets.ColorLegendWidget
{
    /// <summary>
    /// Legend widget containing colors and there labels
    /// </summary>
    public class ColorLegendWidget : UiWidget
    {
        /// <summary>
        /// Items currently handed out by the main pool; the pool's get and return callbacks keep
        /// this list in sync, and Clear walks it to return everything.
        /// </summary>
        private readonly List<ColorLegendPrefab> _activeLegendItems = new List<ColorLegendPrefab>();
        /// <summary>
        /// Items handed out by the tint pool; the tint pool's return callback also detaches their
        /// saturation and opacity handlers.
        /// </summary>
        private readonly List<ColorLegendPrefab> _activeTintLegendItems = new List<ColorLegendPrefab>();
        /// <summary>
        /// Keeps the exact delegate subscribed for each tint item so the same instance can later be
        /// removed from the watchables; a newly built lambda would not match and would stay
        /// subscribed.
        /// </summary>
        private readonly Dictionary<ColorLegendPrefab, Action<float>> _tintHandlers = new Dictionary<ColorLegendPrefab, Action<float>>();
        /// <summary>
        /// Stores the polygon render type handler per sub layer for the same reason, so
        /// UnsubscribeLegendActions can remove the exact delegate.
        /// </summary>
        private readonly Dictionary<MapObjectSubLayer, Action> _polygonRenderTypeHandlers = new Dictionary<MapObjectSubLayer, Action>();

        // Fields
        [SerializeField]
        private Image _backgroundColor;

        [SerializeField]
        private RectTransform _verticalLayout;

        [SerializeField]
        private RectTransform _horizontalLayout;

        /// <summary>
        /// Container that pooled items are created in and sorted under; InitWidget sets it to the
        /// vertical layout and RefreshLayout switches it.
        /// </summary>
        private RectTransform _currentLayout;

        [SerializeField]
        private TMPro.TMP_Text _defaultLegendText;

        [Header("Prefabs")]
        [SerializeField]
        private ColorLegendPrefab _prefab;
        /// <summary>
        /// Both pools build from the same _prefab and reuse instances across refreshes instead of
        /// instantiating new ones each time.
        /// </summary>
        private Pool<ColorLegendPrefab> _colorLegendPrefabPool;
        private Pool<ColorLegendPrefab> _colorLegendTintPrefabPool;


        /// <summary>
        /// Maps an active attribute name to its display section name; a name missing from the map
        /// is used unchanged as its own section name.
        /// </summary>
        private Dictionary<string, string> _colorAttributeNames = new Dictionary<string, string>();
        /// <summary>
        /// Sub layer ContentId string to that layer's active color attribute name, for visible
        /// layers that hold map objects; rebuilt on every refresh.
        /// </summary>
        private Dictionary<string, string> _layerActiveAttribute = new Dictionary<string, string>();
        /// <summary>
        /// Section name to the distinct attribute values found on screen; a section can stay empty,
        /// and empty sections get no legend item.
        /// </summary>
        private Dictionary<string, HashSet<string>> _visibleAttributeValue = new Dictionary<string, HashSet<string>>();
        /// <summary>
        /// One entry per visible colored sub layer, collecting the on-screen values that
        /// RefreshTintLegend turns into tint items.
        /// </summary>
        private HashSet<TintLegendAttributes> _visibleTintAttributeValue = new HashSet<TintLegendAttributes>();

        // Properties
        protected override RectTransform ClosingTarget => MainCanvas.MainTaskbar.MenuBar.GetMenuButton("Widgets");


        /// <summary>
        /// The pool factories read _currentLayout only when an item is first created, so pooled
        /// items are parented to whichever container is current at that moment.
        /// </summary>
        protected override UiWidget InitWidget()
        {
            MatchAlignmentBg.type = Image.Type.Sliced;

            _colorLegendPrefabPool = new Pool<ColorLegendPrefab>(() => Instantiate(_prefab, _currentLayout),
                g =>
                {
                    g.gameObject.SetActive(true);
                    _activeLegendItems.Add(g);
                },
                r =>
                {
                    // Returning an item clears its content and hides it; the instance stays in the
                    // pool for reuse.
                    r.Clear();
                    r.gameObject.SetActive(false);
                    _activeLegendItems.Remove(r);
                });

            _colorLegendTintPrefabPool = new Pool<ColorLegendPrefab>(() => Instantiate(_prefab, _currentLayout),
                g =>
                {
                    g.gameObject.SetActive(true);
                    _activeTintLegendItems.Add(g);
                },
                r =>
                {
                    // Handlers are detached before Clear so a recycled item is no longer updated
                    // by the sub layer it showed before.
                    UnSubscribeTintPrefabAction(r);
                    r.Clear();
                    r.gameObject.SetActive(false);
                    _activeTintLegendItems.Remove(r);
                });

            _colorAttributeNames = GetColorAttributeNames();

            // Open-state changes pass the state straight through: true rebuilds the legend, false
            // only clears it.
            OnOpenUpdated += RefreshColorLegendWidget;
            SetTheme2(Startup.ApplicationSettings.Theme.UiStyle);

            Singleton<LayerManager>.Instance.OrderedMainLayers.OnAdded += SubscribeToMainLayer;
            // When a main layer is removed, every child sub layer is detached from this widget's
            // handlers and the legend is rebuilt without it.
            Singleton<LayerManager>.Instance.OrderedMainLayers.OnRemoved = x =>
            {
                foreach (var subLayer in x.ChildLayers)
                {
                    UnsubscribeLegendActions(subLayer);
                }
                RefreshColorLegendWidget(true);
            };

            CameraManager.Instance.CameraIsMoving.OnChanged += RefreshWidgetDirty;

            Singleton<ContentManager>.Instance.OnGotColorAttribute += DirtyWidget;
            SelectionManager.Instance.VisibilityButtonVal.OnValueChanged += DirtyWidget;

            Startup.ApplicationSettings.UserPreferences._wHighlightFadeMapObjects.OnValueChanged += DirtyWidget;

            // Set before DirtyLayout so the first layout pass has a container to move items from.
            _currentLayout = _verticalLayout;
            OnStick += _ => DirtyLayout();
            OnUnstick += DirtyLayout;
            DirtyLayout();

            // Closing returns every legend item to its pool.
            OnClose += Clear;

            RefreshColorLegendWidget(true);
            return this;
        }

        /// <summary>
        /// Only items active at the time of the call are restyled; items fetched later are not
        /// themed here.
        /// </summary>
        protected override void SetTheme2(IUiStyle style)
        {
            _backgroundColor.color = style.WidgetBackgroundColor;

            foreach (ColorLegendPrefab item in _activeLegendItems)
            {
                item.SetTheme(style);
            }

            _defaultLegendText.StyleText(TextType.Regular, null);
            _defaultLegendText.SetAlpha(0.5f);
        }

        private void SubscribeToMainLayer(MainLayer mainLayer)
        {
            mainLayer.IsOverrideInactive.OnValueChanged += RefreshWidget;

            foreach (var subLayer in mainLayer.ChildLayers)
            {
                SubscribeToLayer(subLayer);
            }
        }

        private void SubscribeToLayer(SubLayer subLayer)
        {
            // Only MapObjectSubLayer carries color settings, so other sub layer types get no
            // subscriptions.
            if (subLayer is not MapObjectSubLayer mapObjectSubLayer)
                return;

            mapObjectSubLayer.Settings.WatchableColorAttribute.OnValueChanged += RefreshWidget;

            mapObjectSubLayer.Settings.WatchableTintEnabled.OnValueChanged += DirtyWidget;
            mapObjectSubLayer.IsVisible.OnValueChanged += DirtyWidget;
            // The lambda captures this sub layer and is stored so the same delegate can be removed
            // on unsubscribe.
            Action polygonRenderTypeHandler = () => RefreshWidgetByPoint(mapObjectSubLayer);
            _polygonRenderTypeHandlers[mapObjectSubLayer] = polygonRenderTypeHandler;
            mapObjectSubLayer.Settings.WatchablePolygonRenderType.OnValueChanged += polygonRenderTypeHandler;
            mapObjectSubLayer.IsBeingFiltered.OnValueChanged += RefreshWidget;

            // A sub layer that already has tint enabled when subscribed triggers an immediate
            // refresh.
            if (mapObjectSubLayer.Settings.WatchableTintEnabled.Value)
            {
                RefreshWidget();
            }
        }
        private void UnSubscribeTintPrefabAction(ColorLegendPrefab colorLegendTintPrefab)
        {
            // Items that never had a handler recorded are returned without any change.
            if (!_tintHandlers.TryGetValue(colorLegendTintPrefab, out Action<float> tintHandler))
                return;

            colorLegendTintPrefab.SubLayer.Settings.WatchableSaturation.OnChanged -= tintHandler;
            colorLegendTintPrefab.SubLayer.Settings.WatchableOpacity.OnChanged -= tintHandler;
            _tintHandlers.Remove(colorLegendTintPrefab);
        }
        private void SubscribeTintPrefabAction(ColorLegendPrefab colorLegendTintPrefab)
        {
            // The handler ignores the passed float and rereads both saturation and opacity, so a
            // change to either reapplies both values.
            Action<float> tintHandler = (float f) => SetTint(colorLegendTintPrefab);
            _tintHandlers[colorLegendTintPrefab] = tintHandler;
            colorLegendTintPrefab.SubLayer.Settings.WatchableSaturation.OnChanged += tintHandler;
            colorLegendTintPrefab.SubLayer.Settings.WatchableOpacity.OnChanged += tintHandler;
            // Applies the current tint at once instead of waiting for the first change.
            SetTint(colorLegendTintPrefab);
        }
        private static void SetTint(ColorLegendPrefab colorLegendPrefabWithTint)
        {
            foreach (LabeledColorLegend colorSectionWithTint in colorLegendPrefabWithTint._labeledColorLegends)
            {
                colorSectionWithTint.SetTint(colorLegendPrefabWithTint.SubLayer.Settings.Saturation, colorLegendPrefabWithTint.SubLayer.Settings.Opacity);
            }
        }

        private void RefreshWidget()
        {
            // A closed widget skips the rebuild; reopening triggers RefreshColorLegendWidget
            // through OnOpenUpdated.
            if (!IsOpen)
            {
                return;
            }

            RefreshColorLegendWidget(true);
        }

        private void RefreshWidgetDirty(bool isMoving)
        {
            // Nothing happens while the camera moves; once it stops, a refresh is scheduled two
            // seconds later under a fixed timer id.
            if (isMoving)
            {
                return;
            }
            InputHandler.Instance.CallTimerId("ColorLegend_refresh", 2f, RefreshWidget);
        }

        private void DirtyWidget()
        {
            // Defers the refresh to the next frame under a fixed id instead of rebuilding inside
            // the event that fired.
            InputHandler.Instance.CallNextFrameId("ColorLegendWidget_DirtyWidget", RefreshWidget);
        }

        private void RefreshColorLegendWidget(bool isOpen)
        {
            // Clearing comes first, so a false isOpen leaves the widget empty.
            Clear();
            if (isOpen)
            {
                GetAllActiveAttributes();
                // With no colored layer visible, GetAllActiveAttributes has already shown the
                // default text, and the method returns before the layout rebuild is scheduled.
                if (_visibleAttributeValue.Count <= 0)
                {
                    return;
                }

                List<ColorLegendPrefab> activeItems = new List<ColorLegendPrefab>();
                foreach (KeyValuePair<string, HashSet<string>> colorSection in _visibleAttributeValue)
                {
                    if (colorSection.Value.Count > 0)
                    {
                        foreach (SubLayer subLayer in Singleton<LayerManager>.Instance.SubLayers)
                        {
                            // Every section item is bound to the first MapObjectSubLayer found in
                            // LayerManager.SubLayers; the break ends the search after that one.
                            if (subLayer is MapObjectSubLayer)
                            {
                                var newItem = _colorLegendPrefabPool.Get();
                                newItem.Init(colorSection.Key, colorSection.Value.ToList(), (MapObjectSubLayer)subLayer);
                                activeItems.Add(newItem);
                                break;
                            }
                        }
                    }
                }

                List<ColorLegendPrefab> activeTintItems = new List<ColorLegendPrefab>();
                RefreshTintLegend(activeTintItems);

                // Sorts by section name, so sections "Zone" and "Age" appear with "Age" first.
                activeItems = activeItems.OrderBy(item => item.ColorSectionName).ToList();
                activeTintItems = activeTintItems.OrderBy(item => item.ColorSectionName).ToList();

                foreach (ColorLegendPrefab item in activeItems)
                {
                    // Moving each item to the last sibling position in sorted order leaves sorted
                    // main items after earlier children and sorted tint items after all main
                    // items.
                    item.transform.SetSiblingIndex(_currentLayout.childCount);
                }
                foreach (ColorLegendPrefab item in activeTintItems)
                {
                    item.transform.SetSiblingIndex(_currentLayout.childCount);
                }
            }

            // The layout rebuild is deferred so the container sizes are recalculated after the new
            // items are in place.
            InputHandler.Instance.CallNextFrame(() => UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(RectTr), 3);
        }

        /// <summary>
        /// Adds one tint item for each enabled MapObjectSubLayer with tint on that also has
        /// on-screen values collected for it.
        /// </summary>
        private void RefreshTintLegend(List<ColorLegendPrefab> tintItems)
        {
            foreach (SubLayer subLayer in Singleton<LayerManager>.Instance.SubLayers)
            {
                if (subLayer is not MapObjectSubLayer mapSubLayer || !subLayer.Settings.IsEnabled || !subLayer.Settings.WatchableTintEnabled.Value)
                {
                    continue;
                }

                // Header such as "Wells (Status)" for layer "Wells" with active attribute
                // "Status"; it is empty when either part is null.
                var tintHeaderName = subLayer?.Name == null || mapSubLayer?.ColorableAttribute?.ActiveAttribute.ValueName == null
                    ? string.Empty
                    : subLayer.Name + " (" + mapSubLayer.ColorableAttribute.ActiveAttribute.ValueName + ")";
                if (mapSubLayer.ColorableAttribute?.ActiveAttribute.ValueName == null)
                {
                    continue;
                }
                // Uses the same name mapping as GetAllActiveAttributes, so the key matches the
                // section seeded in that layer's TintLegendAttributes.
                if (!_colorAttributeNames.TryGetValue(mapSubLayer.ColorableAttribute.ActiveAttribute.ValueName, out string colorSectionName))
                {
                    colorSectionName = mapSubLayer.ColorableAttribute.ActiveAttribute.ValueName;
                }

                // No entry exists when the layer was hidden, out of zoom range or had no map
                // objects, and that layer is skipped.
                TintLegendAttributes visibleTintAttribute = _visibleTintAttributeValue.FirstOrDefault(x => x.SubLayer == mapSubLayer);
                if (visibleTintAttribute is null || visibleTintAttribute.TintVisibleAttributes.Count <= 0)
                {
                    continue;
                }
                visibleTintAttribute.TintHeaderName = tintHeaderName;

                visibleTintAttribute.TintVisibleAttributes.TryGetValue(colorSectionName, out var tintLegendValue);
                if (tintLegendValue is null || tintLegendValue.Count <= 0)
                {
                    continue;
                }

                // The item is initialised before subscribing because SubscribeTintPrefabAction
                // reads its SubLayer.
                var newTintItem = _colorLegendTintPrefabPool.Get();
                newTintItem.Init(colorSectionName, tintLegendValue.ToList(), mapSubLayer, tintHeaderName);
                tintItems.Add(newTintItem);
                SubscribeTintPrefabAction(newTintItem);
            }
        }


        // Private methods
        /// <summary>
        /// Get all active attribute and their values
        /// </summary>
        private void GetAllActiveAttributes()
        {
            // All three collections are rebuilt from scratch on every call.
            _layerActiveAttribute.Clear();
            _visibleAttributeValue.Clear();
            _visibleTintAttributeValue.Clear();

            // Get all the layer and active attributes
            foreach (SubLayer subLayer in Singleton<LayerManager>.Instance.SubLayers)
            {
                // A layer counts only when it is both visible and visible at the current zoom.
                if (subLayer.IsVisible && subLayer.IsVisibleByZoom)
                {
                    if (subLayer is MapObjectSubLayer mapObjectSubLayer)
                    {
                        // Requires an active color attribute and at least one map object on the
                        // layer.
                        if (mapObjectSubLayer.ColorableAttribute?.ActiveAttribute.ValueName != null && mapObjectSubLayer.MapObjects.Any())
                        {
                            // TryAdd keeps the first attribute recorded for a ContentId.
                            _layerActiveAttribute.TryAdd(mapObjectSubLayer.ContentId.ToString(), mapObjectSubLayer.ColorableAttribute.ActiveAttribute.ValueName);
                            string attrValue = _colorAttributeNames.TryGetValue(mapObjectSubLayer.ColorableAttribute.ActiveAttribute.ValueName, out string colorSectionName) ? colorSectionName : mapObjectSubLayer.ColorableAttribute.ActiveAttribute.ValueName;
                            // Layers whose attributes map to the same section share one value set.
                            _visibleAttributeValue.TryAdd(attrValue, new HashSet<string>());
                            TintLegendAttributes tintLegendAttributes = new TintLegendAttributes(mapObjectSubLayer, attrValue);
                            if (!_visibleTintAttributeValue.Contains(tintLegendAttributes))
                            {
                                _visibleTintAttributeValue.Add(tintLegendAttributes);
                            }
                        }
                    }
                }
            }


            // Values are scanned only when at least one section exists; otherwise the default text
            // is shown instead of items.
            if (_visibleAttributeValue.Count > 0)
            {
                GetVisibleAttributeValue(_visibleAttributeValue);
            }
            else
            {
               SetDefaultTextActive(true); 
            }
        }

        /// <summary>
        /// Get the visible attribute values on the current screen and their color
        /// </summary>
        private void GetVisibleAttributeValue(Dictionary<string, HashSet<string>> visibleAttributeValue)
        {
            // Rect spanning the whole screen in pixels, from the bottom-left corner to width and
            // height.
            Rect screenRect = new[] { new Vector2(0, 0), new Vector2(Screen.width, Screen.height) }.CreateFrom();
            IEnumerable<MapObject> selectables = SelectionManager.Instance.SelectablesInArea(screenRect);

            // Materialises the selection once so it is not enumerated again.
            MapObject[] mapObjects = selectables as MapObject[] ?? selectables.ToArray();
            // With nothing selectable on screen the default text shows and every section stays
            // empty, so no items are created.
            if (!mapObjects.Any())
            {
                SetDefaultTextActive(true);
                return;
            }
            SetDefaultTextActive(false);

            foreach (var mapObject in mapObjects)
            {
                if (mapObject.CanGetVisualizer)
                {
                    // Skips objects whose layer was not recorded with an active attribute.
                    if (_layerActiveAttribute.TryGetValue(mapObject.Layer.ContentId.ToString(),
                            out string activeAttribute))
                    {
                        string colorSectionName = _colorAttributeNames.TryGetValue(activeAttribute, out string colorName) ? colorName : activeAttribute;
                        if (mapObject.ColorableAttributeDict.TryGetValue(activeAttribute, out var attributeValue))
                        {
                            // A list-valued attribute is reduced to one value before it is
                            // recorded.
                            if (attributeValue is List<string> parameterList)
                            {
                                // For "Licensees", if the layer's first parameter is "A1" and the
                                // list holds "a1", the value becomes "A1"; if no entry matches,
                                // ignoring case, it becomes "Default".
                                if (activeAttribute == "Licensees")
                                {
                                    string activeLicensee = mapObject.Layer.Settings.ActiveColorAttribute.Parameters.First();
                                    attributeValue = parameterList.Contains(activeLicensee, StringComparer.OrdinalIgnoreCase) ? activeLicensee : "Default";
                                }
                                else
                                {   
                                    // Other lists use their first entry; an empty list yields
                                    // null, and the object is skipped.
                                    attributeValue = parameterList.FirstOrDefault();
                                }
                            }

                            if (attributeValue != null)
                            {
                                // Tint values are recorded before the duplicate checks below, so a
                                // tint set can hold values the main section leaves out.
                                var tintItem = _visibleTintAttributeValue.FirstOrDefault(x => x.SubLayer == mapObject.Layer);
                                tintItem?.AddLegendValues(colorSectionName, attributeValue.ToString());

                                // Exact match first, then a match ignoring case; "Oil" and "OIL"
                                // are kept once, in the spelling seen first.
                                if (!visibleAttributeValue[colorSectionName].TryGetValue(attributeValue.ToString(),
                                        out _))
                                {
                                    if (!visibleAttributeValue[colorSectionName].Any(item => string.Equals(item, attributeValue.ToString(), StringComparison.InvariantCultureIgnoreCase)))
                                    {
                                        // A combined hydrocarbon value is skipped when an
                                        // equivalent "FIRST/SECOND" form is already listed.
                                        if (colorSectionName == "Hydrocarbon type" && HydroCarbonAttributeExist(attributeValue.ToString(), colorSectionName))
                                        {
                                            continue;
                                        }
                                        visibleAttributeValue[colorSectionName].Add(attributeValue.ToString());
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Only values containing "/" or "AND" in any case are checked; if the split yields "oil"
        /// and "gas", the rebuilt "OIL/GAS" matches an existing "Oil/Gas" after uppercasing, and
        /// true is returned.
        /// </summary>
        private bool HydroCarbonAttributeExist(string attributeValue, string colorSectionName)
        {
            if (attributeValue.Contains("/") || attributeValue.ToUpper().Contains("AND"))
            {
                string[] hydroCarbonComponents = MaterialFactory.SplitHcTypeToComponents(attributeValue.ToUpper());
                // Reads the first two components, so the split must return at least two entries.
                string restructuredName = hydroCarbonComponents[0].ToUpper() + "/" + hydroCarbonComponents[1].ToUpper();
                if (_visibleAttributeValue[colorSectionName].Any(item => string.Equals(item.ToUpper(), restructuredName)))
                {
                    return true;
                }
            }

            return false;
        }

        private void DirtyLayout()
        {
            InputHandler.Instance.CallNextFrameId("ColorLegendWidget_DirtyLayout", RefreshLayout);
        }

        /// <summary>
        /// Top or bottom docking uses the horizontal container, left or right uses the vertical
        /// one, and other alignments leave the layout unchanged.
        /// </summary>
        private void RefreshLayout()
        {
            switch (StickAlignment)
            {
                case CornerAlignment.Top:
                case CornerAlignment.Bottom:
                    Reparent(_verticalLayout, _horizontalLayout);
                    break;

                case CornerAlignment.Left:
                case CornerAlignment.Right:
                    Reparent(_horizontalLayout, _verticalLayout);
                    break;

                default:
                    break;
            }

            // Passing true also finds inactive pooled items, so hidden items move too and later
            // appear in the correct container.
            void Reparent(RectTransform fromParent, RectTransform toParent)
            {
                fromParent.gameObject.SetActive(false);
                foreach (var cp in RectTr.GetComponentsInChildren<ColorLegendPrefab>(true))
                {
                    cp.transform.SetParent(toParent);
                }
                _defaultLegendText.transform.SetParent(toParent);

                toParent.gameObject.SetActive(true);
                _currentLayout = toParent;
            }
        }

        /// <summary>
        /// Read once in InitWidget; mapping changes made later are not picked up.
        /// </summary>
        private Dictionary<string, string> GetColorAttributeNames()
        {
            return Singleton<ColorManager>.Instance.GetAttributeColorMappings();
        }

        /// <summary>
        /// Removes the handlers that SubscribeToLayer attached to this sub layer, including the
        /// stored render type delegate.
        /// </summary>
        private void UnsubscribeLegendActions(SubLayer subLayer)
        {
            if (subLayer is not MapObjectSubLayer mapObjectSubLayer)
                return;

            mapObjectSubLayer.Settings.WatchableColorAttribute.OnValueChanged -= RefreshWidget;
            mapObjectSubLayer.Settings.WatchableTintEnabled.OnValueChanged -= DirtyWidget;
            mapObjectSubLayer.IsVisible.OnValueChanged -= DirtyWidget;
            mapObjectSubLayer.IsBeingFiltered.OnValueChanged -= RefreshWidget;
            if (_polygonRenderTypeHandlers.TryGetValue(mapObjectSubLayer, out Action polygonRenderTypeHandler))
            {
                mapObjectSubLayer.Settings.WatchablePolygonRenderType.OnValueChanged -= polygonRenderTypeHandler;
                _polygonRenderTypeHandlers.Remove(mapObjectSubLayer);
            }
        }

        /// <summary>
        /// Refreshes the widget when the layer's objects are points
        /// </summary>
        private void RefreshWidgetByPoint(MapObjectSubLayer mapObjectSubLayer)
        {
            // Only the first map object's GeoType is checked; an empty layer triggers no refresh.
            if (mapObjectSubLayer.MapObjects.FirstOrDefault()?.GeoType == GeoType.Point)
            {
                RefreshWidget();
            }
        }

        /// <summary>
        /// Iterates over copies because the pools' return callbacks remove items from the lists
        /// during the loop.
        /// </summary>
        private void Clear()
        {
            if (_activeLegendItems.Count > 0)
            {
                foreach (ColorLegendPrefab item in new List<ColorLegendPrefab>(_activeLegendItems))
                {
                    _colorLegendPrefabPool.Return(item);
                }
            }
            if (_activeTintLegendItems.Count > 0)
            {
                foreach (ColorLegendPrefab item in new List<ColorLegendPrefab>(_activeTintLegendItems))
                {
                    _colorLegendTintPrefabPool.Return(item);
                }
            }

            _activeLegendItems.Clear();
            _activeTintLegendItems.Clear();
        }

        private void SetDefaultTextActive(bool isActive)
        {
            _defaultLegendText.gameObject.SetActive(isActive);
        }
    }
}
