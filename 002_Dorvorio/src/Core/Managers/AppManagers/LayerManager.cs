using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Models.DataSourceLayer;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Startup;
using UnityEngine;

namespace Dorvorio.Core.Managers.AppManagers
{
    /// <summary>
    /// Registry of the map layers. Every MainLayer and SubLayer registers here from its
    /// constructor; each gets a transform under the content root (sub-layers under their main
    /// layer's), which its visualizers and tools are parented to. Main layers are kept in draw
    /// order: the first is drawn on top.
    /// </summary>
    public class LayerManager : Singleton<LayerManager>
    {
        /// <summary>Height between two main layers on the map, so upper layers draw over lower.</summary>
        private const float LayerHeightStep = 0.01f;

        /// <summary>Raised when a main or sub-layer is added or removed.</summary>
        public static Action OnLayersCollectionUpdated;

        /// <summary>Main layers in draw order, the first on top.</summary>
        public RearrangableList<MainLayer> OrderedMainLayers { get; } = new RearrangableList<MainLayer>();

        public IEnumerable<SubLayer> SubLayers => _subLayers;
        private readonly List<SubLayer> _subLayers = new List<SubLayer>();

        public Dictionary<MainLayer, Transform> MainLayerTransforms { get; } = new Dictionary<MainLayer, Transform>();
        public Dictionary<SubLayer, Transform> SubLayerTransforms { get; } = new Dictionary<SubLayer, Transform>();

        /// <summary>Standard settings by data type, for layers with no saved settings.</summary>
        public DefaultMapLayerSettings DefaultLayerSettings { get; } = new DefaultMapLayerSettings();

        private Transform _root;

        public LayerManager()
        {
            OrderedMainLayers.OnOrderChanged += RefreshLayerOrder;
            // The map view's layer heights come back when the view returns to the map.
            CameraManager.OnInitialized(() => CameraManager.Instance.CurrentViewType.OnChanged += _ => RefreshLayerOrder());
        }

        /// <summary>
        /// The layers' root, made on first use under the content root (the content manager may
        /// still be under construction when the manager itself is made).
        /// </summary>
        private Transform Root
        {
            get
            {
                if (_root == null)
                {
                    var go = new GameObject("Layers");
                    go.transform.SetParent(ContentManager.Instance.ContentRoot.transform, false);
                    _root = go.transform;
                }

                return _root;
            }
        }

        public void RegisterLayer(MainLayer layer)
        {
            if (MainLayerTransforms.ContainsKey(layer))
                return;

            var go = new GameObject(layer.Name);
            go.transform.SetParent(Root, false);
            MainLayerTransforms[layer] = go.transform;

            // Layers go in by their saved order index; equal indexes keep arrival order.
            var index = 0;
            while (index < OrderedMainLayers.Count && OrderedMainLayers[index].Settings.OrderIndex <= layer.Settings.OrderIndex)
                index++;
            OrderedMainLayers.Add(layer, index);
            RefreshLayerOrder();

            layer.Settings.WatchableIsEnabled.OnChanged += enabled =>
            {
                if (go) go.SetActive(enabled);
            };
            go.SetActive(layer.Settings.IsEnabled);

            layer.OnDeleting += () => UnregisterLayer(layer);
            OnLayersCollectionUpdated?.Invoke();
        }

        public void RegisterSubLayer(SubLayer layer)
        {
            if (SubLayerTransforms.ContainsKey(layer))
                return;

            var parent = MainLayerTransforms.TryGetValue(layer.Parent, out var parentTransform) ? parentTransform : Root;
            var go = new GameObject(layer.Name);
            go.transform.SetParent(parent, false);
            SubLayerTransforms[layer] = go.transform;
            _subLayers.Add(layer);

            layer.IsVisible.OnChanged += visible =>
            {
                if (go) go.SetActive(visible);
            };
            go.SetActive(layer.IsVisible);

            layer.OnDeleting += () => UnregisterSubLayer(layer);
            OnLayersCollectionUpdated?.Invoke();
        }

        private void UnregisterLayer(MainLayer layer)
        {
            OrderedMainLayers.Remove(layer);
            if (MainLayerTransforms.TryGetValue(layer, out var tr))
            {
                MainLayerTransforms.Remove(layer);
                if (tr) UnityEngine.Object.Destroy(tr.gameObject);
            }

            RefreshLayerOrder();
            OnLayersCollectionUpdated?.Invoke();
        }

        private void UnregisterSubLayer(SubLayer layer)
        {
            _subLayers.Remove(layer);
            if (SubLayerTransforms.TryGetValue(layer, out var tr))
            {
                SubLayerTransforms.Remove(layer);
                if (tr) UnityEngine.Object.Destroy(tr.gameObject);
            }

            OnLayersCollectionUpdated?.Invoke();
        }

        /// <summary>
        /// Writes the list order into the settings and lifts each main layer above the next one,
        /// in the map view only.
        /// </summary>
        private void RefreshLayerOrder()
        {
            var count = OrderedMainLayers.Count;
            var inMapView = !CameraManager.IsInitialized || CameraManager.Instance.CurrentViewType.Value == ViewType.Map;
            for (var i = 0; i < count; i++)
            {
                var layer = OrderedMainLayers[i];
                layer.Settings.OrderIndex = i;
                if (MainLayerTransforms.TryGetValue(layer, out var tr) && tr)
                {
                    tr.SetSiblingIndex(i);
                    tr.localPosition = inMapView ? new Vector3(0f, (count - i) * LayerHeightStep, 0f) : Vector3.zero;
                }
            }
        }

        public void RenameRootObject(MainLayer layer, string newName)
        {
            if (MainLayerTransforms.TryGetValue(layer, out var tr) && tr)
                tr.gameObject.name = newName;
        }

        /// <summary>
        /// Deletes the data sub-layer behind a map sub-layer, with its objects, through the data
        /// manager. Nothing happens when the layer has no data behind it (e.g. a tools layer).
        /// </summary>
        public void DeleteSubLayerWithCancellation(SubLayer layer)
        {
            var dataLayer = ContentManager.Instance.ContentFactory.GetSubLayerById(layer.ContentId);
            var dataSource = dataLayer?.Parent ?? layer.Parent.Content?.GetDataSource();
            if (dataLayer == null || dataSource == null)
            {
                Debug.LogWarning($"LayerManager: no data layer behind {layer.Name}, nothing deleted.");
                return;
            }

            Singleton<DataManager>.Instance.DeleteSubLayerAndObjects(dataSource, dataLayer,
                () => Debug.Log($"Deleted layer {layer.Name} from {dataSource.Name}"));
        }

        /// <summary>
        /// The current settings of every main layer, in draw order, e.g. to keep with a slide.
        /// </summary>
        public LayerStates GetActiveLayerSettings()
        {
            return new LayerStates
            {
                LayerSettings = OrderedMainLayers.Select(l => new MainLayerSettings(l.Settings)).ToArray()
            };
        }

        /// <summary>
        /// Applies stored layer settings over frames, one main layer a frame: main layers are
        /// matched by content id and their order follows the stored order indexes. The old form
        /// (sub-layer settings by id) is applied to the matching sub-layers.
        /// </summary>
        public IEnumerator SetLayerSettings(LayerStates states)
        {
            if (states == null || !states.HasSettings)
                yield break;

            if (states.HasOldSettings)
            {
                foreach (var subLayer in _subLayers.ToArray())
                {
                    if (states.OldSettings.TryGetValue(subLayer.ContentId, out var settings))
                        subLayer.Settings.ChangeTo(settings);
                }

                yield break;
            }

            SubLayer.SetAnyLayerChangeActionPaused(true);
            try
            {
                foreach (var settings in states.LayerSettings.Where(s => s != null))
                {
                    var layer = OrderedMainLayers.FirstOrDefault(l => l.Settings.ContentId.Equals(settings.ContentId));
                    if (layer == null)
                        continue;
                    layer.Settings.ChangeTo(settings);
                    yield return null;
                }

                var ordered = OrderedMainLayers.OrderBy(l => l.Settings.OrderIndex).ToArray();
                for (var i = 0; i < ordered.Length; i++)
                {
                    var from = OrderedMainLayers.IndexOf(ordered[i]);
                    if (from != i)
                        OrderedMainLayers.MoveItem(from, i);
                }
            }
            finally
            {
                SubLayer.SetAnyLayerChangeActionPaused(false);
            }
        }
    }
}
