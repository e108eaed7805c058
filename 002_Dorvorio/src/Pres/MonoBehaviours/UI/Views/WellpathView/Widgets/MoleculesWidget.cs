/*
 * A floating picker for major elements that wraps a MoleculesSelectionInput. It resizes its
 * rounded background and shows or hides a ratios hover button depending on whether selection is
 * single or multiple. AssignTarget binds it to an ISelectionTarget: it clears old handlers and
 * selection, then copies the target's selection type, matching selection and value ratios into the
 * input. After that, every selection change is forwarded back through target.SetSelection.
 * InitWidget runs first and sets up the hover events, default layout and molecule list.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Elements;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ListSelectionInput = Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Widgets {
  public class MoleculesWidget : UiWidget, ISelectionWidget {
    [SerializeField] RoundedRect _bg;
    [SerializeField] Button _ratiosTrigger;
    [SerializeField] MoleculesSelectionInput _selectionInput;
    public MoleculesSelectionInput SelectionInput => _selectionInput;
    public PlotItemType ItemType => PlotItemType.MajorElement;
    public UiWidget Widget => this;


    protected override UiWidget InitWidget() {
      // Hovering the ratios button calls ShowRatios on the input, so the ratios appear without a
      // click.
      _ratiosTrigger.EnsureComponent<EventTrigger>().SetHoverEvents( _selectionInput.ShowRatios );
      
      _bg.CornerBoxRadius = new RoundedRect.BoxRadius( 16, 16, 40, 40 );
      RectTr.sizeDelta = new Vector2(180, 170);
      
      _selectionInput.SetLayout(CuttingsXrfLog.AvailableMolecules);
      SetTheme2(ApplicationSettings.Theme.UiStyle);
      return this;
    }
    
    protected override void SetTheme2(IUiStyle style) {
      _ratiosTrigger.StyleSelectable(style);
      _bg.color = ColorTools.Alpha(style.UiDark,.75f);
      _selectionInput.SetTheme(style);
    }

    /// <summary>
    /// Multiple selection shows the ratios button, uses 16/16/40/40 corners and a 190-high rect.
    /// Single selection hides the button, rounds every corner by 40 and shrinks the height to 165.
    /// The width here is 175 rather than the 180 set in InitWidget.
    /// </summary>
    public void InitSelection(Components.ListSelectionInput.SelectionType selectionType) {
      bool isMultiple = selectionType == Components.ListSelectionInput.SelectionType.Multiple;
      _ratiosTrigger.gameObject.SetActive(isMultiple);
      _bg.CornerBoxRadius = isMultiple ? 
        new RoundedRect.BoxRadius( 16, 16, 40, 40 ) : 
        new RoundedRect.BoxRadius( 40);
      RectTr.sizeDelta = new Vector2(175, isMultiple ? 190 : 165);
      _selectionInput.SetSelectionType(selectionType);
    }
    
    public void SetSelected(MajorElement[] selection) {
      _selectionInput.SetSelected(selection);
    }

    public void ClearSelection() {
      _selectionInput.ClearSelection();
    }

    public void SetValueRatios(Dictionary<IPlotItem, float> values) {
      _selectionInput.SetValueRatios( values );
    }

    public void ClearEvents() {
      _selectionInput.ClearEvents();
    }

    public void AssignTarget( ISelectionTarget target ) {
      SelectionInput.ClearEvents();
      SelectionInput.ClearSelection();

      // With no target the button is hidden and the method returns, which leaves the input emptied
      // and without a change handler.
      _ratiosTrigger.gameObject.SetActive( target != null);
      if (target == null)
        return;
      
      SelectionInput.SetSelectionType(target.SelectionType);
      InitSelection(target.SelectionType);    
      // Only items whose ItemType is MajorElement are passed on, so other plot items in the
      // target's selection are ignored. A null selection passes null through.
      SelectionInput.SetSelected(target.Selection?
        .Where(i => i.ItemType == ItemType)
        .Cast<MajorElement>(), false);
      SetValueRatios(target.GetValueRatios());

      // The handlers are cleared again just before subscribing, so the handler added next is the
      // only one left after the setup calls above.
      SelectionInput.ClearEvents();
      SelectionInput.OnSelectionChanged += data => {
        target.SetSelection(data);
      };
    }
  }
}
