/*
 * Shows a sub-layer's map objects on the map by keeping them in a quadtree by world bounds and,
 * whenever something relevant changes, finding those inside the camera rectangle and giving each
 * one a visualizer. Init must run first: it builds the tree and subscribes to layer, camera,
 * settings, cluster and preference events, all of which end in SetVisibilityDirty, which schedules
 * UpdateVisibility for the next frame. That pass runs as a coroutine spread over frames, moving
 * existing visualizers between a visible and a hidden Unity layer and creating the missing ones.
 * Visualizers are destroyed only when their object leaves the layer, and OnDestroy undoes the
 * subscriptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Dorvorio.Pres.Factories;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MapObjects.GeoJson.Visualizers;
using Dorvorio.Pres.MonoBehaviours.Map.Content.Clusters;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using JetBrains.Annotations;

namespace Dorvorio.Pres.MapObjects
{
    public class MapObjectLayerRenderer : MonoBehaviour
    {
        /// <summary>
        /// Visualizers are shown or hidden by moving their whole hierarchy onto one of these two
        /// layers, not by deactivating them.
        /// </summary>
        private int _visibleLayerIndex = 17;
        private int _hiddenLayerIndex = 16;
        private readonly HashSet<MapObject> _currentlyVisibleObjects = new();
        /// <summary>
        /// Holds a visualizer for every object that has been in view since it joined the layer,
        /// visible or not; entries are removed only in DeleteMapObjectVisualizer.
        /// </summary>
        private Dictionary<MapObject, MapObjectVisualizer> _activeVisualizers = new();

        /// <summary>
        /// Passed to the QuadTree constructor as its subdivision limit.
        /// </summary>
        private readonly int MaxSubdivisionCount = 16;


        private Func<MapObject, MapObjectVisualizer> _getVisualizer;
        private QuadTree<MapObject> _quadTree;

        private MapObjectSubLayer _layer;
        public static Action OnAnyUpdated;
        private static CameraManager _camMan;
        private Coroutine _visibilityCoroutine;
        /// <summary>
        /// Static, so once any instance sets it, the OnDisable and OnDestroy of every renderer skip
        /// their work.
        /// </summary>
        private static bool _isQuitting;

        private bool IsInitialized => _layer != null;
        /// <summary>
        /// Caches the CameraManager instance on first use and shares it across all renderers.
        /// </summary>
        private static CameraManager CamMan => _camMan ?? (_camMan = CameraManager.Instance);

        private bool _isDestroyed;

        public MapObjectLayerRenderer Init(MapObjectSubLayer layer)
        {
            return Init(layer,
                m => VisualizerManager.GetVisualizer(m, transform, ViewType.Map),
                VisualizerManager.ReturnVisualizer
            );
        }

        public MapObjectLayerRenderer Init(
            MapObjectSubLayer layer,
            Func<MapObject, MapObjectVisualizer> getVisualizer,
            Action<MapObjectVisualizer> returnVisualizer)
        {
            _layer = layer;
            _getVisualizer = getVisualizer;
            
            // Objects without valid geometry are left out of the tree, and the tree's first extent
            // is the combined bounds of those that remain; ToArray makes the filter run only once.
            var mapObjects = layer.MapObjects
                .Where(m => m.HasValidGeometry)
                .ToArray();
            _quadTree = new QuadTree<MapObject>(GetBounds(mapObjects), MaxSubdivisionCount);

            foreach (var o in mapObjects)
            {
                Add(o);
                o.OnPropertiesUpdated += SetVisibilityDirty;
                o.OnGeometryUpdatedRef += RefreshBoundingBox;
            }

            layer.OnMapObjectsAdded += AddRange;
            layer.OnMapObjectsRemoved += RemoveRange;

            layer.IsVisible.OnValueChanged += SetVisibilityDirtyDelayed;
            // Layer visibility and view type changes wait half a second through
            // SetVisibilityDirtyDelayed, while the other triggers redraw on the next frame.
            CamMan.CurrentViewType.OnValueChanged += SetVisibilityDirtyDelayed;
            CamMan.OnCameraChangedLight += SetVisibilityDirty;
            layer.OnActiveMapObjectsChanged += SetVisibilityDirty;

            layer.Settings.WatchableZoomRange.OnValueChanged += SetVisibilityDirty;
            layer.Settings.WatchablePolygonRenderType.OnValueChanged += SetVisibilityDirty;
            
            // Cluster changes are followed only for point layers, and only when clustering is on
            // at the moment Init runs.
            if (ClusterRenderer.ClustersOn && layer.DataType.GeoType() == Shared.Models.GeoJson.GeoType.Point)
            {
                ClusterRenderer.OnScatterChanges += SetVisibilityDirty;
                layer.Settings.WatchableUseClusters.OnValueChanged += SetVisibilityDirty;
                
            }


            ApplicationSettings.UserPreferences._wHighlightFadeMapObjects.OnValueChanged += SetVisibilityDirty;
            // The first pass also goes through the delayed path, so nothing is drawn until about
            // half a second after Init.
            SetVisibilityDirtyDelayed();

            return this;
        }


        private Rect GetBounds(MapObject mapObject)
        {
            return GetBounds(new[] { mapObject });
        }

        private Rect GetBounds(IEnumerable<MapObject> mapObjects)
        {
            return mapObjects
                .Select(m => m.BoundingBox.BoundsWorld)
                .Combine();
        }

        /// <summary>
        /// A geometry change can move an object, so it is taken out and put back under its new
        /// bounds; RemoveRange also destroys its visualizer, and the next pass creates a new one if
        /// the object is still in view.
        /// </summary>
        private void RefreshBoundingBox(MapObject mapObject)
        {
            RemoveRange(new[] { mapObject });
            AddRange(new[] { mapObject });
        }

        private void AddRange(IEnumerable<MapObject> mapObjects)
        {
            var added = mapObjects as MapObject[] ?? mapObjects.ToArray();
            // Grows the tree first, so objects outside its current extent still fit.
            _quadTree.ExtendBoundingBox(GetBounds(added));
            foreach (var mapObject in added)
            {
                Add(mapObject);
                mapObject.OnPropertiesUpdated += SetVisibilityDirty;
                mapObject.OnGeometryUpdatedRef += RefreshBoundingBox;
            }
            SetVisibilityDirty();
        }

        private void RemoveRange(IEnumerable<MapObject> mapObjects)
        {
            // A pass paused between frames still holds these objects and their visualizers; the
            // pass SetVisibilityDirty schedules replaces it.
            if (_visibilityCoroutine != null) StopCoroutine(_visibilityCoroutine);
            _quadTree.Remove(mapObjects);
            SetVisibilityDirty();
            foreach (var mapObject in mapObjects)
            {
                mapObject.OnPropertiesUpdated -= SetVisibilityDirty;
                mapObject.OnGeometryUpdatedRef -= RefreshBoundingBox;
            }

            foreach (var mapObject in mapObjects)
            {
                DeleteMapObjectVisualizer(mapObject);
            }
            
        }

        private void Add(MapObject mapObject)
        {
            _quadTree.Add(mapObject, GetBounds(mapObject));
        }


        /// <summary>
        /// Returns null before Init, because the tree does not exist yet; selection queries filter
        /// by CanGetVisualizerByClusters instead of CanGetVisualizer.
        /// </summary>
        public IEnumerable<MapObject> GetVisibleInArea(Rect area, bool isSelection = false) {
            if (!isSelection) return _quadTree?.GetInArea(area).Where(x => x.CanGetVisualizer);
            return _quadTree?.GetInArea(area).Where(x => x.CanGetVisualizerByClusters); ;
        }


        private void SetVisibilityDirtyDelayed()
        {
            if (_isDestroyed) return;
            // The timer id is built from the layer's ContentId, so all delayed requests from one
            // layer use the same id.
            InputHandler.Instance.CallTimerId($"{_layer.ContentId}_MapObjectLayerRenderer_visibility-delay", 0.5f, SetVisibilityDirty);
        }

        private void SetVisibilityDirty()
        {
            if (_isDestroyed) return;
            // In the Wellbore view no pass is scheduled at all; leaving that view fires the
            // delayed view-type trigger, which schedules the pass.
            if ((MonoBehaviours.Navigation.ViewType)CamMan.CurrentViewType != MonoBehaviours.Navigation.ViewType.Wellbore)
            {
                InputHandler.Instance.CallNextFrameId($"{_layer.ContentId}_MapObjectLayerRenderer", UpdateVisibility);
            }

        }

        [UsedImplicitly]
        private void OnEnable()
        {
            if (IsInitialized) SetVisibilityDirty();
        }

        [UsedImplicitly]
        private void OnDisable()
        {
            StopAllCoroutines();
            if (_isQuitting) return;
            // If the object is active again when this runs, the pass gets an empty set and moves
            // every existing visualizer to the hidden layer; otherwise UpdateVisibleObjects starts
            // nothing.
            InputHandler.Instance.CallNextFrame( () =>
                {
                    UpdateVisibleObjects(MapObject.EmptyCollection);
                }
            );
        }

        [UsedImplicitly]
        private void OnApplicationQuit()
        {
            _isQuitting = true;
        }

        private Rect VisibleArea() => CamMan.MapCamera.GetCameraRect();


        private void UpdateVisibility()
        {
           
            if (_isDestroyed)
            {
                Debug.LogError("Trying to update visibility while layer is destroyed");
                return;
            }

            // activeSelf checks only this object, while UpdateVisibleObjects also requires
            // activeInHierarchy before it starts a coroutine.
            if (gameObject != null && gameObject.activeSelf) UpdateVisibleObjects(GetVisibleInArea(VisibleArea()));
        }

        private void UpdateVisibleObjects(IEnumerable<MapObject> visibleMapObjects)
        {
            if (_isDestroyed) return;
            try
            {
                if (gameObject.activeInHierarchy)
                {
                    // Only one pass runs at a time; a newer request abandons a pass partway
                    // through, and the new pass recomputes everything from the current state.
                    if (_visibilityCoroutine != null) StopCoroutine(_visibilityCoroutine);
                    _visibilityCoroutine = StartCoroutine(UpdateVisibleObjectsCoroutine(visibleMapObjects));
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Coroutine failed: " + e);
                throw;
            }

        }

        private IEnumerator UpdateVisibleObjectsCoroutine(IEnumerable<MapObject> visibleMapObjects)
        {
            // Copying into a set runs the quadtree query now, against the camera rectangle taken
            // in UpdateVisibility, and makes the Contains checks below constant time.
            HashSet<MapObject> _newVisibleObjects = new HashSet<MapObject>(visibleMapObjects);
            if (gameObject == null || !gameObject.activeInHierarchy) yield break;

            // First handle visibility changes for existing objects
            var visibilityChanges = new List<(MapObjectVisualizer visualizer, bool shouldBeVisible)>();
            // Decisions are collected into a list before any yield, so the dictionary is not
            // enumerated across frames while other code may change it.
            foreach (var kvp in _activeVisualizers)
            {
                // An object that is in view but has CanGetVisualizer false keeps its visualizer,
                // only on the hidden layer.
                bool shouldBeVisible = _newVisibleObjects.Contains(kvp.Key) && kvp.Key.CanGetVisualizer;
                visibilityChanges.Add((kvp.Value, shouldBeVisible));
            }

            // Process visibility changes
            int processedVisibilityChanges = 0;
            foreach (var (visualizer, shouldBeVisible) in visibilityChanges)
            {
                if (shouldBeVisible)
                {
                    EnableVisualizer(visualizer);
                }
                else
                {
                    DisableVisualizer(visualizer);
                }
                visualizer.RefreshLabel();

                // Yields after every 500 layer changes; e.g. 1200 existing visualizers are handled
                // over three frames, pausing after the 500th and the 1000th.
                if (++processedVisibilityChanges % 500 == 0)
                {
                    yield return null;
                }
            }

            // Then handle new objects that need visualizers
            int processed = 0;
            // Only objects that have never had a visualizer are created; e.g. 12 new objects pause
            // after the 5th and the 10th and finish in the third frame.
            var toCreate = _newVisibleObjects.Except(_activeVisualizers.Keys).ToList();

            foreach (var mapObject in toCreate)
            {
                if (!_activeVisualizers.ContainsKey(mapObject))
                {
                    CreateVisualizerAsync(mapObject);
                    if (++processed % 5 == 0)
                    {
                        yield return null;
                    }
                }
            }

            // The set is recorded only when a pass finishes, so a pass stopped midway leaves the
            // previous set in place.
            _currentlyVisibleObjects.Clear();
            _currentlyVisibleObjects.UnionWith(_newVisibleObjects);
        }

        private void CreateVisualizerAsync(MapObject mapObject)
        {
            // Runs synchronously: the visualizer is fetched, registered, initialised and placed on
            // a layer within the current frame.
            var p = _getVisualizer(mapObject);
            _activeVisualizers[mapObject] = p;
            p.Init(mapObject);
            if (mapObject.CanGetVisualizer) EnableVisualizer(p);
            else DisableVisualizer(p);
            p.RefreshLabel();
        }

        private void DisableVisualizer(MapObjectVisualizer visualizer)
        {
            if (gameObject.layer != _hiddenLayerIndex)
                SetLayerRecursivelyVisualizer(visualizer.gameObject, _hiddenLayerIndex);
        }

        private void EnableVisualizer(MapObjectVisualizer visualizer)
        {
            if (gameObject.layer != _visibleLayerIndex)
                SetLayerRecursivelyVisualizer(visualizer.gameObject, _visibleLayerIndex);
        }

        /// <summary>
        /// Every descendant is changed as well, since a Unity layer is set per GameObject and is
        /// not inherited from the parent.
        /// </summary>
        private void SetLayerRecursivelyVisualizer(GameObject gameObject, int layer)
        {
            gameObject.layer = layer;
            foreach (Transform child in gameObject.transform)
            {
                SetLayerRecursivelyVisualizer(child.gameObject, layer);
            }
        }

        private void DeleteMapObjectVisualizer(MapObject mapObject)
        {

            // Only objects that have a visualizer entry have anything to destroy; objects never
            // seen in view are skipped.
            if (_activeVisualizers.TryGetValue(mapObject, out MapObjectVisualizer visualizer))
            {
                Destroy(visualizer.gameObject);
                _activeVisualizers.Remove(mapObject);
            }
        }

        [UsedImplicitly]
        private void OnDestroy()
        {
            StopAllCoroutines();
            // Set before anything else, so any callback already scheduled through InputHandler
            // returns early or logs instead of working on a destroyed renderer.
            _isDestroyed = true;
            // During quit, event unsubscription is skipped.
            if (_isQuitting) return;
            CamMan.OnCameraChangedLight -= SetVisibilityDirty;
            CamMan.CurrentViewType.OnValueChanged -= SetVisibilityDirtyDelayed;
            ApplicationSettings.UserPreferences._wHighlightFadeMapObjects.OnValueChanged -= SetVisibilityDirty;
            // Mirrors the point-layer subscription in Init; removing a handler that was never
            // added does nothing.
            if (_layer != null && _layer.DataType.GeoType() == Shared.Models.GeoJson.GeoType.Point)
            {
                ClusterRenderer.OnScatterChanges -= SetVisibilityDirty;
                _layer.Settings.WatchableUseClusters.OnValueChanged -= SetVisibilityDirty;
            }

            // Without Init there is nothing else to undo.
            if (_layer == null) return;
            // The tree holds the watched objects, also when a deleted layer has already let them go.
            foreach (var o in _quadTree.GetSubTilesWithItems().SelectMany(t => t.ReturnQuadTreeTileItems()))
            {
                o.OnPropertiesUpdated -= SetVisibilityDirty;
                o.OnGeometryUpdatedRef -= RefreshBoundingBox;
            }

            _layer.OnMapObjectsAdded -= AddRange;
            _layer.OnMapObjectsRemoved -= RemoveRange;
            _layer.IsVisible.OnValueChanged -= SetVisibilityDirtyDelayed;
            _layer.OnActiveMapObjectsChanged -= SetVisibilityDirty;
            _layer.Settings.WatchableZoomRange.OnValueChanged -= SetVisibilityDirty;
            _layer.Settings.WatchablePolygonRenderType.OnValueChanged -= SetVisibilityDirty;
        }
    }
}
