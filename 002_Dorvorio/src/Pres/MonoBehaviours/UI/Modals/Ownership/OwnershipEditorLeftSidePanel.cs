/*
 * Holds the ownership editor's left panel parts (the panel button, its border, the licence and
 * asset list, the search field and its clear button) and styles them with the theme. Showing or
 * hiding the panel is handed to the shared side-panel helper.
 */
using System;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.Ownership
{
    /// <summary>
    /// The ownership editor's collapsible left panel: the searchable list of licences and assets
    /// to pick from.
    /// </summary>
    public class OwnershipEditorLeftSidePanel : MonoBehaviour
    {
        public Button LeftSidePanelButton;
        public Image LeftPanelBorder;
        public Components.MapObjectList.MapObjectList MapObjectList;
        public TMP_InputField SearchField;
        public Button ClearSearchButton;

        /// <summary>
        /// Forwards to the static OwnershipEditorSidePanel helper; the caller passes the button, so
        /// this panel's own fields take no part.
        /// </summary>
        public void AdjustSidePanel(Button sidePanelButton, bool show, Action onLayoutNeedsRebuild)
        {
            OwnershipEditorSidePanel.AdjustSidePanel(sidePanelButton, show, onLayoutNeedsRebuild);
        }

        public void SetTheme(IUiStyle style)
        {
            ComponentStyling.StyleButton(LeftSidePanelButton, style, SelectableStyle.Standard, true);
            LeftPanelBorder.color = style.IconColor;
            ComponentStyling.StyleInputField(SearchField, style);
            ComponentStyling.StyleButton(ClearSearchButton, style, SelectableStyle.Icon, true);
        }
    }
}
