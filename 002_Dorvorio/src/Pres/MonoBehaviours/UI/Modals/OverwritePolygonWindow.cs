/*
 * Shows an imported file's candidate polygons beside a map object's existing outline so the user
 * can choose one, and lets the user correct the datum and UTM zone used to read the file. SetData
 * rebuilds everything on each call: edit mode, button listeners, dropdowns, the polygon list in
 * _geometries and both previews. Toggles, auto-selection of a lone polygon, or a re-parse on
 * Confirm keep _selectedGeometryIndex and SelectedIGeometryObject in step. Confirm runs the
 * re-parse, then onConfirm, then Close. Hiding the object triggers OnDisable, which takes the map
 * object out of edit mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Utils.GeographicConversions;
using Dorvorio.IO.Import.FileParsers;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.Geometry;
using Dorvorio.Pres.MapObjects.GeoJson.Models;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using GeoJSON.Net.Feature;
using GeoJSON.Net.Geometry;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals
{
    public class OverwritePolygonWindow : MonoBehaviour
    {
        public TMP_Text                 Warning;
        public Button                   Confirm;
        public Button                   Cancel;

        [SerializeField] private Image          _layoutBackground;
        [SerializeField] private TMP_Dropdown    _dropdownSelectPolygon;
        [SerializeField] private ScrollRect     _beforeScrollRect;
        [SerializeField] private PrimitiveUI.PrimitiveCanvas     _beforePreviewShape;
        [SerializeField] private ScrollRect     _afterScrollRect;
        [SerializeField] private PrimitiveUI.PrimitiveCanvas     _afterPreviewShape;
        [SerializeField] private TMP_Text[]     _texts;

        [SerializeField] private Toggle         _featurePreviewTemplate;
        [SerializeField] private GameObject     _featurePreviewSingle;
        [SerializeField] private TMP_Text       _textPolygonNotAssigned;
        
        [SerializeField] private LabeledElement _datumDropdown;
        [SerializeField] private LabeledElement _utmZoneInputField;
        /// <summary>
        /// SetData resets this to Base whenever it binds a Prospect, and only the polygon-type
        /// dropdown changes it afterwards. For other map objects it keeps whatever value it last
        /// had.
        /// </summary>
        [HideInInspector] public Prospect.PolygonType SelectedPolygonType;

        /// <summary>
        /// Toggle i stands for _geometries[i]. The list is rebuilt by DrawNewGeometries and only
        /// gets entries when there is more than one polygon.
        /// </summary>
        private List<Toggle> _togglesPreview = new List<Toggle>();
        private readonly List<IGeometryObject> _geometries = new();
        /// <summary>
        /// The value -1 means nothing is selected. Confirm is enabled where this becomes a valid
        /// index and disabled where it returns to -1.
        /// </summary>
        private int _selectedGeometryIndex = -1;
        /// <summary>
        /// Re-entrancy guard. While OnToggleSelected switches other toggles off, their
        /// onValueChanged callbacks see this flag and return early.
        /// </summary>
        private bool _isUpdatingToggles;
        private string _path;
        private AbstractPolygonMapObject _abstractPolygonMapObject;

        /// <summary>
        /// SetData sets this for a lone polygon, OnToggleSelected sets it on selection, and the
        /// Confirm re-parse can replace it. Unchecking the selected toggle clears it to null.
        /// </summary>
        public IGeometryObject SelectedIGeometryObject { get; private set; }

        private void Start()
        {
            // The subscription is removed in OnDestroy rather than OnDisable, so the window keeps
            // following theme changes while it is hidden.
            ApplicationSettings.OnSetTheme += OnThemeChanged;
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        private void OnThemeChanged(Theme.ITheme theme)
        {
            SetTheme(theme.UiStyle);
        }

        private void OnDestroy()
        {
            // Unsubscribe from the theme changed event
            ApplicationSettings.OnSetTheme -= OnThemeChanged;
        }

        private void OnDisable()
        {
            // Pairs with SetToEditMode(true) in SetData. Close deactivates the GameObject, which
            // raises this callback, so confirming and cancelling both leave edit mode.
            if (_abstractPolygonMapObject != null)
            {
                _abstractPolygonMapObject.SetToEditMode(false);
            }
        }

        /// <summary>
        /// Can be called again on the same window to reuse it. Every listener, option list,
        /// geometry list and preview is cleared and rebuilt, so nothing from an earlier call
        /// survives. The path and conversionInfo are captured by the Confirm listener for a
        /// possible re-parse.
        /// </summary>
        public void SetData(string message, FeatureCollection previousFeatureCollection, FeatureCollection newFeatureCollection, AbstractPolygonMapObject abstractPolygonMapObject, ConversionInfo conversionInfo, string path, Action onConfirm, Action onCancel = null)
        {
            _abstractPolygonMapObject = abstractPolygonMapObject;
            _path = path;
            Warning.text = message;
            // Listeners are removed before new ones are added because the window is reused.
            // Without this, callbacks from earlier calls would stack up and run together.
            Confirm.onClick.RemoveAllListeners();
            Cancel.onClick.RemoveAllListeners();
            
            // Set the polygon to edit mode
            abstractPolygonMapObject.SetToEditMode(true);
            
            Confirm.onClick.RemoveAllListeners();
            if (onConfirm != null)
            {
                // This listener and the onConfirm one are only added when onConfirm is non-null.
                // Without a confirm action, changed conversion settings are never re-parsed.
                Confirm.onClick.AddListener(() =>
                {
                    // If the value for Datum or UTM has changed by the user, we need to re-parse the file as the conversion has changed
                    var datum = _datumDropdown.Dropdown.options[_datumDropdown.Dropdown.value].text;
                    var utm = _utmZoneInputField.InputField.text;
                    // The zone is compared as text, so an input of "33" matches a zone of 33. Any
                    // edit to either control, even one that is later undone, only counts if the
                    // final text differs.
                    if (datum != conversionInfo.Datum || utm != conversionInfo.Zone.ToString())
                    {
                        Debug.Log("Conversion info has changed, updating geometry.");
                        // The zone text is appended even when the UTM field is hidden because
                        // WGS84 is selected.
                        var newConversionInfo = ConversionInfo.TryParseFromWktString(datum + " " + _utmZoneInputField.InputField.text);
                        // Apply change as a confirmation mechanism
                        FeatureCollection newIFeatureCollection = null;
                        // ToLower makes the extension match regardless of case. Any other
                        // extension leaves newIFeatureCollection null, and the earlier selection
                        // is kept unchanged.
                        switch (Path.GetExtension(path).ToLower())
                        {
                            case ".geojson":
                            case ".json":
                                newIFeatureCollection = new JsonParser().ParseFile(path, true, newConversionInfo);
                                break;
                            case ".shp":
                                newIFeatureCollection = new ShapeParser().ParseFile(path, true, newConversionInfo);
                                break;
                        }
                        
                        // Update the selected geometry based on the new feature collection
                        if (_selectedGeometryIndex >= 0 && newIFeatureCollection != null)
                        {
                            // This uses the same filter SetData uses to fill _geometries, so the
                            // stored index still points at the same feature. Example: features
                            // [point, A, B] give _geometries [A, B]; with index 1 the re-parsed
                            // list [A', B'] yields B'. If the re-parse yields fewer polygons, the
                            // old geometry stays selected.
                            var polygonFeatures = newIFeatureCollection.Features.Where(f => LatLonPolygon.FromGeometry(f.Geometry).Length > 0).ToList();
                            if (_selectedGeometryIndex < polygonFeatures.Count)
                            {
                                var feature = polygonFeatures[_selectedGeometryIndex];
                                SelectedIGeometryObject = feature.Geometry;
                            }
                        }
                    }
                });
                
                // Only invoke the onConfirm action after the conversion info has been updated
                Confirm.onClick.AddListener(() =>
                {
                    onConfirm.Invoke();
                });
            }

            Cancel.onClick.RemoveAllListeners();
            if (onCancel != null)
            {
                Cancel.onClick.AddListener(() =>
                {
                    onCancel.Invoke();
                });
            }

            // Close is added last, so it runs after the re-parse and the callbacks. It is added
            // even when the callbacks are null, so both buttons always hide the window.
            Confirm.onClick.AddListener(Close);
            Cancel.onClick.AddListener(Close);

            // Reading polygons - fires every time you select a polygon in the dropdown list
            _dropdownSelectPolygon.onValueChanged.RemoveAllListeners();
            _dropdownSelectPolygon.ClearOptions();
            _datumDropdown.Dropdown.ClearOptions();
            
            // The datum info of the imported file
            _datumDropdown.Dropdown.SetOptions(DotSpatialGeographicConversions.SupportedDatum);
            // SetValueWithoutNotify avoids firing a listener while the options are being set up.
            // The UTM field's visibility is therefore set by hand just below, once the listener is
            // in place.
            _datumDropdown.Dropdown.SetValueWithoutNotify(DotSpatialGeographicConversions.SupportedDatum.GetIndex(conversionInfo.Datum));
            _datumDropdown.Dropdown.onValueChanged.RemoveAllListeners();
            _datumDropdown.Dropdown.onValueChanged.AddListener(index =>
            {
                var datum = _datumDropdown.Dropdown.options[index].text;
                // The UTM zone field is only shown for datums other than WGS84. Its text is kept
                // while hidden.
                _utmZoneInputField.gameObject.SetActive(datum != "WGS84");
            });
            
            // The UTM zone only applies to datums other than WGS84, so we need to check if the current datum is WGS84
            var datum = _datumDropdown.Dropdown.options[_datumDropdown.Dropdown.value].text;
            _utmZoneInputField.gameObject.SetActive(datum != "WGS84");
            
            // The UTM zone info of the imported file
            _utmZoneInputField.InputField.text = conversionInfo.Zone.ToString();
            
            // Only a Prospect offers the Base/P10/P90 choice. For any other map object the
            // dropdown is hidden and the before preview shows only previousFeatureCollection.
            if (abstractPolygonMapObject is Prospect prospect)
            {
                var newValues = new List<string>()
                {
                    "Base",
                    "P10",
                    "P90",
                };
                _dropdownSelectPolygon.AddOptions(newValues);
                SelectedPolygonType = Prospect.PolygonType.Base;
                _dropdownSelectPolygon.gameObject.SetActive(true);
                // The prospect is captured, so the dropdown keeps reading from the object bound in
                // this call until the next SetData removes the listener.
                _dropdownSelectPolygon.onValueChanged.AddListener(
                    index => OnSelectedPolygonChanged(index, prospect));
            }
            else
            {
                _dropdownSelectPolygon.gameObject.SetActive(false);
            }

            // Clear any existing geometries
            _geometries.Clear();
            _selectedGeometryIndex = -1;
            // Confirm starts disabled and is enabled only by a selection. With zero polygons it
            // stays disabled.
            Confirm.interactable = false;
            
            // Preview of previous and new geometry
            NormalizedGeometry[] prevPoints = ProcessFeatureCollection(previousFeatureCollection);
            List<NormalizedGeometry[]> newPoints = new();
            List<string> newGeometryNames = new();
            if (newFeatureCollection != null)
            {
                foreach (var feature in newFeatureCollection.Features)
                {
                    // Only features that yield polygons are added to _geometries and add a
                    // preview, so toggle index i points at the matching entry in _geometries.
                    LatLonPolygon[] latLonPolygons = LatLonPolygon.FromGeometry(feature.Geometry);
                    // Features whose geometry yields no polygon, for example a point, are skipped
                    // entirely. They get no preview and no entry in _geometries.
                    if (latLonPolygons.Length > 0)
                    {
                        _geometries.Add(feature.Geometry);
                        // One combined box is passed for all parts of a multi-polygon feature, so
                        // its parts share a frame instead of each being framed alone.
                        var boundingBox = RectExtensions.Combine(latLonPolygons.Select(p => p.GetBoundingBox()));
                        newPoints.Add(latLonPolygons.Select(p => new NormalizedGeometry(p.Vertices, boundingBox, p.Holes)).ToArray());
                        // Keys are tried in this order, and the first one holding a string names
                        // the preview. A feature with no matching key adds no name, and
                        // DrawNewGeometries then falls back by position.
                        string[] keysToCheck = { "Case", "CaseNumber", "Name", "ShapeName" };
                        foreach (string key in keysToCheck)
                        {
                            if (feature.Properties.TryGetValue(key, out var newGeometryName))
                            {
                                // Additional type check if needed 
                                if (newGeometryName is string tempNewGeometryname)
                                {
                                    newGeometryNames.Add(tempNewGeometryname);
                                    break;
                                }
                            }
                            // This is logged for each key tried before a match. It does not run
                            // for the matching key, because the loop breaks first.
                            Debug.Log($"Key '{key}' not found in feature properties or value is not a string.");
                        }
                    }
                }
                // If only one geometry is found, automatically select it
                if (_geometries.Count == 1)
                {
                    _selectedGeometryIndex = 0;
                    SelectedIGeometryObject = _geometries[0];
                    Confirm.interactable = true;
                }
            }
            
            DrawPreviousGeometries(prevPoints);
            DrawNewGeometries(newPoints, newGeometryNames);
            
            // Set theme after creating the toggles
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        /// <summary>
        /// Makes the toggles behave as a single choice. Example with three toggles and index 2:
        /// toggles 0 and 1 are set off, and their callbacks return early because of the guard.
        /// Toggle 2 stays on, and _geometries[2] becomes the selection.
        /// </summary>
        private void OnToggleSelected(int index)
        {
            if (_isUpdatingToggles) return;

            try
            {
                _isUpdatingToggles = true;

                // Update toggle visuals
                for (int i = 0; i < _togglesPreview.Count; i++)
                    _togglesPreview[i].isOn = (i == index);

                _selectedGeometryIndex = index;
                SelectedIGeometryObject = _geometries[index];
                Confirm.interactable = true;
            }
            finally
            {
                // The finally block resets the guard even if the indexer throws, so later toggle
                // clicks are not silently ignored.
                _isUpdatingToggles = false;
            }
        }

        /// <summary>
        /// Changes only the before preview and SelectedPolygonType. The chosen new geometry and the
        /// Confirm state are left as they are.
        /// </summary>
        private void OnSelectedPolygonChanged(int index, Prospect prospect)
        {
            string value = _dropdownSelectPolygon.options[index].text;
            DataManagerFactory.GetProspectManager();
            switch (value)
            {
                case "Base":
                    SelectedPolygonType = Prospect.PolygonType.Base;
                    // Base is drawn from the prospect's own Feature, wrapped in a one-feature
                    // collection so it can reuse ProcessFeatureCollection's normalization.
                    NormalizedGeometry[] bprevPoints = ProcessFeatureCollection(new FeatureCollection(new List<Feature>()
                    {
                        prospect.Feature,
                    }));
                    DrawPreviousGeometries(bprevPoints);
                    break;
                case "P10":
                    SelectedPolygonType = Prospect.PolygonType.P10;
                    ProcessPolygon(prospect);
                    break;
                case "P90":
                    SelectedPolygonType = Prospect.PolygonType.P90;
                    ProcessPolygon(prospect);
                    break;
                default:
                    Debug.LogWarning($"Unknown option selected: {value}");
                    break;
            }
        }
        
        /// <summary>
        /// Draws the prospect's P10 or P90 outline, chosen from SelectedPolygonType. Any other type
        /// leaves the array null and shows the not-assigned message.
        /// </summary>
        private void ProcessPolygon(Prospect prospect)
        {
            LatLonPolygon[] p10Points = null;
            if (SelectedPolygonType == Prospect.PolygonType.P10) p10Points = prospect.P10Geo;
            if (SelectedPolygonType == Prospect.PolygonType.P90) p10Points = prospect.P90Geo;
            
            // A missing outline shows the message and hides the before drawing.
            // DrawPreviousGeometries reverses both when another choice is drawn.
            if (p10Points == null || p10Points.Length == 0)
            {
                _textPolygonNotAssigned.gameObject.SetActive(true);
                _beforeScrollRect.content.gameObject.SetActive(false);
                return;
            }

            var boundingBox = RectExtensions.Combine(p10Points.Select(p => p.GetBoundingBox()));
            NormalizedGeometry[] prevPoints = p10Points.Select(p => new NormalizedGeometry(p.Vertices, boundingBox, p.Holes)).ToArray();
            DrawPreviousGeometries(prevPoints);
        }

        private void DrawPreviousGeometries(NormalizedGeometry[] previousPoints)
        {
            // This undoes what ProcessPolygon does for an unassigned polygon, so switching back to
            // a drawable polygon restores the preview.
            _textPolygonNotAssigned.gameObject.SetActive(false);
            _beforeScrollRect.content.gameObject.SetActive(true);
            IUiStyle uiStyle = ApplicationSettings.Theme.UiStyle;
            // Create a stroke style blended from the icon and medium UI colors
            var previousPointStrokeStyle = new PrimitiveUI.StrokeStyle(
                Color.Lerp(uiStyle.IconColor, uiStyle.UiMedium, 0.8f),        // Color
                1f,            // Stroke width
                PrimitiveUI.StrokeScaleMode.Absolute
            );
            // Clearing first makes each call replace the earlier drawing instead of layering on
            // top of it.
            _beforePreviewShape.Clear();
            foreach (NormalizedGeometry points in previousPoints)
            {
                _beforePreviewShape.DrawPolygon(points.Points, previousPointStrokeStyle);
                // Holes use the same color as the outline but half its stroke width.
                var holeStrokeStyle = new PrimitiveUI.StrokeStyle(
                    Color.Lerp(uiStyle.IconColor, uiStyle.UiMedium, 0.8f),        // Color
                    0.5f,            // Stroke width
                    PrimitiveUI.StrokeScaleMode.Absolute
                );
                foreach (Vector2[] hole in points.Holes)
                {
                    _beforePreviewShape.DrawPolygon(hole, holeStrokeStyle);
                }
            }
            // The offset is reset after drawing, once the shapes are in place.
            _beforePreviewShape.rectTransform.ResetOffset();
        }

        // Draw new polygons based on an array of list of normalized points
        private void DrawNewGeometries(List<NormalizedGeometry[]> newPoints, List<string> newGeometryNames)
        {
            IUiStyle uiStyle = ApplicationSettings.Theme.UiStyle;
            var strokeStyle = new PrimitiveUI.StrokeStyle(
                Color.Lerp(uiStyle.IconColor, uiStyle.UiMedium, 0.8f),        // Color
                1f,            // Stroke width
                PrimitiveUI.StrokeScaleMode.Absolute
            );
            _afterPreviewShape.Clear();

            // Remove existing toggles
            foreach (var toggle in _togglesPreview)
                Destroy(toggle.gameObject);
            _togglesPreview.Clear();

            // There are three cases. Several polygons get one toggle each in the scroll list. A
            // single polygon is drawn in the fixed preview with no toggle. With none, only the
            // clearing above takes effect.
            if (newPoints.Count > 1)
            {
                // Hide the single feature preview when there are multiple polygons
                _featurePreviewSingle.SetActive(false);
                for (int i = 0; i < newPoints.Count; i++)
                {
                    // Create a new toggle for each geometry
                    var toggle = Instantiate(_featurePreviewTemplate.gameObject,
                        _afterScrollRect.content);
                    toggle.SetActive(true);
                    var toggleComponent = toggle.GetComponent<Toggle>();
                    
                    // Set initial state
                    toggleComponent.isOn = i == _selectedGeometryIndex;
                    
                    // Capture i in the lambda using a closure
                    int index = i; 

                    // Assign event listener
                    toggleComponent.onValueChanged.AddListener(isOn =>
                    {
                        if (_isUpdatingToggles) return;
                        if (isOn)
                        {
                            // Selecting a toggle routes through OnToggleSelected, which switches
                            // every other toggle off.
                            OnToggleSelected(index);
                        }
                        else if (_selectedGeometryIndex == index)
                        {
                            _selectedGeometryIndex = -1;
                            SelectedIGeometryObject = null;
                            Confirm.interactable = false;
                        }

                        // Disable the confirm button if no toggle is selected
                        if (!_togglesPreview.Any(t => t.isOn))
                        {
                            Confirm.interactable = false;
                        }
                    });

                    // Add the toggle to your list
                    _togglesPreview.Add(toggleComponent);
                    var previewShape = toggle.GetComponentInChildren<PrimitiveUI.PrimitiveCanvas>();
                    foreach (NormalizedGeometry points in newPoints[i])
                    {
                        previewShape.DrawPolygon(points.Points, strokeStyle);
                        var holeStrokeStyle = new PrimitiveUI.StrokeStyle(
                            Color.Lerp(uiStyle.IconColor, uiStyle.UiMedium, 0.8f),        // Color
                            0.5f,            // Stroke width
                            PrimitiveUI.StrokeScaleMode.Absolute
                        );
                        foreach (Vector2[] hole in points.Holes)
                        {
                            previewShape.DrawPolygon(hole, holeStrokeStyle);
                        }
                    }
                    previewShape.rectTransform.ResetOffset();
                    var textComponent = toggle.GetComponentInChildren<TMP_Text>();
                    // A missing name falls back to a 1-based label, so index 0 becomes "Polygon
                    // 1".
                    if (newGeometryNames != null && i < newGeometryNames.Count)
                    {
                        textComponent.text = newGeometryNames[i];
                    }
                    else
                    {
                        textComponent.text = $"Polygon {i + 1}";
                    }
                }

                // Scroll to the top
                _afterScrollRect.verticalNormalizedPosition =1;
            }
            else if (newPoints.Count == 1)
            {
                // Only this branch draws into _afterPreviewShape. With several polygons it is
                // cleared and left empty while the toggles carry the drawings.
                _featurePreviewSingle.SetActive(true);
                // Only draw after single preview
                foreach (NormalizedGeometry points in newPoints[0])
                {
                    _afterPreviewShape.DrawPolygon(points.Points, strokeStyle);
                    var holeStrokeStyle = new PrimitiveUI.StrokeStyle(
                        Color.Lerp(uiStyle.IconColor, uiStyle.UiMedium, 0.8f),        // Color
                        0.5f,            // Stroke width
                        PrimitiveUI.StrokeScaleMode.Absolute
                    );
                    foreach (Vector2[] hole in points.Holes)
                    {
                        _afterPreviewShape.DrawPolygon(hole, holeStrokeStyle);
                    }
                }
                _afterPreviewShape.rectTransform.ResetOffset();
            }
        }

        // Consolidates the conversion of a feature collection into normalized geometries
        private NormalizedGeometry[] ProcessFeatureCollection(FeatureCollection featureCollection)
        {
            // Convert all features to NormalizedGeometry and aggregate bounding boxes
            var normalizedGeometries = new List<LatLonPolygon>();
            foreach (Feature feature in featureCollection.Features)
            {
                LatLonPolygon[] featurePoints = LatLonPolygon.FromGeometry(feature.Geometry);
                normalizedGeometries.AddRange(featurePoints);
            }

            if (normalizedGeometries.Count == 0)
            {
                return Array.Empty<NormalizedGeometry>();
            }

            var boundingBox = RectExtensions.Combine(normalizedGeometries.Select(p => p.GetBoundingBox()));
            return normalizedGeometries.Select(p => new NormalizedGeometry(p.Vertices, boundingBox, p.Holes)).ToArray();
        }

        /// <summary>
        /// Hides the window. Deactivating it raises OnDisable, which ends edit mode.
        /// </summary>
        private void Close()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Applies the style to the buttons, texts, scroll views, preview toggles, background, the
        /// polygon dropdown and both labeled inputs. It runs at Start, on theme change and at the
        /// end of SetData.
        /// </summary>
        private void SetTheme(Dorvorio.Pres.Theme.IUiStyle style)
        {
            var buttons = new[]
            {
                Confirm,
                Cancel
            };

            foreach (var button in buttons)
            {
                ComponentStyling.StyleButton(button, style, SelectableStyle.Standard, true);
            }
            
            ComponentStyling.StyleText(Warning, TextType.Header2);
            
            foreach (var text in _texts)
            {
                ComponentStyling.StyleText(text, TextType.Header2);
            }
            ComponentStyling.StyleText(_textPolygonNotAssigned, TextType.Header2);
            ComponentStyling.StyleScrollRect(_beforeScrollRect, style, false);
            ComponentStyling.StyleScrollRect(_afterScrollRect, style, false);

            foreach (var toggle in _togglesPreview)
            {
                ComponentStyling.StyleToggle(toggle, style);
            }

            // Color the layout background
            _layoutBackground.color = style.UiMedium;
            
            // Style the dropdown
            ComponentStyling.StyleDropdown(_dropdownSelectPolygon, style);
            
            _datumDropdown.SetTheme(style);
            _utmZoneInputField.SetTheme(style);
        }
    }
}
