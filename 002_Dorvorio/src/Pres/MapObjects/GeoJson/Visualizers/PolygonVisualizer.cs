/*
 * Draws a polygon map object from pooled factory parts: line objects for outlines, mesh objects
 * for fills, wide dotted lines for the P10 and P90 bands, and highlight line renderers. LayerInit
 * subscribes to the layer's render type and line thickness; a render type change returns every
 * pooled part, rebuilds through Setup, then refreshes the materials and the highlight fade.
 * InitParts chooses what to build from _renderType. Each part is recorded in a typed list, used
 * for width changes and for returning it to its pool, and also in a list exposed to the base class
 * as Parts, ContrastParts or AdditionalParts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Pres.Factories;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MapObjects.Geometry;
using Dorvorio.Pres.MapObjects.GeoJson.Models;
using Dorvorio.Pres.MonoBehaviours.Map.Content;
using Dorvorio.Pres.MonoBehaviours.Map.Content.Modifiers;
using Dorvorio.Pres.Utils;
using UnityEngine;
using Vector2 = UnityEngine.Vector2;

namespace Dorvorio.Pres.MapObjects.GeoJson.Visualizers
{
    /// <summary>
    /// Visualization of custom polygon geographic structures. There are multiple implementations, each for
    /// different type, but they all inherit from this class. The visualizer is designed as stable, but generally
    /// more performance hungry than other visualizers.
    ///
    /// This class and its concrete implementations provide visualization technique for specific Maping Domain polygon
    /// geometry implementations.
    /// </summary>
    public class PolygonVisualizer : MapObjectVisualizer
    {
        public PolygonVisualizer()
        {
        }

        /// <summary>
        /// A material target exists only once lines or meshes have been built into _activeParts.
        /// </summary>
        protected override bool HasMaterialTarget =>
            _activeParts.Count > 0;
        protected override IEnumerable<MapObjectVisualizerPart> Parts =>
            _activeParts;
        /// <summary>
        /// Union joins the P10 and P90 band lines and also drops any duplicate entries.
        /// </summary>
        protected override IEnumerable<MapObjectVisualizerPart> AdditionalParts =>
            _activeP10MeshParts.Union(_activeP90MeshParts);
        protected override IEnumerable<MapObjectVisualizerPart> ContrastParts =>
            _activeContrastParts;

        /// <summary>
        /// These first two lists group parts by how the base class colours them. The typed lists
        /// below hold the same objects by kind, so ClearParts can return each to its matching pool
        /// and SetLineThickness can reach line widths.
        /// </summary>
        private readonly List<MapObjectVisualizerPart> _activeParts = new List<MapObjectVisualizerPart>();
        private readonly List<MapObjectVisualizerPart> _activeContrastParts = new List<MapObjectVisualizerPart>();
        private readonly List<MeshObject> _activeMeshParts = new List<MeshObject>();
        private readonly List<LineObject> _activeP10MeshParts = new List<LineObject>();
        private readonly List<LineObject> _activeP90MeshParts = new List<LineObject>();
        private readonly List<LineObject> _activeLineParts = new List<LineObject>();
        private readonly List<LineObject> _activeContrastLineParts = new List<LineObject>();

        /// <summary>
        /// One highlight renderer is built for each line or mesh part, parented under this object's
        /// first child.
        /// </summary>
        private readonly List<LineRenderer> _activeLinesHighlights = new List<LineRenderer>();

        private PolygonRenderType _renderType;
        private EditableSubLayerSettings _layerSettings;
        
        private IPolygonModel _model;

        [SerializeField] 
        private GameObject _lineHighlight;
        [SerializeField] 
        private Material _highlightMaterial;
        
        [SerializeField] 
        private ObjectSizeScaler _spriteScaler;

        /// <summary>
        /// Band lines are eight times the layer thickness; for example, a thickness of 0.5 gives a
        /// band width of 4.
        /// </summary>
        private const float _p10P90LineWidthMultiplier = 8f;

        protected override void LayerInit(SubLayer layer)
        {
            // Handlers are detached from the previous settings so a repeated LayerInit does not
            // double them.
            if (_layerSettings != null)
            {
                _layerSettings.WatchablePolygonRenderType.OnChanged -= SetVisualizerType;
                _layerSettings.WatchableLineThickness.OnChanged -= SetLineThickness;
            }

            layer.Settings.WatchablePolygonRenderType.OnChanged += SetVisualizerType;
            layer.Settings.WatchableLineThickness.OnChanged += SetLineThickness;

            _layerSettings = layer.Settings;
            // The type is only stored here; InitParts reads it later to decide what to build.
            _renderType = _layerSettings.PolygonRenderType;
        }

        private void SetVisualizerType(PolygonRenderType type)
        {
            _renderType = type;
            
            // Clearing first returns the old parts to their pools before Setup builds the parts
            // for the new type.
            ClearParts();
            Setup();
            
            ForceUpdateMaterial();
            RefreshHighlightFade();
        }

        protected override void InitParts()
        {
            _model = MapObject as IPolygonModel;
            // Outline builds the bands and plain lines, Fill builds the bands and meshes, and
            // FillAndOutline builds the bands, contrast lines and meshes. In that last case the
            // lines land in the contrast lists.
            switch (_renderType)
            {
                case PolygonRenderType.Outline:
                    DrawAdditionalData();
                    DrawLineData(false);
                    break;
                case PolygonRenderType.Fill:
                    DrawAdditionalData();
                    DrawPolygonData();
                    break;
                case PolygonRenderType.FillAndOutline:
                    DrawAdditionalData();
                    DrawLineData(true);
                    DrawPolygonData();
                    break;
                default:
                    // Any other enum value throws.
                    throw new NotSupportedException($"Cannot render {nameof(PolygonVisualizer)} as {_renderType}");
            }
            
            void DrawLineData(bool isContrast)
            {
                // A pooled line is built for each LineData entry, and each one also gets a
                // highlight renderer.
                for (int i = 0; i < _model.LineData.Length; i++)
                {
                    LineObject line = VisualizerFactory.GetLineObject(transform);
                    line.Init(MapObject.Layer.Settings.LineThickness, _model.LoopLine);
                    line.SetPoints(_model.LineData[i]);
                    
                    (isContrast ? _activeContrastLineParts : _activeLineParts).Add(line);
                    (isContrast ? _activeContrastParts : _activeParts).Add(line);
                    
                    LineHighlightInit(i);
                }
                
                // The current layer thickness is applied to every plain and contrast line,
                // replacing the width given at Init.
                SetLineThickness(_layerSettings.LineThickness);
            }

            void DrawPolygonData()
            {
                var geoMeshData = _model.GeoMeshData;
                    
                for (int i = 0; i < geoMeshData.Length; i++)
                {
                    MeshObject meshObject = VisualizerFactory.GetMeshObject(transform);
                    
                    meshObject.MeshData = geoMeshData[i];
                    
                    _activeMeshParts.Add(meshObject);
                    _activeParts.Add(meshObject);
                    
                    // A mesh's highlight is built from LineData at the same index as the mesh, not
                    // from the mesh data.
                    LineHighlightInit(i);
                }
            }

            void DrawAdditionalData()
            {
                // Only multi-geo polygon objects carry band data, and each band is drawn only when
                // its data is present and AdditionalGeoAreVisible is true.
                if (_model is AbstractMultiGeoPolygonMapObject mapObject)
                {
                    if (mapObject.GeoP10MeshData != null && mapObject.AdditionalGeoAreVisible)
                    {
                        for (int i = 0; i < mapObject.GeoP10MeshData.Length; i++)
                        {
                            LineObject line = VisualizerFactory.GetLineObject(transform);
                            line.Init(MapObject.Layer.Settings.LineThickness, _model.LoopLine);
                            line.SetPoints(mapObject.GeoP10MeshData[i]);

                            // Band lines use tiled texturing. A UniformDottedLine is added only
                            // when the pooled line lacks one, then refreshed after the points and
                            // width are set.
                            line.SetTextureMode(LineTextureMode.Tile);
                            line.Width = _layerSettings.LineThickness * _p10P90LineWidthMultiplier;

                            var uniformDotter = line.GetComponent<UniformDottedLine>();
                            if (!uniformDotter)
                            {
                                uniformDotter = line.gameObject.AddComponent<UniformDottedLine>();
                            }

                            uniformDotter.Refresh();
                            
                            // Band lines go only into their band list, so the base class sees them
                            // through AdditionalParts and not through Parts.
                            _activeP10MeshParts.Add(line);
                        }
                    }

                    if (mapObject.GeoP90MeshData != null && mapObject.AdditionalGeoAreVisible)
                    {
                        for (int i = 0; i < mapObject.GeoP90MeshData.Length; i++)
                        {
                            LineObject line = VisualizerFactory.GetLineObject(transform);
                            line.Init(MapObject.Layer.Settings.LineThickness, _model.LoopLine);
                            line.SetPoints(mapObject.GeoP90MeshData[i]);

                            line.SetTextureMode(LineTextureMode.Tile);
                            line.Width = _layerSettings.LineThickness * _p10P90LineWidthMultiplier;
                            
                            var uniformDotter = line.GetComponent<UniformDottedLine>();
                            if (!uniformDotter)
                            {
                                uniformDotter = line.gameObject.AddComponent<UniformDottedLine>();
                            }

                            uniformDotter.Refresh();
                            
                            _activeP90MeshParts.Add(line);
                        }
                    }
                }
            }
        }

        private void LineHighlightInit(int i, float lineWidth = 1f)
        {
            // Highlight renderers are parented under this object's first child, so the prefab must
            // have at least one child.
            LineRenderer lineRenderer = VisualizerFactory.GetLineRenderer(transform.GetChild(0).gameObject.transform);
            lineRenderer.loop = false;
            // Points are read in local space, and the offset below shifts them against this
            // object's position.
            lineRenderer.useWorldSpace = false;

            lineRenderer.SetPoints(_model.LineData[i].ToArray());

            // The renderer sits at the negative of this object's world X and Z, with Y at 0. For
            // example, an object at (10, 2, -4) puts it at (-10, 0, 4) relative to its parent.
            lineRenderer.transform.localPosition = new Vector3(
                -gameObject.transform.position.x,
                0,
                -gameObject.transform.position.z
            );

            lineRenderer.sharedMaterial = _highlightMaterial;
            // The colour is written to the shared material, so every renderer using
            // _highlightMaterial shows the same HighlightColor.
            lineRenderer.sharedMaterial.SetColor("_Color", HighlightColor);
            
            _activeLinesHighlights.Add(lineRenderer);

            // The width goes to a LineRendererScaler on the renderer's object and defaults to 1.
            lineRenderer.gameObject.EnsureComponent<LineRendererScaler>().LineWidth = lineWidth;
        }

        private void SetLineThickness(float width)
        {
            // Plain and contrast lines both take the given width directly.
            foreach (var activeLinePart in _activeLineParts.Union(_activeContrastLineParts))
            {
                activeLinePart.Width = width;
            }
            
            // Band lines keep their eightfold width relative to the new thickness.
            foreach (var activeLinePart in _activeP10MeshParts.Union(_activeP90MeshParts))
            {
                activeLinePart.Width = width * _p10P90LineWidthMultiplier;
            }
        }

        protected override void SetHighlightedVisualizerActive()
        {
            // Only the _lineHighlight object is toggled; the per-part highlight renderers are left
            // unchanged.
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

        /// <summary>
        /// This visualizer has no sprites, so there is no opacity to change.
        /// </summary>
        protected override void SetSpritesOpacity(float newAlphaValue)
        {
        }

        public override void ClearParts()
        {
            // Each typed list is handed back to its matching factory pool. The category lists hold
            // the same objects, so they are only cleared and not returned.
            foreach (var meshPart in _activeMeshParts)
            {
                VisualizerFactory.ReturnMeshObject(meshPart);
            }

            foreach (var linePart in _activeLineParts)
            {
                VisualizerFactory.ReturnLineObject(linePart);
            }
            
            foreach (var contrastLinePart in _activeContrastLineParts)
            {
                VisualizerFactory.ReturnLineObject(contrastLinePart);
            }

            foreach (var lineHighlight in _activeLinesHighlights)
            {
                VisualizerFactory.ReturnLineRenderer(lineHighlight);
            }

            foreach (var linePart in _activeP90MeshParts)
            {
                VisualizerFactory.ReturnLineObject(linePart);
            }

            foreach (var linePart in _activeP10MeshParts)
            {
                VisualizerFactory.ReturnLineObject(linePart);
            }

            // All lists are emptied after returning, so a later ClearParts does not return the
            // same objects again.
            _activeParts.Clear();
            _activeContrastParts.Clear();
            _activeMeshParts.Clear();
            _activeLineParts.Clear();
            _activeContrastLineParts.Clear();
            _activeLinesHighlights.Clear();
            _activeP10MeshParts.Clear();
            _activeP90MeshParts.Clear();
        }

        private void OnDestroy()
        {
            // Handlers are detached on destroy so settings events no longer call into the
            // destroyed object.
            if (_layerSettings != null)
            {
                _layerSettings.WatchablePolygonRenderType.OnChanged -= SetVisualizerType;
                _layerSettings.WatchableLineThickness.OnChanged -= SetLineThickness;
            }
        }
    }
}
