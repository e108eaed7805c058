using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.IO.utils;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Mapbox.Utils;
using UnityEngine;

namespace Dorvorio.Pres.ViewModes
{
    /// <summary>
    /// The 2D map view: gives every map-object sub-layer a MapObjectLayerRenderer on the
    /// sub-layer's transform, which draws the layer's objects through the visualizers, and
    /// selects objects through those renderers.
    /// </summary>
    public class ViewMode2D : IViewType
    {
        /// <summary>Pick tolerance around a screen point, in pixels.</summary>
        private const float PickTolerancePixels = 8f;

        /// <summary>The renderer of each map-object sub-layer.</summary>
        public readonly Dictionary<MapObjectSubLayer, MapObjectLayerRenderer> LayerRenderers = new Dictionary<MapObjectSubLayer, MapObjectLayerRenderer>();

        public ViewMode2D()
        {
            // Layers register from their constructors, so the renderers are made on the next
            // frame, once the layer is complete.
            LayerManager.OnLayersCollectionUpdated += DirtyRenderers;
        }

        private void DirtyRenderers()
        {
            InputHandler.Instance.CallNextFrameId("ViewMode2D_sync-renderers", SyncRenderers);
        }

        private void SyncRenderers()
        {
            var layerManager = LayerManager.Instance;
            var layers = layerManager.SubLayers.OfType<MapObjectSubLayer>().ToArray();

            foreach (var gone in LayerRenderers.Keys.Where(l => !layers.Contains(l)).ToArray())
            {
                var renderer = LayerRenderers[gone];
                LayerRenderers.Remove(gone);
                if (renderer) Object.Destroy(renderer);
            }

            foreach (var layer in layers)
            {
                if (LayerRenderers.ContainsKey(layer)) continue;
                if (!layerManager.SubLayerTransforms.TryGetValue(layer, out var layerTransform) || !layerTransform) continue;
                LayerRenderers[layer] = layerTransform.gameObject.AddComponent<MapObjectLayerRenderer>().Init(layer);
            }
        }

        /// <summary>Renderers of the visible layers, the topmost main layer first.</summary>
        private IEnumerable<MapObjectLayerRenderer> VisibleRenderers()
        {
            var order = LayerManager.Instance.OrderedMainLayers.ToList();
            return LayerRenderers
                .Where(p => p.Value && p.Key.IsVisible)
                .OrderBy(p => order.IndexOf(p.Key.Parent))
                .Select(p => p.Value);
        }

        public IEnumerable<MapObject> ScreenPointSelect(Vector2 screenPosition)
        {
            var world = MapManager.Instance.ScreenRayToWorldPosition(screenPosition);
            var point = new Vector2(world.x, world.z);
            var tolerance = PickTolerancePixels * WorldUnitsPerPixel();
            var area = new Rect(point - Vector2.one * tolerance, Vector2.one * tolerance * 2f);
            return VisibleRenderers()
                .SelectMany(r => r.GetVisibleInArea(area, true))
                .Where(m => m.IsActive && m.IntersectsGeo(point, tolerance))
                .ToList();
        }

        public IEnumerable<MapObject> ScreenBoxSelect(Rect screenBounds)
        {
            var mapManager = MapManager.Instance;
            var a = mapManager.ScreenRayToWorldPosition(screenBounds.min);
            var b = mapManager.ScreenRayToWorldPosition(screenBounds.max);
            var area = Rect.MinMaxRect(Mathf.Min(a.x, b.x), Mathf.Min(a.z, b.z), Mathf.Max(a.x, b.x), Mathf.Max(a.z, b.z));
            var geoBox = new[]
            {
                mapManager.WorldToGeoPosition(new Vector3(area.xMin, 0f, area.yMin)),
                mapManager.WorldToGeoPosition(new Vector3(area.xMax, 0f, area.yMin)),
                mapManager.WorldToGeoPosition(new Vector3(area.xMax, 0f, area.yMax)),
                mapManager.WorldToGeoPosition(new Vector3(area.xMin, 0f, area.yMax)),
            };
            // Inside the area: a vertex of the object in the box, or the box within the object's outline.
            var min = new Vector2d(geoBox.Min(g => g.x), geoBox.Min(g => g.y));
            var max = new Vector2d(geoBox.Max(g => g.x), geoBox.Max(g => g.y));
            bool InBox(Vector2d p) => p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y;
            return VisibleRenderers()
                .SelectMany(r => r.GetVisibleInArea(area, true))
                .Where(m => m.IsActive && (m.Feature.Geometry.GetPositions().Any(p => InBox(p.ToVector2d())) || m.IntersectsGeoBox(geoBox)))
                .ToList();
        }

        /// <summary>The objects within a radius (metres) of a latitude/longitude.</summary>
        public IEnumerable<MapObject> RadiusSelect(Vector2d center, double radius)
        {
            return AllShownObjects().Where(m => m.IntersectsGeoRadius(center, radius)).ToList();
        }

        /// <summary>The objects inside a polygon of latitudes/longitudes.</summary>
        public IEnumerable<MapObject> LassoSelect(Vector2d[] geoPolygon)
        {
            return AllShownObjects().Where(m => m.IntersectsGeoLasso(geoPolygon)).ToList();
        }

        private IEnumerable<MapObject> AllShownObjects()
        {
            return LayerRenderers.Keys
                .Where(l => l.IsVisible)
                .SelectMany(l => l.MapObjects)
                .Where(m => m.IsActive && m.CanGetVisualizerByClusters);
        }

        private static float WorldUnitsPerPixel()
        {
            var camera = CameraManager.Instance.MapCamera.Camera;
            return Screen.height > 0 ? camera.orthographicSize * 2f / Screen.height : 1f;
        }
    }
}
