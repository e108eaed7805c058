/*
 * Groups point map objects from the loaded point-type data sources into a cluster hierarchy and
 * shows the clusters that fit the current zoom and camera view. Init registers the sources and
 * subscribes to content, camera and layer events; those handlers only mark work as dirty, and the
 * real work runs deferred through InputHandler. RefreshHierarchy wraps new objects in leaf nodes
 * and rebuilds a GridTree over all leaves with the merge thresholds, giving each parent node a
 * ClusterElement through the ClusterConstructor delegate. RefreshVisibleClusters then picks nodes
 * by depth, camera overlap and active child count, and flips their IsVisible watchables, which
 * drive the cluster elements and each leaf's map object visibility.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Watchables;
using Dorvorio.Models.DataSourceLayer;
using Dorvorio.Pres.Clusters;
using Dorvorio.Pres.Content;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.MonoBehaviours.Map.MapTools;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.GeoJson;
using PrimitiveUI;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Map.Content.Clusters
{
    public class ClusterRenderer : MonoBehaviour
    {
        private static CameraManager _camMan;

        [SerializeField]
        private ClusterVisualizer _clusterVisualizerPrefab;

        private Camera _camera;
        private Transform _clusterParent;
        /// <summary>
        /// The ints are turned into floats and reversed, so the array is ascending { 3, 4, 5, 6, 7,
        /// 8, 9, 10 }; GetCurrentDepth relies on this order.
        /// </summary>
        private readonly float[] _zoomLevels = new[] { 10, 9, 8, 7, 6, 5, 4, 3 }.Select(f => f * 1f).Reverse().ToArray();
        /// <summary>
        /// One merge distance per tree level, in world units, handed to GridTree.Create; Init
        /// throws if its length differs from _zoomLevels.
        /// </summary>
        private readonly float[] _mergeThresholds = new[] { 0.5f, 1, 3, 8, 20, 40, 80, 120 }.Select(f => f * 1f).ToArray();
        public QuadTree<MapObject> mapObjectQuadTree;
        /// <summary>
        /// Rebuilt from scratch on every RefreshHierarchy; null until the first rebuild and after
        /// OnMapObjectsRemoved, and RefreshVisibleClusters does nothing while it is null.
        /// </summary>
        private GridTree<PointClusterNode> _hierarchy;
        private FloatRange _visibilityRange;
        private ClusterConstructor _clusterConstructor;
        /// <summary>
        /// Objects already wrapped in leaf nodes; RefreshHierarchy uses it with Except so only
        /// objects not yet seen get new leaves.
        /// </summary>
        private IEnumerable<MapObject> _mapObjects;
        /// <summary>
        /// Leaf nodes outlive hierarchy rebuilds and are reused in each new tree; only
        /// OnMapObjectsRemoved disposes them.
        /// </summary>
        private IEnumerable<PointClusterLeafNode> _leafNodes;
        private readonly List<ClusterElement> _clusterElements = new List<ClusterElement>();
        private readonly List<MapObject> _clusterMapObjects = new List<MapObject>();

        /// <summary>
        /// Each data source is added once, so its event handlers are attached only once.
        /// </summary>
        private readonly List<DataTypeContent> _loadedClusterSources = new List<DataTypeContent>();
        private readonly PointClusterLeafNode[] _emptyNodes = new PointClusterLeafNode[] { };
        public static bool ClustersOn = true;
        
        public static Action OnScatterChanges;
        public static Action OnAnyClusterContentActiveChanged;
        private ClusterVisualizer ClusterVisualizerPrefab => _clusterVisualizerPrefab;

        private static CameraManager CamMan => _camMan ?? CameraManager.Instance;

        private bool HasSources => _loadedClusterSources?.Any(c => c.HasMapObjects) ?? false;

        /// <summary>
        /// Records whether the last DirtyVisibility found a sublayer using clusters, so one more
        /// refresh can run when clustering is switched off.
        /// </summary>
        private bool _clustersOnTheMap;
        /// <summary>
        /// Set by DirtyHierarchy and cleared when RefreshHierarchy starts; while true, more
        /// hierarchy requests and active-object changes are ignored.
        /// </summary>
        private bool _hierarchyDirty;

        /// <summary>
        /// Must run before any refresh: it builds the parents and canvases that ClusterElement and
        /// ClusterVisualizer use, and sets _clusterConstructor, which every leaf and parent node
        /// captures.
        /// </summary>
        public ClusterRenderer Init()
        {
            _clusterParent = CreateClusterParent(transform.RectTr());
            _mapObjects = new List<MapObject>();

            // Clusters are only shown for camera zooms in 0 to the largest zoom level, 10.
            _visibilityRange = new FloatRange(0f, _zoomLevels.Max());

            PrimitiveCanvas ourCanvas =
                UiSetupProvider.NewRectTransformObject("ClusterArea", transform.parent.RectTr()).gameObject
                    .AddComponent<PrimitiveCanvas>();
            ourCanvas.gameObject.AddComponent<NonUiElement>();
            ourCanvas.raycastTarget = false;
            ourCanvas.rectTransform.Stretch();
            // As first sibling, the cluster canvas is drawn before the other children of the same
            // parent, so it sits behind them.
            ourCanvas.transform.SetAsFirstSibling();

            ClusterElement.InitReferences(ClusterVisualizerPrefab, _clusterParent);
            ClusterVisualizer.InitReferences(ourCanvas, AppManagers.UiManager.Instance.Canvases.MainCanvas.ClusterController);

            // Called from each PointClusterParentNode constructor; the element is created from the
            // node's bounds and scatter state, and the child list is not used.
            _clusterConstructor = (parentNode, childNodes) =>
            {
                ClusterElement element = CreateCluster(parentNode);
                parentNode.ClusterElement = element;
            };

            if (_zoomLevels.Length != _mergeThresholds.Length)
                throw new ArgumentException("Zoom level count should match merge threshold count.", nameof(_zoomLevels));

            _camera = CamMan.MapCamera.Camera;

            // Forwards scatter changes from any node to this class's static event, so listeners
            // need not see the private node types.
            PointClusterNode.OnAnyScatterChanges += () =>
            {
                OnScatterChanges?.Invoke();
            };
            
            // Visibility listeners are attached only once the camera manager is initialized,
            // because DirtyVisibility reaches camera state through later refreshes.
            CameraManager.OnInitialized(() =>
            {
                PointClusterNode.OnAnyScatterChanges += DirtyVisibility;
                CamMan.OnCameraChangedLightLate += DirtyVisibility;
                EditableSubLayerSettings.OnAnyClusterChange += DirtyVisibility;
            });
            
            // Runs now and again each time the loaded data types change; only point sources not
            // yet in the list are taken, and a rebuild is asked for only if at least one was
            // added.
            void RefreshDataTypes()
            {
                bool shouldDirty = false;
                
                foreach (var dataTypeContent in AppManagers.ContentManager.Instance.AllDataTypeContents.Where(dc =>
                {
                    return dc.DataType.GeoType() == GeoType.Point && !_loadedClusterSources.Contains(dc);
                }))
                {
                    _loadedClusterSources.Add(dataTypeContent);
                    dataTypeContent.OnMapObjectCollectionChanged += DirtyHierarchy;
                    dataTypeContent.OnMapObjectsRemoved += _ =>
                    {
                        OnMapObjectsRemoved();
                    };
                    // While a rebuild is pending this does nothing, because RefreshHierarchy calls
                    // DirtyVisibility itself once the tree is ready.
                    dataTypeContent.OnActiveMapObjectsChanged += () =>
                    {
                        if (_hierarchyDirty)
                            return;
                        DirtyClusterContentActive();
                        DirtyVisibility();
                    };

                    shouldDirty = true;
                }

                if (shouldDirty)
                {
                    DirtyHierarchy();
                }
            }
            
            RefreshDataTypes();
            
            AppManagers.ContentManager.Instance.OnLoadedDataTypesUpdated += RefreshDataTypes;
            
            return this;
        }

        private static Transform CreateClusterParent(RectTransform parent)
        {
            RectTransform clusterCanvas = parent.AddChildCanvas("Cluster Canvas");
            clusterCanvas.Stretch();
            return clusterCanvas;
        }

        /// <summary>
        /// Full reset after any removal: the tree, cluster elements and every leaf are disposed and
        /// the known objects emptied, so the deferred rebuild wraps all remaining objects again.
        /// </summary>
        private void OnMapObjectsRemoved()
        {
            _hierarchy?.Dispose();
            _hierarchy = null;
            _mapObjects = MapObject.EmptyCollection;

            foreach (var element in _clusterElements)
            {
                element.Dispose();
            }
            _clusterElements.Clear();

            // _leafNodes is typed as leaf nodes, so this reaches the leaf's own Dispose, which
            // detaches the cluster visibility from its map object.
            foreach (var node in _leafNodes ?? _emptyNodes)
            {
                node.Dispose();
            }

            _leafNodes = new PointClusterLeafNode[] { };
            
            _totalNodesCount = 0;
            
            DirtyHierarchy();
        }

        /// <summary>
        /// Coalesces many change events into a single deferred RefreshHierarchy; the flag blocks
        /// further scheduling until the rebuild begins.
        /// </summary>
        private void DirtyHierarchy()
        {
            if (_hierarchyDirty)
                return;

            _hierarchyDirty = true;

            InputHandler.Instance.CallNextFrame(RefreshHierarchy, 20);
        }

        private readonly List<string> _timeLogCache = new List<string>();

        /// <summary>
        /// Clearing the flag first lets events raised during or after the rebuild schedule another
        /// one.
        /// </summary>
        private void RefreshHierarchy()
        {
            _hierarchyDirty = false;

            var totalStopwatch = Stopwatch.StartNew();
            var localStopwatch = Stopwatch.StartNew();
            _timeLogCache.Clear();

            // Only objects not yet wrapped are taken; for example, with 100 known objects and
            // sources now holding 105, five new leaves are built.
            MapObject[] newMapObjects = _loadedClusterSources?.SelectMany(c => c?.AllMapObjects).Except(_mapObjects).ToArray();

            _totalNodesCount += newMapObjects?.Length ?? 0;
            
            // Union skips duplicates, so an object already known is not counted twice.
            _mapObjects = newMapObjects?.Union(_mapObjects) ?? _mapObjects;
            PointClusterLeafNode[] newLeafNodes = newMapObjects?.Select(x => new PointClusterLeafNode(x, _clusterConstructor)).ToArray();
            _timeLogCache.Add($"new nodes: {localStopwatch.ElapsedMilliseconds} ms. new nodes count: {newLeafNodes?.Length ?? 0}");
            localStopwatch.Restart();

            _leafNodes = _leafNodes?.Union(newLeafNodes ?? _emptyNodes) ?? newLeafNodes ?? _emptyNodes;
            _timeLogCache.Add($"all nodes union: {localStopwatch.ElapsedMilliseconds} ms. total nodes count: {_totalNodesCount}");
            localStopwatch.Restart();

            // Old cluster elements are disposed and the list emptied before Create, because
            // building the new tree calls CreateCluster, which adds the fresh elements to this
            // list.
            _hierarchy?.Dispose();
            foreach (var element in _clusterElements)
            {
                element.Dispose();
            }
            _clusterElements.Clear();
            // Every leaf, old and new, goes into the new tree, so parent nodes and clusters are
            // fully recomputed while leaf nodes are kept.
            _hierarchy = GridTree<PointClusterNode>.Create(_leafNodes, _mergeThresholds);
            _timeLogCache.Add($"create hierarchy: {localStopwatch.ElapsedMilliseconds} ms");
            localStopwatch.Restart();

            DirtyVisibility();
            // The new leaves gave their points a cluster visibility, so the point layers draw again.
            OnScatterChanges?.Invoke();

            PlatformSpecificCodeSwitcher.Log($"Clusters RefreshHierarchy: {totalStopwatch.ElapsedMilliseconds} total ms\n{string.Join("\n", _timeLogCache)}", false);
        }

        private int _totalNodesCount;

        /// <summary>
        /// Also adds the element to _clusterElements, which is what lets RefreshHierarchy and
        /// OnMapObjectsRemoved dispose it later.
        /// </summary>
        private ClusterElement CreateCluster(PointClusterNode node)
        {
            // Evaluated each time it is enumerated, so the cluster's item list follows current
            // filter, layer and cluster settings rather than a snapshot.
            Func<IEnumerable<ClusterObjectItem>> objectsFunc = () =>
                node.LeafNodes
                    .Where(IsClusterVisible)
                    .Select(LeafNodeToClusterObjectItem);

            ClusterElement newCluster = new ClusterElement("", 
                node.BoundingBox, 
                objectsFunc, 
                node.ToggleScattered, 
                node.IsScattered);

            _clusterElements.Add(newCluster);
            
            return newCluster;
        }

        private ClusterObjectItem LeafNodeToClusterObjectItem(PointClusterLeafNode node)
        {
            return new ClusterObjectItem(null, node.Name, node.Symbol, node.MapObject, node.BoundingBox, node.TotalChildCount);
        }

        /// <summary>
        /// A leaf counts toward a cluster only if its object passes the filter, is active by layer,
        /// and its layer has clusters turned on.
        /// </summary>
        private static bool IsClusterVisible(PointClusterLeafNode node)
        {
            return node.MapObject.CanGetVisualizerByFilter && node.MapObject.IsActiveByLayer && node.MapObject.Layer.Settings.UseClusters;
        }

        /// <summary>
        /// Schedules a visibility refresh while any enabled sublayer uses clusters; both calls use
        /// the same id.
        /// </summary>
        private void DirtyVisibility()
        {
            bool useClusters = false;
            foreach (MainLayerSettings groups in AppManagers.LayerManager.Instance.GetActiveLayerSettings().LayerSettings)
            {
                foreach (SubLayerSettings subLayerSettings in groups.SubLayerSettings)
                {
                    if (subLayerSettings.IsEnabled && subLayerSettings.UseClusters)
                    {
                        _clustersOnTheMap = true;
                        InputHandler.Instance.CallNextFrameId(nameof(ClusterRenderer) + "_visibility", RefreshVisibleClusters);
                        useClusters = true;
                        break;
                    }
                }

                if(useClusters)
                    break;
            }

            // When clustering was on and no sublayer uses it now, one last refresh is scheduled
            // and the flag cleared; later calls schedule nothing until clustering returns.
            if (!useClusters && _clustersOnTheMap)
            {
                InputHandler.Instance.CallNextFrameId(nameof(ClusterRenderer) + "_visibility", RefreshVisibleClusters);
                _clustersOnTheMap = false;

            }
        }

        /// <summary>
        /// Defers the content-active event to the next frame under its own id, separate from the
        /// visibility refresh.
        /// </summary>
        private void DirtyClusterContentActive()
        {
            InputHandler.Instance.CallNextFrameId(nameof(ClusterRenderer) + "_contentActive", () =>
            {
                OnAnyClusterContentActiveChanged?.Invoke();
            });
        }

        private readonly List<PointClusterNode> _currentVisibleNodes = new List<PointClusterNode>();

        /// <summary>
        /// Static, so it is shared across all renderers; it is refilled on each refresh and only
        /// read during that call.
        /// </summary>
        private static readonly List<PointClusterNode> VisibleNodesCache = new List<PointClusterNode>();

        /// <summary>
        /// Compares the nodes that should be visible now with the last visible set, shows only the
        /// new ones, hides only the dropped ones, and stores the set only when something changed.
        /// </summary>
        private void RefreshVisibleClusters()
        {
            if (_hierarchy == null)
            { 
                return;
            }

            // The parent is toggled before the isActiveAndEnabled check, so it is hidden outside
            // the zoom range even when this component is inactive.
            _clusterParent.gameObject.SetActive(IsInsideZoomRange());

            if (!isActiveAndEnabled)
                return;

            int depth = GetCurrentDepth();
            Rect cameraRect = GetCameraRect();

            if (VisibleNodesCache.Count > 0)
            {
                VisibleNodesCache.Clear();
            }
            
            // A node is kept if its tree depth is at most the current depth, its bounds overlap
            // the view, and it is either a leaf or a cluster with more than one active leaf.
            if (_hierarchy.FilterNodesNoAlloc((node, nodeDepth) => nodeDepth <= depth && node.BoundingBox.Overlaps(cameraRect) && node.HasValidChildCount, true, VisibleNodesCache))
            {
                bool shouldDirty = false;

                // New nodes are shown before old ones are hidden; the matching compares by
                // reference.
                foreach (var vis in VisibleNodesCache)
                {
                    bool foundNode = false;
                    foreach (var cur in _currentVisibleNodes)
                    {
                        if (vis == cur)
                        {
                            foundNode = true;
                            break;
                        }
                    }

                    if (!foundNode)
                    {
                        vis.IsVisible.Value = true;
                        shouldDirty = true;
                    }
                }

                foreach (var cur in _currentVisibleNodes)
                {
                    bool foundNode = false;
                    foreach (var vis in VisibleNodesCache)
                    {
                        if (cur == vis)
                        {
                            foundNode = true;
                            break;
                        }
                    }

                    if (!foundNode)
                    {
                        cur.IsVisible.Value = false;
                        shouldDirty = true;
                    }
                }

                // When nothing changed, the stored list is left as it is.
                if (shouldDirty)
                {
                    _currentVisibleNodes.Clear();
                    _currentVisibleNodes.AddRange(VisibleNodesCache);
                }
            }
        }

        /// <summary>
        /// Returns the index of the first zoom level above the camera zoom, or the array length if
        /// none; for zoom 5.5 the loop stops at 6 and returns 3, zoom 2 gives 0, and zoom 12 gives
        /// 8.
        /// </summary>
        private int GetCurrentDepth()
        {
            int depth;
            for (depth = 0; depth < _zoomLevels.Length; ++depth)
            {
                if (CamMan.MapCamera.CameraZoom < _zoomLevels[depth])
                    break;
            }

            return depth;
        }

        /// <summary>
        /// Clusters only show while the map camera is the active camera and its zoom is in the
        /// visibility range.
        /// </summary>
        private bool IsInsideZoomRange()
        {
            return CamMan.ActiveCamera == CamMan.MapCamera && _visibilityRange.Includes(CamMan.ActiveCamera.CameraZoom);
        }

        /// <summary>
        /// Finds the orthographic view on the world x/z plane; with orthographicSize 5, aspect 2
        /// and the camera at x 100, z 50, the half size is (10, 5) and the rect covers x 90 to 110,
        /// z 45 to 55.
        /// </summary>
        private Rect GetCameraRect()
        {
            Vector2 cameraSize = new Vector2(_camera.aspect, 1) * _camera.orthographicSize;
            Vector3 position = _camera.transform.position;

            return new Rect(new Vector2(position.x, position.z) - cameraSize, cameraSize * 2);
        }

        /// <summary>
        /// Collects the distinct map objects under visible clusters whose world bounds overlap the
        /// given rect; returns null when none match.
        /// </summary>
        public IEnumerable<MapObject> GetLeafMapObject(Rect screenBounds)
        {
            _clusterMapObjects.Clear();

            foreach (var visibleNode in _currentVisibleNodes)
            {
                // "Cluster" is the name parent nodes report, so this picks visible clusters and
                // skips single visible leaves.
                if (visibleNode.Name == "Cluster" && screenBounds.Overlaps(visibleNode.BoundingBox))
                {
                    foreach (var leafNode in visibleNode.LeafNodes)
                    {
                        if (!_clusterMapObjects.Contains(leafNode.MapObject))
                            _clusterMapObjects.Add(leafNode.MapObject);
                    }
                }
            }

            // The list returned is the same instance that the next call to any of these three
            // lookups clears.
            if (_clusterMapObjects.Count <= 0)
            {
                return null;
            }

            return _clusterMapObjects;
        }
        
        /// <summary>
        /// Like GetLeafMapObject, but picks clusters whose center, converted to a geo position,
        /// lies within radius of latLong as measured by GetGeoDistance.
        /// </summary>
        public IEnumerable<MapObject> GetLeafForRadius(Mapbox.Utils.Vector2d latLong, double radius)
        {
            _clusterMapObjects.Clear();

            foreach (var visibleNode in _currentVisibleNodes)
            {
                if (visibleNode.Name == "Cluster")
                {
                    Mapbox.Utils.Vector2d _latlong = AppManagers.MapManager.Instance.WorldToGeoPosition(visibleNode.WorldPosition);
                    if (latLong.GetGeoDistance(_latlong) <= radius)
                    {
                        foreach (var leafNode in visibleNode.LeafNodes)
                        {
                            if (!_clusterMapObjects.Contains(leafNode.MapObject))
                                _clusterMapObjects.Add(leafNode.MapObject);
                        }
                    }
                }
            }

            if (_clusterMapObjects.Count <= 0)
            {
                return null;
            }

            return _clusterMapObjects;
        }
        
        /// <summary>
        /// Like GetLeafForRadius, but picks clusters whose center, as a geo position, lies inside
        /// the lasso polygon.
        /// </summary>
        public IEnumerable<MapObject> GetLeafForLasso(Mapbox.Utils.Vector2d[] latLong)
        {
            _clusterMapObjects.Clear();

            foreach (var visibleNode in _currentVisibleNodes)
            {
                if (visibleNode.Name == "Cluster")
                {
                    Mapbox.Utils.Vector2d _latlong = AppManagers.MapManager.Instance.WorldToGeoPosition(visibleNode.WorldPosition);
                    
                    if (IsPointInPolygon(_latlong, latLong))
                    {
                        foreach (var leafNode in visibleNode.LeafNodes)
                        {
                            if (!_clusterMapObjects.Contains(leafNode.MapObject))
                                _clusterMapObjects.Add(leafNode.MapObject);
                        }
                    }
                }
            }

            if (_clusterMapObjects.Count <= 0)
            {
                return null;
            }

            return _clusterMapObjects;
        }

        /// <summary>
        /// Even-odd ray test: each polygon edge that a horizontal line through the point crosses to
        /// the right of the point flips the result.
        /// </summary>
        public static bool IsPointInPolygon(Mapbox.Utils.Vector2d point, Mapbox.Utils.Vector2d[] polygon)
        {
            int polygonLength = polygon.Length, i = 0;
            bool inside = false;
            if (polygonLength == 0)
                return inside;
            // x, y for tested point.
            double pointX = point.x, pointY = point.y;
            // start / end point for the current polygon segment.
            double startX, startY, endX, endY;
            // Starting with the last vertex as the previous end makes the first edge run from the
            // last vertex to the first, closing the polygon.
            Mapbox.Utils.Vector2d endPoint = polygon[polygonLength - 1];
            endX = endPoint.x;
            endY = endPoint.y;
            while (i < polygonLength)
            {
                startX = endX; startY = endY;
                endPoint = polygon[i++];
                endX = endPoint.x; endY = endPoint.y;
                // The division only runs when the edge's endpoints lie on opposite sides of
                // pointY, so startY never equals endY there; for the square
                // (0,0),(2,0),(2,2),(0,2) and point (1,1), only the edge (2,0)-(2,2) flips, giving
                // true.
                inside ^= (endY > pointY ^ startY > pointY) /* ? pointY inside [startY;endY] segment ? */
                          && /* if so, test if it is left of the segment */
                          ((pointX - endX) < (pointY - endY) * (startX - endX) / (startY - endY));
            }
            return inside;
        }

        /// <summary>
        /// Wraps a single map object and, through a ClusterVisibility, decides whether that object
        /// is drawn on its own.
        /// </summary>
        private class PointClusterLeafNode : PointClusterNode, IDisposable
        {
            private ClusterVisibility _clusterVisibility;
            private static CameraManager _camMan;

            public override string Name => MapObject.Name;

            public override Sprite Symbol => MapObject.Sprite;

            public MapObject MapObject { get; }

            public override bool HasValidChildCount => true;

            private static CameraManager CamMan => _camMan ?? CameraManager.Instance;

            public PointClusterLeafNode(MapObject mapObject, ClusterConstructor clusterConstructor) : base(clusterConstructor)
            {
                WorldPosition = mapObject.BoundingBox.CenterWorld;
                BoundingBox = mapObject.BoundingBox.BoundsWorld;
                TotalChildCount = 1;
                MapObject = mapObject;
                // Leaves start hidden, so in clustered views their objects stay hidden until a
                // refresh picks them.
                IsVisible.Value = false;

                // In Map and Document views the object shows only while its node is visible or
                // scattered; in any other view it always shows.
                _clusterVisibility = new ClusterVisibility(() =>
                {
                    ViewType viewType = CamMan.CurrentViewType;
                    bool clusteredView = viewType == ViewType.Map || viewType == ViewType.Document;
                    return !clusteredView || IsVisible.Value || IsScattered.Value;
                });
                mapObject.SetClusterVisibility(_clusterVisibility);

                // Any change to the view type, this node's visibility or its scatter state
                // re-evaluates the object's visibility.
                foreach (IWatchable watchable in new IWatchable[] { CamMan.CurrentViewType, IsVisible, IsScattered })
                {
                    watchable.OnValueChanged += _clusterVisibility.RefreshVisible;
                }
            }

            public override IEnumerable<PointClusterLeafNode> LeafNodes
            {
                get
                {
                    yield return this;
                }
            }

            /// <summary>
            /// Hides the base Dispose, so it runs only through a leaf-typed reference; through a
            /// PointClusterNode reference the base version runs, which does nothing for a leaf.
            /// </summary>
            public new void Dispose()
            {
                ((IWatchable)CamMan.CurrentViewType).OnValueChanged -= _clusterVisibility.RefreshVisible;
                MapObject.SetClusterVisibility(null);
            }
        }

        /// <summary>
        /// A cluster over child nodes; building one fixes its bounds and child count and creates
        /// its ClusterElement.
        /// </summary>
        private class PointClusterParentNode : PointClusterNode, IDisposable
        {
            private readonly List<PointClusterNode> _childNodes;

            public override string Name => "Cluster";

            public override Sprite Symbol => null;

            /// <summary>
            /// Counts active leaves over the whole subtree on each read; a cluster with only one
            /// active leaf left is not shown.
            /// </summary>
            public override bool HasValidChildCount => ActiveLeafNodes.Count() > 1;

            public ClusterElement ClusterElement { get; set; }

            public PointClusterParentNode(IEnumerable<PointClusterNode> childNodes, ClusterConstructor clusterConstructor) : base(clusterConstructor)
            {
                int totalChildCount = 0;
                _childNodes = new List<PointClusterNode>();
                float xMin = float.PositiveInfinity;
                float xMax = float.NegativeInfinity;
                float yMin = float.PositiveInfinity;
                float yMax = float.NegativeInfinity;

                foreach (PointClusterNode childNode in childNodes)
                {
                    xMin = Mathf.Min(xMin, childNode.BoundingBox.xMin);
                    xMax = Mathf.Max(xMax, childNode.BoundingBox.xMax);
                    yMin = Mathf.Min(yMin, childNode.BoundingBox.yMin);
                    yMax = Mathf.Max(yMax, childNode.BoundingBox.yMax);
                    totalChildCount += childNode.TotalChildCount;
                    _childNodes.Add(childNode);
                }

                // The position is the center of the combined bounds, not the average of the
                // children; children at (0,0,2,2) and (4,1,6,3) give bounds x 0 to 6, y 0 to 3 and
                // position (3, 0, 1.5).
                WorldPosition = new Vector3((xMin + xMax) * 0.5f, 0f, (yMin + yMax) * 0.5f);
                BoundingBox = Rect.MinMaxRect(xMin, yMin, xMax, yMax);
                TotalChildCount = totalChildCount;

                // Called only after bounds and counts are set, because CreateCluster reads
                // BoundingBox and IsScattered, and it sets ClusterElement, which the IsVisible
                // handler below uses.
                clusterConstructor(this, _childNodes);

                IsVisible.OnChanged += isVisible =>
                {
                    ClusterElement.IsVisible = isVisible;
                };
                // Scattering a cluster scatters only its active leaves, which keeps their objects
                // shown in clustered views.
                IsScattered.OnChanged += value =>
                {
                    foreach (PointClusterLeafNode leafNode in ActiveLeafNodes)
                    {
                        leafNode.IsScattered.Value = value;
                    }
                };
            }

            public override IEnumerable<PointClusterLeafNode> LeafNodes => _childNodes.SelectMany(node => node.LeafNodes);

            /// <summary>
            /// Children are disposed through PointClusterNode references, so child clusters are
            /// disposed recursively while leaves are left attached for reuse.
            /// </summary>
            public new void Dispose()
            {
                ClusterElement.Dispose();
                for (int i = 0; i < _childNodes.Count; i++)
                {
                    _childNodes[i].Dispose();
                }
            }
        }

        /// <summary>
        /// Shared base for leaves and clusters: position, bounds, child count, visibility and
        /// scatter watchables, and the merge and parent-building hooks the GridTree calls.
        /// </summary>
        private abstract class PointClusterNode : IClusterNode<PointClusterNode>, IGridTreeNode<PointClusterNode>
        {
            private readonly ClusterConstructor _clusterConstructor;

            /// <summary>
            /// Raised for a scatter change on any node; Init forwards it to OnScatterChanges and
            /// DirtyVisibility.
            /// </summary>
            public static Action OnAnyScatterChanges;

            public abstract string Name { get; }

            public abstract Sprite Symbol { get; }

            public abstract bool HasValidChildCount { get; }

            public abstract IEnumerable<PointClusterLeafNode> LeafNodes { get; }

            public void ToggleScattered()
            {
                IsScattered.Value = !IsScattered.Value;
            }

            public Vector3 WorldPosition { get; set; }

            public Rect BoundingBox { get; protected set; }

            public int TotalChildCount { get; protected set; }

            protected IEnumerable<PointClusterLeafNode> ActiveLeafNodes => LeafNodes.Where(IsClusterVisible);

            /// <summary>
            /// The tree's Y is the world z coordinate, as in GetCameraRect.
            /// </summary>
            public float X => WorldPosition.x;

            public float Y => WorldPosition.z;

            public readonly BoolWatchable IsVisible = new BoolWatchable();

            public BoolWatchable IsScattered { get; } = new BoolWatchable();

            protected PointClusterNode(ClusterConstructor clusterConstructor)
            {
                _clusterConstructor = clusterConstructor;
                BoundingBox = Rect.zero;
                IsScattered.OnChanged += _ =>
                {
                    OnAnyScatterChanges?.Invoke();
                };
            }

            /// <summary>
            /// Compares squared distances to avoid a square root; nodes 3 and 4 apart give 25,
            /// within threshold 8 (64) but not threshold 3 (9).
            /// </summary>
            public bool IsWithinMergeThreshold(PointClusterNode node, float threshold)
            {
                double deltaX = WorldPosition.x - node.WorldPosition.x;
                double deltaZ = WorldPosition.z - node.WorldPosition.z;
                return deltaX * deltaX + deltaZ * deltaZ <= threshold * threshold;
            }

            /// <summary>
            /// The x and y given are not used; the parent's position comes from its children's
            /// bounds.
            /// </summary>
            public PointClusterNode CreateParentNode(IEnumerable<PointClusterNode> childNodes, float x, float y)
            {
                return CreateParentNode(childNodes);
            }

            public PointClusterNode CreateParentNode(IEnumerable<PointClusterNode> nodes)
            {
                return new PointClusterParentNode(nodes, _clusterConstructor);
            }

            /// <summary>
            /// Does something only for cluster nodes; for a leaf referenced as PointClusterNode it
            /// does nothing.
            /// </summary>
            public void Dispose()
            {
                (this as PointClusterParentNode)?.Dispose();
            }
        }

        /// <summary>
        /// Lets the renderer attach a ClusterElement to each parent node at the moment the node is
        /// built.
        /// </summary>
        private delegate void ClusterConstructor(PointClusterParentNode parentNode, IEnumerable<PointClusterNode> childNodes);
    }
}
