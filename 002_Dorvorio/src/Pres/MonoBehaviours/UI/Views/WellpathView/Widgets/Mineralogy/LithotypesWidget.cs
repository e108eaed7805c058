/*
 * Hosts the lithotype selection input as a dockable widget and links it to one selection target at
 * a time. AssignTarget resets the input and picks single selection for gamma-by-lithotype sources,
 * multiple otherwise. It then preloads the target's lithotype items and forwards every later
 * selection change back to the target.
 */
using System.Linq;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Mineralogy;
using Dorvorio.Pres.Theme;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Widgets.Mineralogy
{
    public class LithotypesWidget : UiWidget, ISelectionWidget
    {
        public PlotItemType ItemType => PlotItemType.Lithotype;
        public UiWidget Widget => this;
        
        [SerializeField] private LithotypeSelectionInput _selectionInput;
        [SerializeField] private Image _bg;
        
        protected override UiWidget InitWidget()
        {
            // Multiple selection stays the default until a target sets the type.
            _selectionInput.SetSelectionType(SelectionType.Multiple);
            SetTheme2(Startup.ApplicationSettings.Theme.UiStyle);
            return this;
        }

        protected override void SetTheme2(IUiStyle style)
        {
            _selectionInput.SetTheme(style);
            _bg.color = style.WidgetBackgroundColor;
        }
        
        public void AssignTarget(ISelectionTarget target)
        {
            // Events are cleared before the selection, so the previous target is not told about
            // the reset.
            _selectionInput.ClearEvents();
            _selectionInput.ClearSelection();
            
            if (target != null)
            {
                _selectionInput.SetSelectionType(target.Source.InputType == PlotInputType.GammaByLithotype
                    ? SelectionType.Single
                    : SelectionType.Multiple);
                    
                // Only lithotype items from the target's selection are passed on; a null selection
                // passes null through the ?. operator.
                _selectionInput.SetSelected(
                    target.Selection?.Where(i => i.ItemType == PlotItemType.Lithotype).Cast<Lithotype>(), false);
                // Cleared again after preloading, so only the handler below remains subscribed.
                _selectionInput.ClearEvents();
                _selectionInput.OnSelectionChanged += lithotypes => { target.SetSelection(lithotypes); };
            }
        }
    }
}
