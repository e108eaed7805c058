/*
 * Shows a legend for the current plot selection: an optional parameter badge and one ColoredLabel
 * per selected item, or "Nothing selected" when the selection is empty. BaseInit must run before
 * Init, since Init takes labels from the pool that BaseInit stores. Init returns the previous
 * labels, fills the flex layout in selection order, then rebuilds the layout now and again on the
 * next frame. SetTheme relies on the styling flag Init recorded.
 */
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.PeriodicTableUtils;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting
{
    public class PlotInputLegendUi : MonoBehaviour
    {
        public const string NoSelectionString = "Nothing selected";
        private readonly System.Collections.Generic.List<ColoredLabel> _activeLabels = new System.Collections.Generic.List<ColoredLabel>();

        private RectTransform _rectTr;
        [SerializeField] private TMP_Text _noSelectionText;
        [SerializeField] private FlexVerticalLayout _selectedLayout;
        [SerializeField] private Image _parameterBg;
        [SerializeField] private TMP_Text _parameterText;
        public RectTransform RectTr => _rectTr ?? (_rectTr = gameObject.GetComponent<RectTransform>());

        /// <summary>
        /// Static, so all legends share it, and whichever instance last ran BaseInit sets it.
        /// </summary>
        private static Pool<ColoredLabel> _pool;

        private bool _baseInited;
        /// <summary>
        /// Runs once per instance; later calls return without replacing the pool.
        /// </summary>
        public PlotInputLegendUi BaseInit(Core.Utils.Pool<ColoredLabel> itemPool)
        {
            if (_baseInited) return this;
            _baseInited = true;

            _pool = itemPool;

            return this;
        }

        public void Init(IPlotItem[] selection, ParameterData parameter)
        {
            _noSelectionText.text = NoSelectionString;
            
            _parameterBg.gameObject.SetActive(parameter.HasParameter);
            _parameterText.text = parameter.ParameterText;
            // Records whether the badge follows the theme. When it does not, the explicit colors
            // are applied here and SetTheme leaves them alone.
            _styleParameterIndicator = parameter.StyleParameterIndicator;
            if (!parameter.StyleParameterIndicator)
            {
                _parameterBg.color = parameter.ParameterColor;
                _parameterText.color = parameter.ParameterTextColor;
            }

            // Labels from the previous Init go back to the pool before new ones are taken, so
            // repeated calls don't stack labels.
            _activeLabels.ReturnToPoolAndClear(_pool);

            bool hasSelection = selection.HasContent();
            _selectedLayout.gameObject.SetActive(hasSelection);
            _noSelectionText.gameObject.SetActive(!hasSelection);

            if (hasSelection)
            {
                var rt = new RectTransform[selection.Length];
                for (var i = 0; i < selection.Length; i++)
                {
                    var item = _pool.Get();
                    item.Init(selection[i], false);

                    _activeLabels.Add(item);

                    // Every selection label is given a fixed height of 15.
                    item.Height = 15;

                    item.transform.SetParent(_selectedLayout.transform);
                    item.transform.SetAsLastSibling();
                    item.gameObject.SetActive(true);

                    // Collects the RectTransforms in selection order so SetChildren lays them out
                    // in that order.
                    rt[i] = item.RectTr();
                }

                _selectedLayout.SetChildren(rt);
            }
            else
            {
                // With nothing selected the layout gets no children and a delta height of 20.
                _selectedLayout.SetChildren(null, false);
                _selectedLayout.RectTr.SetDeltaHeight(20);
            }

            // The layout is rebuilt immediately and once more on the next frame through
            // InputHandler, so the sizes are computed again after the new labels have been
            // processed.
            LayoutRebuilder.ForceRebuildLayoutImmediate(RectTr);
            InputHandler.Instance.CallNextFrame(() => { LayoutRebuilder.ForceRebuildLayoutImmediate(RectTr); });
        }

        private bool _styleParameterIndicator;

        public void SetTheme(IUiStyle style)
        {
            _noSelectionText.StyleTextKeepSize();
            if (_styleParameterIndicator)
            {
                _parameterBg.color = style.UiDark;
                _parameterText.StyleTextKeepSize();
            }
            foreach (var p in _activeLabels)
            {
                p.SetTheme(style);
            }
        }
    }

    /// <summary>
    /// ParameterData.None is the default struct: null text, so HasParameter is false and the badge
    /// is hidden, and StyleParameterIndicator is false.
    /// </summary>
    public struct ParameterData
    {
        public string ParameterText;
        public Color ParameterColor;
        public Color ParameterTextColor;
        public bool StyleParameterIndicator;

        /// <summary>
        /// False for null, empty or whitespace-only text, which hides the badge.
        /// </summary>
        public bool HasParameter => !ParameterText.IsNullOrWhitespace();
        public static ParameterData None => new ParameterData();
    }
}
