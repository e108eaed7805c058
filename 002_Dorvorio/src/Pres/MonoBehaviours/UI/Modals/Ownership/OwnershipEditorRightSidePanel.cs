using System;
using Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.Ownership
{
    /// <summary>
    /// The ownership editor's collapsible right panel: the assets affected by the selection, one
    /// group per owning asset.
    /// </summary>
    public class OwnershipEditorRightSidePanel : MonoBehaviour
    {
        public Button RightSidePanelButton;
        public Image RightPanelBorder;
        public ScrollRect AssetsRelatedScrollRect;
        /// <summary>Parent of the groups.</summary>
        public RectTransform ContentAssetsRelated;
        /// <summary>Prefab of one group.</summary>
        public OwnershipAssetsRelated OwnershipAssetsRelated;
        /// <summary>Prefab of one owned asset row in a group.</summary>
        public IconTextItem AssetIconLabelPairPrefab;

        public void AdjustSidePanel(Button sidePanelButton, bool show, Action onLayoutNeedsRebuild)
        {
            OwnershipEditorSidePanel.AdjustSidePanel(sidePanelButton, show, onLayoutNeedsRebuild);
        }

        public void SetTheme(IUiStyle style)
        {
            ComponentStyling.StyleButton(RightSidePanelButton, style, SelectableStyle.Standard, true);
            RightPanelBorder.color = style.IconColor;
            ComponentStyling.StyleScrollRect(AssetsRelatedScrollRect, style);
        }
    }
}
