/*
 * Shows a plot's legend: an optional selection legend of plotted items, a unit label, an optional
 * from/to scale and a locked-scale indicator. BaseInit passes the shared label pool to the
 * selection legend and applies the application theme once. After that, callers drive the legend
 * through its properties and SetSelection. ShowSelectionLegend and SetSelection together decide
 * whether the unit label sits in the legend root or over the selection legend.
 */
using Dorvorio.Pres.Utils;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.PeriodicTableUtils;
using Dorvorio.Pres.Theme;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting
{
    public class GraphLegendUi : MonoBehaviour
    {
        RectTransform _rectTr;
        /// <summary>
        /// Cached lazily; it is fetched again whenever the cached reference tests false under
        /// Unity's object comparison.
        /// </summary>
        public RectTransform RectTr => _rectTr ? _rectTr : _rectTr = gameObject.GetComponent<RectTransform>();

        [SerializeField] private PlotInputLegendUi _legendUi;
        [SerializeField] private TMP_Text _unitLabel;
        [SerializeField] private Image _lockedIndicator;
        [SerializeField] private RectTransform _scaleContainer;
        [SerializeField] private TMP_Text _scaleFromLabel;
        [SerializeField] private TMP_Text _scaleToLabel;
        
        [SerializeField] private Image _border;
        
        [SerializeField, Space] private TMP_Text[] _text;
        
        private bool _baseInited;
        
        private bool _showSelectionLegend;
        private UnitType _unit;
       
        public GraphLegendUi BaseInit(Pool<ColoredLabel> selectionUiPool)
        {
            // Returns this so the call can be chained right after instantiation.
            if (_baseInited) return this;
            _baseInited = true;
            
            _legendUi.BaseInit(selectionUiPool);
            
            // Styling comes from the application-wide theme at first init; SetTheme can restyle
            // later.
            SetTheme(ApplicationSettings.Theme.UiStyle);

            return this;
        }

        public void SetSelection(bool showLegend, IPlotItem[] selection)
        {
            // While ShowSelectionLegend is off, a new selection changes nothing and the legend
            // stays hidden.
            if (!ShowSelectionLegend) return;
            var show = selection.HasContent();
            // The legend is rebuilt only when there are selected items and showLegend is true;
            // otherwise it is just hidden.
            if (show && showLegend)
            {
                _legendUi.Init(selection, ParameterData.None);
            }
            _legendUi.gameObject.SetActive(show && showLegend);

            // With more than two selected items the unit label moves out to the legend root; with
            // two or fewer it overlays the selection legend while that legend is shown.
            if (!(show && showLegend) || selection.Length > 2)
            {
                SetUnitLabelParent(RectTr);
            }
            else
            {
                SetUnitLabelParent(_legendUi.RectTr);
            }
        }

        /// <summary>
        /// Moves the unit label between the root and the selection legend and changes its layout
        /// behaviour to match.
        /// </summary>
        private void SetUnitLabelParent(RectTransform parent)
        {
            _unitLabel.rectTransform.SetParent(parent);
            if (parent == RectTr)
            {
                // As child 1 of the root, the label takes part in the root's layout, which is
                // rebuilt at once so sizes update in the same frame.
                _unitLabel.rectTransform.SetSiblingIndex(1);
                _unitLabel.GetComponent<LayoutElement>().ignoreLayout = false;
                LayoutRebuilder.ForceRebuildLayoutImmediate(RectTr);
            }
            else
            {
                // Inside the selection legend, the label ignores layout and stretches over the
                // legend's rect.
                _unitLabel.GetComponent<LayoutElement>().ignoreLayout = true;
                _unitLabel.rectTransform.Stretch();
            }
        }

        public bool ShowSelectionLegend
        {
            get => _showSelectionLegend;
            set
            {
                _showSelectionLegend = value;
                _legendUi.gameObject.SetActive(value);
                // Turning the selection legend off also moves the unit label back to the root.
                if (!_showSelectionLegend) SetUnitLabelParent(RectTr);
            }
        }

        public UnitType Unit
        {
            get => _unit;
            set
            {
                _unit = value;
                // The label shows the unit's symbol from PlotUtility.
                _unitLabel.text = PlotUtility.Symbol(value);
            }
        }

        /// <summary>
        /// ScaleFrom and ScaleTo are write-only and just set the scale end labels.
        /// </summary>
        public string ScaleFrom
        {
            set => _scaleFromLabel.text = value;
        }

        public string ScaleTo
        {
            set => _scaleToLabel.text = value;
        }

        /// <summary>
        /// Reads and sets the scale container's own active flag.
        /// </summary>
        public bool HasScale
        {
            get => _scaleContainer.gameObject.activeSelf;
            set => _scaleContainer.gameObject.SetActive(value);
        }

        public bool HasLockedScale
        {
            get => _lockedIndicator.gameObject.activeSelf;
            set
            {
                _lockedIndicator.gameObject.SetActive(value);
                // While the locked indicator shows, the unit label gets a right margin of 14;
                // otherwise the margin is 0.
                _unitLabel.margin = new Vector4(0, 0, value ? 14 : 0, 0);
            }
        }

        public void SetTheme(IUiStyle style)
        {
            _legendUi.SetTheme(style);
            
            _text.StyleText(TextType.Regular);
            _unitLabel.StyleText(TextType.Regular);
            _scaleFromLabel.StyleText(TextType.Regular);
            _scaleToLabel.StyleText(TextType.Regular);
            
            // The border takes the style's dark UI colour.
            _border.color = style.UiDark;
        }
    }
}
