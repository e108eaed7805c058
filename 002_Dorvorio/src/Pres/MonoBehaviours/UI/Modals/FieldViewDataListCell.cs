/*
 * A table cell that shows one FieldListItem's name and toggles its selection on click. The label
 * uses the primary active colour when the item is selected and the main font colour otherwise.
 * Init rebinds the item, style and click handler each time, so a cell can be reused for another
 * item.
 */
using Dorvorio.Models.NPD.Fields;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals
{
    public class FieldViewDataListCell : Tacticsoft.TableViewCell
    {
        public TextMeshProUGUI Label;
        public Button Button => GetComponent<Button>();
        private FieldListItem _item;
        private UserInterfaceIconSet _iconSet;
        private IUiStyle _style;

        public void Init(string fieldName, FieldListItem item)
        {
            _item = item;
            _style = ApplicationSettings.Theme.UiStyle;
            _iconSet = _style.UiIcons;
            
            Label.StyleTextCustomSize(12f);
            Label.text = fieldName;
            Label.color = item.IsSelected ? _style.UiActivePrimary : _style.UiMainFontColor;
            // Clearing listeners first keeps a reused cell from toggling several items, or the
            // same item twice, on one click.
            Button.onClick.RemoveAllListeners();
            Button.onClick.AddListener(ToggleSelected);

            Button.SetSelectableColorsCustom(_style.IconColor, _style.UiActiveSecondary, _style.UiActivePrimary); 
        }

        public void ToggleSelected()
        {
            _item.ToggleSelected();
            // Recolours from the item's new state using the style captured in Init, so a later
            // theme change only shows after the next Init.
            Label.color = _item.IsSelected ? _style.UiActivePrimary : _style.UiMainFontColor;
        }
    }
}
