/*
 * Lays out a popup that holds one periodic table selection input. InitPopup sizes the popup from
 * the table's largest size plus padding, fits the table inside it and colours the elements by the
 * Element palette, and SetTheme2 passes the theme on to the table.
 */
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility.PeriodicTableUtils
{
public class PeriodicTablePopup : PopupPanel
{
    [Header("Periodic Table")]
    [SerializeField] private PeriodicTableSelectionInput _periodicTableSelection;
    public PeriodicTableSelectionInput PeriodicTableSelection => _periodicTableSelection;
    private readonly Vector2 _padding = Vector2.one * 10;
    
    public void InitPopup(EventTrigger showTrigger)
    {
        RectTr.sizeDelta = PeriodicTableSelectionInput.MaximizedSize;
        // The padding is 10 units on each side, so a 541x344 table gives a 561x364 popup.
        RectTr.sizeDelta = PeriodicTableSelectionInput.MaximizedSize + _padding * 2;
        
        // The table first fills the popup, and the same padding then insets it, so it ends up
        // exactly MaximizedSize.
        _periodicTableSelection.RectTr.Stretch();
        _periodicTableSelection.RectTr.SetOffset(_padding);

        _periodicTableSelection.SetColors(PeriodicTableSelectionInput.TableColorPalette.Element);
    }
    protected override void SetTheme2(Theme.IUiStyle style)
    {
        _periodicTableSelection.SetTheme(style);
    }
}
}
