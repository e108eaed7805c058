/*
 * Draws a geological surface map object as outlines, filled meshes or both, following the layer's
 * polygon render type. Pooled line and mesh objects come from VisualizerFactory and go back
 * through ClearParts. LayerInit wires the layer-setting watchables, and MapObjectInit subscribes
 * to the surface's events for settings, hover, contour generation and contour visibility;
 * OnDisable detaches those surface handlers. A change of render type clears the parts and rebuilds
 * them, then refreshes the material. The fill material is made from the surface's heightmap,
 * hillshade and outline textures, and contour lines are fetched asynchronously and placed under
 * _surfaceContour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers;
using EGIS.ShapeFileLib;
using Dorvorio.Pres.Attributes;
using Dorvorio.Pres.Factories;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MapObjects.Geometry;
using Dorvorio.Pres.MapObjects.GeoJson.Models;
using Dorvorio.Pres.MonoBehaviours.Map.Content;
using Dorvorio.Pres.MonoBehaviours.Map.Content.Modifiers;
using Dorvorio.Pres.Utils;
using Dorvorio.Surfaces;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Dorvorio.Pres.MapObjects.GeoJson.Visualizers
{
    public class SurfaceVisualizer : MapObjectVisualizer
    {
        /// <summary>
        /// Chooses which of outline, fill or both InitParts builds; UpdateMaterialProperties also
        /// reads it to pick the gray outline material or the surface texture material.
        /// </summary>
        private PolygonRenderType _renderType;
        /// <summary>
        /// Parts that receive the main material; the list mixes mesh objects and outline lines.
        /// </summary>
        private readonly List<MapObjectVisualizerPart> _activeParts = new List<MapObjectVisualizerPart>();

        /// <summary>
        /// Outline lines built in FillAndOutline mode; they are exposed through ContrastParts so
        /// they get the contrast material over the fill.
        /// </summary>
        private readonly List<MapObjectVisualizerPart> _activeContrastParts =
            new List<MapObjectVisualizerPart>();
        /// <summary>
        /// Mesh parts are kept in their own typed list so ClearParts can return each one to the
        /// matching pool.
        /// </summary>
        private readonly List<MeshObject> _activeMeshParts = new List<MeshObject>();

        // Used for draw line
        private readonly List<LineObject> _activeLineParts = new List<LineObject>();
        private readonly List<LineObject> _activeContrastLineParts = new List<LineObject>();
        /// <summary>
        /// One highlight renderer per drawn part, parented under the first child transform and
        /// released in ClearParts.
        /// </summary>
        private readonly List<LineRenderer> _activeLinesHighlights = new List<LineRenderer>();
        /// <summary>
        /// Renderers created while the surface is hovered and returned to the pool as soon as the
        /// hover ends.
        /// </summary>
        private readonly List<LineRenderer> _activeLinesHovered = new List<LineRenderer>();

        /// <summary>
        /// Kept so that a later LayerInit can unsubscribe from the previous settings before
        /// subscribing to the new ones.
        /// </summary>
        private EditableSubLayerSettings _layerSettings;
        private IPolygonModel _model;

        /// <summary>
        /// Persistent highlight object switched by the highlight states; while it is active,
        /// hovering adds no extra lines.
        /// </summary>
        [SerializeField] private GameObject _lineHighlight;

        /// <summary>
        /// Parent object for the contour line children; its child count shows whether contours
        /// exist.
        /// </summary>
        [SerializeField] private GameObject _surfaceContour;
        /// <summary>
        /// Shared material for the highlight lines; setting its colour changes every renderer that
        /// uses it.
        /// </summary>
        [SerializeField] private Material _highlightMaterial; 

        [SerializeField] private ObjectSizeScaler _spriteScaler;

        /// <summary>
        /// Stays false until InitParts has added at least one part.
        /// </summary>
        protected override bool HasMaterialTarget => _activeParts.Count > 0;
        protected override IEnumerable<MapObjectVisualizerPart> Parts => _activeParts;
        protected override IEnumerable<MapObjectVisualizerPart> ContrastParts => _activeContrastParts;

        protected override void LayerInit(SubLayer layer)
        {
            // Rebuilds all parts for a new render type: clears the old pooled parts, runs Setup,
            // then refreshes the material and the highlight fade.
            void SetVisualizerType(PolygonRenderType type)
            {
                _renderType = type;
                ClearParts();
                Setup();
                ForceUpdateMaterial();
                RefreshHighlightFade();
            }

            // Detaching from the previous settings prevents double subscriptions when the
            // visualizer is initialised again for another layer.
            if (_layerSettings is not null)
            {
                _layerSettings.WatchablePolygonRenderType.OnChanged -= SetVisualizerType;
                _layerSettings.WatchableLineThickness.OnChanged -= SetLineThickness;
            }

            layer.Settings.WatchablePolygonRenderType.OnChanged += SetVisualizerType;
            layer.Settings.WatchableLineThickness.OnChanged += SetLineThickness;

            _layerSettings = layer.Settings;
            // Only stores the current type; unlike the change handler, it does not rebuild any
            // parts.
            _renderType = _layerSettings.PolygonRenderType;
        }

        protected override void MapObjectInit(MapObject mapObject)
        {
            // Only geological surfaces get event subscriptions; other map objects pass through
            // untouched.
            if (mapObject is GeologicalSurface surfaceMapObject)
            {
                if (mapObject is IPolygonModel polygonModel)
                {
                    // Reading GeoMeshData builds the meshes if needed, and their UVs are
                    // normalized before any mesh part uses them.
                    foreach (var meshData in polygonModel.GeoMeshData)
                    {
                        meshData.NormalizeUvs();
                    }
                }
                surfaceMapObject.OnSurfacesSettingsChange += ForceUpdateMaterial;
                surfaceMapObject.IsHovered.OnChanged += HoverSurface;
                
                surfaceMapObject.GenerateContours += GenerateContours;
                surfaceMapObject.EnableContours += RefreshContours;

                if (surfaceMapObject.CanGetVisualizer.Value)
                {
                    // When contours are on, stored contour data is drawn right away; without
                    // stored data a new generation request is made with no loading bar.
                    if (surfaceMapObject.SurfaceObject2D.SurfacePopupUserSettings.ContoursToggle)
                    {
                        _surfaceContour.SetActive(true);
                        if(surfaceMapObject.SurfaceObject2D.SurfaceContours != null)
                            surfaceMapObject.SurfaceObject2D.GenerateLines(_surfaceContour, surfaceMapObject.SurfaceObject2D.SurfaceContours,
                                surfaceMapObject.SurfaceObject2D.SurfacePopupUserSettings.ContoursIntervalRange);
                        else
                            GenerateContours(true, null, surfaceMapObject);
                    }
                }
            }
        }

        private void HoverSurface(bool value)
        {
            // The model is looked up again on each hover event, because hovering can happen before
            // InitParts has assigned it.
            _model = MapObject as IPolygonModel;
            if (value)
            {
                // One hover line per model line, built only while the persistent highlight is
                // hidden and only when the GameObject name matches the map object's name.
                if (!_lineHighlight.activeSelf)
                    for (var i = 0; i < _model.LineData.Length; i++)
                        if (gameObject.name.Equals(MapObject.Name))
                        {
                            var lineRenderer = VisualizerFactory.GetLineRenderer(gameObject.transform);
                            lineRenderer.loop = false;
                            lineRenderer.useWorldSpace = false;

                            lineRenderer.SetPoints(_model.LineData[i].ToArray());
                            // With useWorldSpace off, this offset cancels the parent's x/z
                            // position so the points in LineData land where they belong; for a
                            // parent at x=100, z=50 the offset is (-100, 0, -50), assuming the
                            // parent is unrotated and unscaled.
                            lineRenderer.transform.localPosition = new Vector3(
                                -gameObject.transform.position.x, 0, -gameObject.transform.position.z);
                            lineRenderer.sharedMaterial =
                                MaterialFactory.UnlitHighlightable(new Color(0, 235, 255));
                            lineRenderer.sharedMaterial.SetFloat("_alpha",  0.4f);
                            lineRenderer.shadowCastingMode =
                                UnityEngine.Rendering.ShadowCastingMode.Off;
                            lineRenderer.receiveShadows = false;
                            lineRenderer.gameObject.EnsureComponent<LineRendererScaler>()
                                .LineWidth = 2;
                            _activeLinesHovered.Add(lineRenderer);
                        }
            }
            else
            {
                // Returns every hover line to the pool and empties the list so the next hover
                // starts fresh.
                foreach (LineRenderer activeLine in _activeLinesHovered)
                    VisualizerFactory.ReturnLineRenderer(activeLine);
                _activeLinesHovered.Clear();
            }
        }

        private void GenerateContours(Boolean isGenerateContour, GameObject loadingBar,
            GeologicalSurface surfaceMapObject)
        {
            // Skips requests that do not ask for generation or that name a different surface than
            // this visualizer's transform.
            if (!isGenerateContour) return;
            if (transform.name != surfaceMapObject.Name) return;
            var isenabled = surfaceMapObject.SurfaceObject2D.SurfacePopupUserSettings.ContoursToggle;
            // Old contours are cleared before the toggle is checked, so switching contours off
            // still removes the existing lines.
            ClearContours();
            if (!isenabled) return;
            var contoursRange =
                surfaceMapObject.SurfaceObject2D.SurfacePopupUserSettings.ContoursIntervalRange;
            // The loading bar, when one is given, stays visible until the callback runs and is
            // hidden again on both the failure path and the success path.
            if(loadingBar != null) loadingBar.SetActive(true);
            DataManagerFactory.GetSurfaceManager().GetSurfaceContoursFromCloud(
                    surfaceMapObject.SurfaceObject2D.SurfaceClient, contoursRange, (contourShp) =>
                    {
                        if (contourShp == null)
                        {
                            if (loadingBar != null) loadingBar.SetActive(false);
                            return;
                        }

                        _surfaceContour.SetActive(true);
                        surfaceMapObject.SurfaceObject2D.GenerateLines(_surfaceContour, contourShp, contoursRange );
                        if(loadingBar != null) loadingBar.SetActive(false);
                        // Raising the settings event runs ForceUpdateMaterial through the
                        // subscription made in MapObjectInit.
                        surfaceMapObject.OnSurfacesSettingsChange?.Invoke();
                    });
        }

        private void ClearContours()
        {
            if (_surfaceContour.transform.childCount == 0) return;
            // Destroys every contour child; the _surfaceContour parent itself is kept for reuse.
            foreach (var child in _surfaceContour.transform.Children()) Object.Destroy(child.gameObject);
        }

        private void RefreshContours(bool active)
        {
            // Does nothing while no contour lines exist, so toggling cannot show an empty parent.
            if (_surfaceContour.transform.childCount == 0) return;
            _surfaceContour.SetActive(active);
        }

        protected override void InitParts()
        {
            // Builds one pooled line per model line, using the layer thickness and the model's
            // loop flag. The contrast flag routes lines into the contrast lists, and each line
            // also gets a highlight renderer.
            void DrawLineData(bool isContrast)
            {
                for (var i = 0; i < _model.LineData.Length; i++)
                {
                    var lineObject = VisualizerFactory.GetLineObject(transform);
                    lineObject.Init(MapObject.Layer.Settings.LineThickness, _model.LoopLine);
                    lineObject.SetPoints(_model.LineData[i]);
                    lineObject.AssignMaterial(MaterialFactory.UnlitHighlightable(Color.gray));
                    (isContrast ? _activeContrastLineParts : _activeLineParts).Add(lineObject);
                    (isContrast ? _activeContrastParts : _activeParts).Add(lineObject);
                    LineHighlightInit(i); // CREATED HIGHTLIGHT LINES
                }

                // Applies the current thickness to every line, including lines created before this
                // call.
                SetLineThickness(_layerSettings.LineThickness);
            }

            // Builds one mesh part per entry of GeoMeshData and passes that index to
            // LineHighlightInit, which reads LineData at the same index.
            void DrawPolygonData()
            {
                var polygonModel = _model.GeoMeshData;
                for (var i = 0; i < polygonModel.Length; i++)
                {
                    var meshObject = VisualizerFactory.GetMeshObject(transform);
                    meshObject.MeshData = polygonModel[i];
                    _activeMeshParts.Add(meshObject);
                    _activeParts.Add(meshObject);
                    LineHighlightInit(i);
                }
            }

            // The model must be set before either draw routine runs, because both read it.
            _model = MapObject as IPolygonModel;
            switch (_renderType)
            {
                case PolygonRenderType.Outline:
                    DrawLineData(false);
                    break;
                case PolygonRenderType.Fill:
                    DrawPolygonData();
                    break;
                case PolygonRenderType.FillAndOutline:
                    DrawLineData(true);
                    DrawPolygonData();
                    break;
                default:
                    // A render type outside the three handled cases stops the build with an
                    // exception.
                    throw new NotSupportedException($"Cannot render PolygonVisualizer as {_renderType}");
            }
        }

        /// <summary>
        /// Requires the visualizer to have at least one child transform, because the highlight
        /// renderer is parented under GetChild(0). The offset trick from HoverSurface places the
        /// points, and lineWidth defaults to 1.
        /// </summary>
        private void LineHighlightInit(int i, float lineWidth = 1.0f)
        {
            var lineRenderer = VisualizerFactory.GetLineRenderer(transform.GetChild(0).gameObject.transform);
            
            lineRenderer.loop = false; 
            lineRenderer.useWorldSpace = false;
            lineRenderer.SetPoints(_model.LineData[i].ToArray());
            lineRenderer.transform.localPosition =
                new Vector3(-gameObject.transform.position.x, 0, -gameObject.transform.position.z);
            lineRenderer.sharedMaterial = _highlightMaterial;
            lineRenderer.sharedMaterial.SetColor("_Color", HighlightColor);
            _activeLinesHighlights.Add(lineRenderer);
            lineRenderer.gameObject.EnsureComponent<LineRendererScaler>().LineWidth = lineWidth;
        }

        private void SetLineThickness(float width)
        {
            // Union covers both the main and contrast outline lists and yields each line only
            // once.
            foreach (var lineObject in _activeLineParts.Union(_activeContrastLineParts))
            {
                lineObject.Width = width;
            }
        }

        protected override void SetHighlightedVisualizerActive()
        {
            // Only the persistent highlight object changes between states; it is shown when
            // highlighted and hidden when faded or in the default state.
            _lineHighlight.SetActive(true);
        }

        protected override void SetFadedVisualizerActive()
        {
            _lineHighlight.SetActive(false);
        }

        protected override void SetDefaultVisualizerActive()
        {
            _lineHighlight.SetActive(false);
        }

        protected override void UpdateMaterialProperties(MaterialProperties properties, Material material,
            Material contrastMaterial = null)
        {
            // Outline mode uses a plain gray unlit material, and any fill textures are ignored.
            if (_renderType == PolygonRenderType.Outline)
            {
                properties.UpdateMaterial(MaterialFactory.UnlitHighlightable(Color.gray), contrastMaterial);
            }
            else
            {
                // The surface is looked up by content id; if it is missing, the error is logged
                // and the method returns with the materials unchanged.
                var so2d = DataManagerFactory.GetSurfaceManager().GetSurface(MapObject.ContentId);
                
                if (so2d == null)
                {
                    Debug.LogError("Surface object not found");
                    return;
                }

                // Each of the three textures is required, and a missing one stops the update with
                // ArgumentNullException.
                var heightmapTexture =
                    so2d.GetSurfaceHeightMapClass().GetHeightMapTexture2D() ?? throw new ArgumentNullException($"HeightMap texture not found in SurfaceVisualizer");
                var hillshadeTexture =
                    so2d.GetSurfaceHeightMapClass().GetHillshadeTexture2D() ?? throw new ArgumentNullException("Hillshade texture not found in SurfaceVisualizer");
                var outlineTexture =
                    so2d.GetSurfaceHeightMapClass().GetOutLneMapTexture2D() ?? throw new ArgumentNullException("Outline texture not found in SurfaceVisualizer");

                material = MaterialFactory.SurfaceObject2dMaterial(heightmapTexture, outlineTexture, hillshadeTexture);

                AssignMaterial(material, contrastMaterial);
                // The properties are replaced with a Surface-type set that carries the existing
                // colours and this object's content id. The reassignment only changes the local
                // parameter, not the caller's reference.
                properties = new MaterialProperties(properties.Colors, MaterialType.Surface)
                {
                    MapObjectContentId = MapObject.ContentId
                };
                
                properties.UpdateMaterial(material, contrastMaterial);
            }
        }

        /// <summary>
        /// This visualizer creates no sprites, so there is nothing to fade.
        /// </summary>
        protected override void SetSpritesOpacity(float newAlphaValue)
        {
        }

        /// <summary>
        /// Returns each pooled object to its own pool before every list is cleared; hover lines are
        /// not included because they are released when the hover ends.
        /// </summary>
        public override void ClearParts()
        {
            foreach (var meshObject in _activeMeshParts) VisualizerFactory.ReturnMeshObject(meshObject);
            foreach (var lineObject in _activeLineParts) VisualizerFactory.ReturnLineObject(lineObject);
            foreach (var lineObject in _activeContrastLineParts) VisualizerFactory.ReturnLineObject(lineObject);
            foreach (var activeLine in _activeLinesHighlights) VisualizerFactory.ReturnLineRenderer(activeLine);

            _activeParts.Clear();
            _activeContrastParts.Clear();
            _activeMeshParts.Clear();
            _activeLineParts.Clear();
            _activeContrastLineParts.Clear();
            _activeLinesHighlights.Clear();
        }

        private void OnDisable()
        {
            // Removes the handlers added in MapObjectInit so a disabled visualizer no longer
            // reacts to surface events, and it destroys the drawn contours.
            if (MapObject is GeologicalSurface surfaceMapObject)
            {
                surfaceMapObject.OnSurfacesSettingsChange -= ForceUpdateMaterial;
                surfaceMapObject.IsHovered.OnChanged -= HoverSurface;
                surfaceMapObject.GenerateContours -= GenerateContours;
                surfaceMapObject.EnableContours -= RefreshContours;
                ClearContours();
            }
        }
    }
}
