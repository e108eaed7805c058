/*
 * Hosts the periodic-table selection input, with a toggle that switches the widget between
 * minimized and maximized sizes. InitWidget stretches the input to the widget with an offset of
 * 10, starts minimized, then hooks the toggle. AssignTarget clears handlers and selection, then
 * for a non-null target takes the target's selection type, preselects its trace elements, forwards
 * later changes back to the target and refreshes the visuals.
 */
using System.Linq;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.PeriodicTableUtils;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Widgets
{
    public class PeriodicTableWidget : UiWidget, ISelectionWidget
    {
        [SerializeField] private Toggle _sizeToggle;
        [SerializeField] private Graphic _bg;
        [SerializeField] private PeriodicTableSelectionInput _selectionSelectionInput;

        public PeriodicTableSelectionInput SelectionSelectionInput => _selectionSelectionInput;

        public PlotItemType ItemType => PlotItemType.TraceElement;

        public UiWidget Widget => this;

        protected override UiWidget InitWidget()
        {
            _selectionSelectionInput.RectTr.Stretch();
            _selectionSelectionInput.RectTr.SetOffset(10);
            // The initial size is set directly before the listener is attached, so it does not
            // depend on a toggle event.
            SetEnlarged(false);
            _sizeToggle.onValueChanged.AddListener(SetEnlarged);
            SetTheme2(ApplicationSettings.Theme.UiStyle);
            return this;
        }

        protected override void SetTheme2(IUiStyle style)
        {
            _sizeToggle.StyleIconToggle(style, false, false, false);
            _bg.color = style.UiDark.Alpha(0.75f);
            SelectionSelectionInput.SetTheme(style);
        }

        public void SetEnlarged(bool large)
        {
            Resize(large
                    ? PeriodicTableSelectionInput.MaximizedSize
                    : PeriodicTableSelectionInput.MinimizedSize,
                Vector2.one);
            // The input is told the new size mode after the widget is resized.
            SelectionSelectionInput.OnSetEnlarged(large);
        }

        public void AssignTarget(ISelectionTarget target)
        {
            SelectionSelectionInput.ClearEvents();
            SelectionSelectionInput.ClearSelection();

            if (target != null)
            {
                // Unlike the ratio widget, the selection mode comes from the target.
                SelectionSelectionInput.SetSelectionType(target.SelectionType);

                SelectionSelectionInput.SetSelected(
                    target.Selection?.Where(i => i.ItemType == ItemType).Cast<TraceElement>(),
                    movePanel: false);

                SelectionSelectionInput.ClearEvents();
                SelectionSelectionInput.OnSelectionChanged += data => target.SetSelection(data);
                // Visuals are refreshed after the preselection so that selected elements are drawn
                // as selected.
                SelectionSelectionInput.RefreshSelectedVisuals();
            }
        }
    }
}
