using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Map.Content.WellboreHeatmap
{
    /// <summary>
    /// The prefab component that draws a wellbore heatmap on the map. It holds the value per
    /// wellbore id and the colour of the item shown; it is active only while a heatmap is shown.
    /// </summary>
    public class WellboreHeatmapVisualizer : MonoBehaviour
    {
        private readonly Dictionary<Guid, float> _values = new Dictionary<Guid, float>();

        /// <summary>The value of each wellbore, by its content id.</summary>
        public IReadOnlyDictionary<Guid, float> Values => _values;

        /// <summary>The colour of the item the values are of.</summary>
        public Color Color { get; private set; }

        public bool IsShown => gameObject.activeSelf;

        /// <summary>Takes a copy of the values and shows them.</summary>
        public void Show(IReadOnlyDictionary<Guid, float> values, Color color)
        {
            _values.Clear();
            foreach (var pair in values)
            {
                _values.Add(pair.Key, pair.Value);
            }

            Color = color;
            gameObject.SetActive(true);
        }

        /// <summary>Drops the values and hides the heatmap.</summary>
        public void Hide()
        {
            _values.Clear();
            gameObject.SetActive(false);
        }
    }
}
