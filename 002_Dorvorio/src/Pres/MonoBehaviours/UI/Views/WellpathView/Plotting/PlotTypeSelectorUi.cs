/*
 * Provides a three-button toggle that chooses between bar, scatter and pie plots. Init shows only
 * the buttons the caller allows and wires each click to SetPlotType. It then lays out the visible
 * buttons in a row 5 units apart and colours them. SetPlotType stores the choice, gives the
 * selected button the inversed colours and the others the normal ones, and raises OnChanged. Init
 * must run first, because it fills the button map and the icon array, which RefreshActiveButton
 * walks side by side by index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting
{
    public class PlotTypeSelectorUi : MonoBehaviour
    {
        private RectTransform _rectTr;
        public RectTransform RectTr => _rectTr ?? (_rectTr = gameObject.GetComponent<RectTransform>());
        /// <summary>
        /// Keeps the enum's default value until SetPlotType is first called.
        /// </summary>
        public PlotType SelectedPlotType { get; private set; }
        public Action<PlotType> OnChanged;

        [SerializeField] private Button _barPlotButton;
        [SerializeField] private Button _scatterPlotButton;
        [SerializeField] private Button _piePlotButton;

        [Space]
        [SerializeField] private PlotTypeIcon _barPlotIcon;
        [SerializeField] private PlotTypeIcon _scatterPlotIcon;
        [SerializeField] private PlotTypeIcon _piePlotIcon;

        private readonly Dictionary<PlotType, Button> _buttons = new Dictionary<PlotType, Button>();
        private PlotTypeIcon[] _icons;

        /// <summary>
        /// The third flag controls the pie button.
        /// </summary>
        public void Init(bool canBarPlot, bool canScatterPlot, bool canPitPlot)
        {
            _barPlotButton.gameObject.SetActive(canBarPlot);
            _scatterPlotButton.gameObject.SetActive(canScatterPlot);
            _piePlotButton.gameObject.SetActive(canPitPlot);
            _icons = new[] { _barPlotIcon, _scatterPlotIcon, _piePlotIcon };

            // Clearing first keeps Add from throwing on duplicate keys when Init runs again.
            _buttons.Clear();
            _buttons.Add(PlotType.Bar, _barPlotButton);
            _buttons.Add(PlotType.Scatter, _scatterPlotButton);
            _buttons.Add(PlotType.Pie, _piePlotButton);

            foreach (KeyValuePair<PlotType, Button> pair in _buttons)
            {
                // Removing old listeners keeps handlers from stacking over repeated Init calls.
                pair.Value.onClick.RemoveAllListeners();
                pair.Value.onClick.AddListener(() => SetPlotType(pair.Key));
            }
            
            // activeInHierarchy also needs every parent to be active, so none are laid out while
            // this selector is inactive.
            RectTransform[] activeButtons = _buttons.Values.Where(b => b.gameObject.activeInHierarchy).Select(b => b.RectTr()).ToArray();
            foreach (RectTransform txt in activeButtons)
            {
                txt.gameObject.SetActive(false);
                txt.gameObject.SetActive(true);
            }

            UiSetupProvider.SetSimpleHorizontalLayout(5f, activeButtons);

            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        public void SetTheme(IUiStyle style)
        {
            // The style argument is not read here; colours come from the SelectableStyle values
            // that RefreshActiveButton applies.
            RefreshActiveButton();
        }

        private void RefreshActiveButton()
        {
            // The index pairs each button with _icons[i]. This relies on the dictionary yielding
            // Bar, Scatter, Pie in the order they were added, which matches the icon array.
            int i = 0;
            foreach (KeyValuePair<PlotType, Button> pair in _buttons)
            {
                PlotType key = pair.Key;
                Button button = pair.Value;

                button.enabled = false; // refresh
                button.enabled = true; // refresh

                // Each button needs at least two children, and its second child must carry the
                // label Graphic.
                Graphic btnText = button.transform.GetChild(1).GetComponent<Graphic>();
                // Union merges the icon parts and the label without duplicates, so the label is
                // coloured once.
                Graphic[] graphics = _icons[i].GraphicParts.Union(new[] { btnText }).ToArray();
                bool isActiveIcon = key == SelectedPlotType;
                button.SetSelectableColors(isActiveIcon ? SelectableStyle.Inversed : SelectableStyle.Normal, graphics);
                i++;
            }
        }

        /// <summary>
        /// The handler fires even when the same type is picked again.
        /// </summary>
        public void SetPlotType(PlotType plotType)
        {
            SelectedPlotType = plotType;
            RefreshActiveButton();
            OnChanged?.Invoke(plotType);
        }
    }
}
