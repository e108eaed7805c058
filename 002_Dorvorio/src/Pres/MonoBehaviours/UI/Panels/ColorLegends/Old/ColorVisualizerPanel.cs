/*
 * A UI panel with a background image, a color grid, a section dropdown and an item prefab. Its
 * helpers load the colors of the section selected in the dropdown and empty the grid.
 */
using System;
using System.Collections.Generic;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models;
using Dorvorio.Shared.Models.Internal.Colors;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.ColorLegends.Old
{
    public class ColorVisualizerPanel : UiPanel
    {
        [SerializeField] Image _bgImage;
        [SerializeField] GridLayoutGroup _grid;
        [SerializeField] Dropdown _dropdown;
        [SerializeField] ColorLegendItem _gridItemButton;

        Dictionary<string, Color> _currentColors;
        public Action<Color> OnAssignColor;

        public override UiManager.UiSectionRef SectionRef { get; }
        protected override string InitialPanelName { get; }

        public void InitColorVisualizer()
        {
        }

        /// <summary>
        /// Reads the selected option's text as a color section name. It replaces _currentColors
        /// with a new dictionary, converting each entry of that section to a Unity color.
        /// </summary>
        void GetColorsFromSection(Dropdown dropdown)
        {
            var sectionName = dropdown.options[dropdown.value].text;
            var namedRGBPairs = ColorManager.Instance.GetSectionColorsDictionary(sectionName);
            _currentColors = new Dictionary<string, Color>();
            foreach (var n in namedRGBPairs)
            {
                _currentColors.Add(n.Key, n.Value.ToUnityColor());
            }
        }

        void ClearGrid()
        {
            // Destroys every child of the grid; Unity applies Destroy at the end of the frame, so
            // the children stay until then.
            foreach (Transform obj in _grid.transform) Destroy(obj.gameObject);
        }
    }
}
