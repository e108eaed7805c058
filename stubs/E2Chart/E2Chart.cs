// Stand-in for E2Chart (E2C, chart components for Unity UI), written from this project's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace E2C
{
    /// <summary>
    /// A chart built from chartData and chartOptions. UpdateChart fits automatic axis ranges to
    /// the shown data and rebuilds the chart's objects (a background and, with the legend on, one
    /// legend button per series that toggles it and raises E2ChartEvents.onLegendToggled). Nothing
    /// is drawn.
    /// </summary>
    public class E2Chart : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>Chart kinds. Bar and Plot are the bar chart, Scatter the line (x-y) chart.</summary>
        public enum ChartType
        {
            BarChart = 0,
            LineChart = 1,
            Bar = BarChart,
            Plot = BarChart,
            Scatter = LineChart
        }

        /// <summary>The data.</summary>
        public E2ChartData chartData = new E2ChartData();

        /// <summary>The options.</summary>
        public E2ChartOptions chartOptions = new E2ChartOptions();

        /// <summary>Raised when the pointer enters the chart.</summary>
        public event Action OnHoverEnter;

        /// <summary>Raised when the pointer leaves the chart.</summary>
        public event Action OnHoverExit;

        /// <summary>Fits automatic axis ranges to the data and rebuilds the chart's objects.</summary>
        public void UpdateChart()
        {
            FitAxes();
            Clear();
            var background = NewChild("Background", transform);
            background.AddComponent<Image>();
            if (chartOptions.legend.enable) BuildLegend();
        }

        /// <summary>Removes the chart's objects.</summary>
        public void Clear()
        {
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                var child = transform.GetChild(i).gameObject;
                child.transform.SetParent(null, false);
                Destroy(child);
            }
        }

        /// <inheritdoc />
        public void OnPointerEnter(PointerEventData eventData)
        {
            OnHoverEnter?.Invoke();
        }

        /// <inheritdoc />
        public void OnPointerExit(PointerEventData eventData)
        {
            OnHoverExit?.Invoke();
        }

        private void FitAxes()
        {
            var shown = chartData.series.Where(s => s != null && s.show).ToList();
            var xs = shown.Where(s => s.dataX != null).SelectMany(s => s.dataX).Where(v => !float.IsNaN(v)).ToList();
            Fit(chartOptions.xAxis, xs);
            var ys = shown.Where(s => s.dataY != null).SelectMany(s => s.dataY).Where(v => !float.IsNaN(v)).ToList();
            Fit(chartOptions.yAxis, ys);
        }

        private static void Fit(E2ChartOptions.Axis axis, List<float> values)
        {
            if (!axis.autoAxisRange || values.Count == 0) return;
            float min = values.Min();
            float max = values.Max();
            if (axis.startFromZero)
            {
                min = Mathf.Min(0, min);
                max = Mathf.Max(0, max);
            }
            if (Mathf.Approximately(min, max)) max = min + 1;
            axis.min = min;
            axis.max = max;
        }

        private void BuildLegend()
        {
            var legend = NewChild("Legend", transform);
            var events = GetComponent<E2ChartEvents>();
            for (int i = 0; i < chartData.series.Count; i++)
            {
                int index = i;
                var entry = NewChild("Legend " + chartData.series[i].name, legend.transform);
                entry.AddComponent<Image>();
                var button = entry.AddComponent<Button>();
                button.onClick.AddListener(() =>
                {
                    var series = chartData.series[index];
                    series.show = !series.show;
                    events?.onLegendToggled.Invoke(index, -1, series.show);
                    FitAxes();
                });
            }
        }

        private static GameObject NewChild(string name, Transform parent)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go;
        }
    }

    /// <summary>Two or more charts laid over each other (e.g. a line chart over a bar chart).</summary>
    public class E2ChartCombiner : MonoBehaviour
    {
        /// <summary>The charts.</summary>
        public List<E2Chart> charts = new List<E2Chart>();

        /// <summary>Updates every chart.</summary>
        public void UpdateChart()
        {
            foreach (var chart in charts)
            {
                if (chart != null) chart.UpdateChart();
            }
        }
    }
}
