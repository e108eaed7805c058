/*
 * Hosts the PorPerm selection input as a single-choice dockable widget, sized and themed in
 * InitWidget. AssignTarget links it to one selection target: it resets the input, preloads the
 * target's PorPerm items and forwards later changes to that target.
 */
using System.Linq;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.MapObjects.WellboreData;
using Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Widgets.PorPerm
{
    public class PorPermWidget : UiWidget, ISelectionWidget
    {
        public PorPermSelectionInput SelectionInput => _selectionInput;
        public PlotItemType ItemType => PlotItemType.PorPerm;
        public UiWidget Widget => this;

        [SerializeField] private Graphic _bg;
        [SerializeField] private PorPermSelectionInput _selectionInput;

        protected override UiWidget InitWidget()
        {
            _selectionInput.SetSelectionType(SelectionType.Single);
            // The input fills the widget with a 10-unit inset.
            _selectionInput.RectTr.Stretch();
            _selectionInput.RectTr.SetOffset(10f);
            // Width is fixed at 160; the zero height leaves the vertical size to the anchors.
            RectTr.sizeDelta = new Vector2(160f, 0f);
            SetTheme2(Startup.ApplicationSettings.Theme.UiStyle);
            return this;
        }

        protected override void SetTheme2(IUiStyle style)
        {
            _bg.color = style.WidgetBackgroundColor;
            _selectionInput.SetTheme(style);
        }

        //When user gets assigned we need to update content and
        //update the message back to user when input changes after this
        public void AssignTarget(ISelectionTarget target)
        {
            _selectionInput.ClearEvents();
            // Events are cleared first, so clearing the selection is not reported to the old
            // target.
            _selectionInput.ClearSelection();

            if (target != null)
            {
                // Filters with this widget's own ItemType, so only PorPerm items are passed on.
                _selectionInput.SetSelected(
                    target.Selection?.Where(i => i.ItemType == ItemType).Cast<PorPermElement>(), false);
                // Cleared again after preloading, so the handler below is the only subscriber.
                _selectionInput.ClearEvents();
                _selectionInput.OnSelectionChanged += data => { target.SetSelection(data); };
            }
        }
    }
}
