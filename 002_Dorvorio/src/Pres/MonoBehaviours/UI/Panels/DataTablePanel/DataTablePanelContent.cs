/*
 * Holds the scene references of a data table panel and restyles them from one UI style. The
 * references cover the table view, the tab button area, two searchable dropdowns with add buttons
 * (one for data types, one for map objects), a delete-row button, error and response texts, a
 * loading bar, a tab button prefab and two sprites. The class keeps these references and applies
 * styling through SetTheme; it does no data work itself.
 */
using DG.Tweening;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.SearchableList;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Michsky.UI.ModernUIPack;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.DataTablePanel
{
    public class DataTablePanelContent : MonoBehaviour
    {
        public RectTransform AttributeTableContainer;
        public MapObjectTableView TableView;

        public RectTransform DataTypeButtonContainer;

        public Image TabsBorder;

        [Header("Add datatypes")]
        public SearchableDropdown AvailableDataTypesDropdown;

        public Button AddDataTypeButton;

        [Header("Add mapObjects")]
        public SearchableDropdown AvailableMapObjectsDropdown;

        public Button AddMapObjectButton;

        [Space]
        public Button deleteRowButton;

        public TMP_Text dataSourceErrorText;
        public TMP_Text datatypeErrorText;
        public TMP_Text responseCounter;

        public UIManagerProgressBarLoop loadingBar;

        [Header("Prefabs")]
        public Button DataTypeButton;

        [Header("Sprites")]
        public Sprite ExportSprite;

        public Sprite TabShape;

        /// <summary>
        /// Styles each referenced control in turn, so every field used here must be assigned, since
        /// none is checked for null.
        /// </summary>
        public void SetTheme(IUiStyle style)
        {
            ComponentStyling.StyleProgressBarSubtile(loadingBar, style);
            ComponentStyling.StyleBorder(TabsBorder, style);

            AvailableDataTypesDropdown.SetTheme(style, DropdownStyle.Regular);
            // Gives the first child of the data-type dropdown the tab sprite, so that dropdown
            // needs an Image component on child index 0.
            AvailableDataTypesDropdown.RectTr.GetChild(0).GetComponent<Image>().sprite = TabShape;
            ComponentStyling.SetSelectableColors(AddDataTypeButton, SelectableStyle.Icon);

            AvailableMapObjectsDropdown.SetTheme(style, DropdownStyle.Regular);
            ComponentStyling.SetSelectableColors(AddMapObjectButton, SelectableStyle.Icon);

            ComponentStyling.StyleText(dataSourceErrorText, TextType.Regular);
            ComponentStyling.StyleText(datatypeErrorText, TextType.Regular);
            ComponentStyling.StyleText(responseCounter, TextType.Regular);
            ComponentStyling.SetSelectableColors(deleteRowButton, SelectableStyle.Standard);
        }
    }
}
