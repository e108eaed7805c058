/*
 * Hosts the element-ratio selection grid and links it to a selection target. InitWidget lays out
 * the predefined ratios with GetDisplayName, which reads the current target's name overrides at
 * each call, or the item's own name when no target is set. AssignTarget clears handlers and
 * selection, then for a non-null target forces single selection, preselects the target's ratio
 * items, and sends later selection changes back to the target.
 */
using System;
using System.Linq;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Elements;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Widgets
{
    public class ElementRatioWidget : UiWidget, ISelectionWidget
    {
        [SerializeField] private Image _bg;

        [SerializeField]
        private ElementRatioSelectionInput _selectionInput;

        public ElementRatioSelectionInput SelectionInput => _selectionInput;

        [SerializeField] private TMP_Text[] _text;

        public PlotItemType ItemType => PlotItemType.RatioElement;

        public UiWidget Widget => this;

        protected override UiWidget InitWidget()
        {
            _selectionInput.SetLayout(ElementRatios.PreDefinedRatios, GetDisplayName);
            SetTheme2(ApplicationSettings.Theme.UiStyle);
            return this;
        }

        protected override void SetTheme2(IUiStyle style)
        {
            _bg.color = style.WidgetBackgroundColor;
            SelectionInput.SetTheme(style);
            ComponentStyling.StyleTextKeepSize(_text);
        }

        public void AssignTarget(ISelectionTarget target)
        {
            // Handlers are cleared before the preselection, so setting the new selection does not
            // reach an earlier target.
            SelectionInput.ClearEvents();
            SelectionInput.ClearSelection();

            if (target != null)
            {
                SelectionInput.SetSelectionType(SelectionType.Single);

                SelectionInput.SetSelected(
                    target.Selection?.Where(i => i.ItemType == ItemType).Cast<ElementRatio>(),
                    movePanel: false);

                // Cleared again so that exactly one handler, for this target, remains.
                SelectionInput.ClearEvents();
                SelectionInput.OnSelectionChanged += data => target.SetSelection(data.ToArray());
                // Hover text built from now on uses this target's overrides, because the layout
                // holds GetDisplayName, which reads this field on each call.
                _getDisplayName = i => target.Data.OverrideName(target.Source, i);
            }
            else
            {
                _getDisplayName = null;
            }
        }

        private Func<IPlotItem, string> _getDisplayName;

        private string GetDisplayName(IPlotItem item)
        {
            return _getDisplayName == null
                ? item.Name
                : _getDisplayName(item);
        }
    }
}
