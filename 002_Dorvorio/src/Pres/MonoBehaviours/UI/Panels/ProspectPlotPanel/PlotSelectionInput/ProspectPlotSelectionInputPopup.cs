/*
 * Popup wrapping a ProspectPlotSelectionInput and passing new properties and the theme through to
 * it.
 */
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Shared.Models.NOD.Prospect;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.ProspectPlotPanel.PlotSelectionInput
{
    public class ProspectPlotSelectionInputPopup : PopupPanel
    {
        [SerializeField] private ProspectPlotSelectionInput _selectionInput;

        public ProspectPlotSelectionInput SelectionInput
        {
            get { return _selectionInput; }
        }

        public void SetLayout(PlottableProspectAttributeValue[] properties)
        {
            _selectionInput.SetLayout(properties);
            // The popup's own layout is rebuilt right after the inner one, so the popup sizes
            // itself to the new rows in the same frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(RectTr);
        }

        protected override void SetTheme2(IUiStyle style)
        {
            _selectionInput.SetTheme(style);
        }
    }
}
