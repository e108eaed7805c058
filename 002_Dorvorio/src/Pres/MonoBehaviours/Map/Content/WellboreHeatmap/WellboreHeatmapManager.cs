using System;
using System.Collections.Generic;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Dorvorio.Pres.MonoBehaviours.Map.Content.WellboreHeatmap
{
    /// <summary>
    /// Owns the one wellbore heatmap on the map: Init creates its visualizer from the UI
    /// container's prefab (hidden), InitHeatmap shows a value per wellbore for one plot item, and
    /// Clear hides it again.
    /// </summary>
    public static class WellboreHeatmapManager
    {
        private static WellboreHeatmapVisualizer _visualizer;

        /// <summary>The item whose values are shown, or null when no heatmap is shown.</summary>
        public static IPlotItem Item { get; private set; }

        public static void Init()
        {
            if (_visualizer) return;
            _visualizer = Object.Instantiate(UiManager.Instance.UiContainer.WellboreHeatmapVisualizerPrefab);
            _visualizer.name = "WellboreHeatmap";
            _visualizer.Hide();
        }

        public static void InitHeatmap(Dictionary<Guid, float> values, IPlotItem item)
        {
            Init();
            Item = item;
            _visualizer.Show(values, item.Color);
        }

        public static void Clear()
        {
            Item = null;
            if (_visualizer) _visualizer.Hide();
        }
    }
}
