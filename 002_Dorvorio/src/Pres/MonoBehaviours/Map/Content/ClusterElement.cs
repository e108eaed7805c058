using System;
using System.Collections.Generic;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.MonoBehaviours.Map.Content.Clusters;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Dorvorio.Pres.MonoBehaviours.Map.Content
{
    /// <summary>
    /// One cluster of map points: its bounds, its objects and whether it is spread open. While
    /// visible it is drawn by a ClusterVisualizer, made from the prefab under the cluster parent
    /// the first time it shows.
    /// </summary>
    public class ClusterElement : IDisposable
    {
        private static ClusterVisualizer _visualizerPrefab;
        private static Transform _parent;

        private readonly Func<IEnumerable<ClusterObjectItem>> _getObjects;
        private readonly Action _toggleScattered;
        private bool _isVisible;

        /// <summary>Name of the cluster.</summary>
        public string Name { get; }

        /// <summary>Bounds of the clustered points (x, z on the map).</summary>
        public Rect Bounds { get; }

        /// <summary>True while the cluster is spread open into its points.</summary>
        public BoolWatchable IsScattered { get; }

        /// <summary>The visualizer drawing the cluster; null until first shown.</summary>
        public ClusterVisualizer Visualizer { get; private set; }

        /// <summary>
        /// Sets the visualizer prefab and the parent the visualizers are made under.
        /// </summary>
        public static void InitReferences(ClusterVisualizer visualizerPrefab, Transform parent)
        {
            _visualizerPrefab = visualizerPrefab;
            _parent = parent;
        }

        /// <summary>
        /// A cluster over the given bounds; <paramref name="getObjects"/> lists its current
        /// objects, <paramref name="toggleScattered"/> spreads it open or closes it.
        /// </summary>
        public ClusterElement(string name, Rect bounds, Func<IEnumerable<ClusterObjectItem>> getObjects, Action toggleScattered, BoolWatchable isScattered)
        {
            Name = name;
            Bounds = bounds;
            _getObjects = getObjects;
            _toggleScattered = toggleScattered;
            IsScattered = isScattered ?? new BoolWatchable();
        }

        /// <summary>The current objects of the cluster.</summary>
        public IEnumerable<ClusterObjectItem> Objects => _getObjects?.Invoke() ?? Array.Empty<ClusterObjectItem>();

        /// <summary>
        /// Shows or hides the cluster's visualizer, making it when first shown.
        /// </summary>
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                if (value && Visualizer == null && _visualizerPrefab != null)
                {
                    Visualizer = Object.Instantiate(_visualizerPrefab, _parent).Init();
                    Visualizer.SetVisualizer(this, () => Objects);
                }
                if (Visualizer != null)
                {
                    Visualizer.gameObject.SetActive(value);
                }
            }
        }

        /// <summary>Spreads the cluster open or closes it.</summary>
        public void ToggleScattered() => _toggleScattered?.Invoke();

        /// <summary>Destroys the visualizer.</summary>
        public void Dispose()
        {
            if (Visualizer != null)
            {
                Object.Destroy(Visualizer.gameObject);
                Visualizer = null;
            }
        }
    }
}
