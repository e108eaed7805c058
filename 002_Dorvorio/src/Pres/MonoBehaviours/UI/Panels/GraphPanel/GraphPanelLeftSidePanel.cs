/*
 * Collapses or expands the left selection column and themes its buttons, border, wellbore scroll
 * view and toggle group. AdjustSidePanel animates the column's width with DOTween and, once the
 * panel's resize tween completes, asks the graph panel to recompute graph sizes for the new space.
 */
using DG.Tweening;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.GraphPanel
{
    public class GraphPanelLeftSidePanel : MonoBehaviour
    {
        public GameObject SelectionSidePanel;
        
        public Button LeftSidePanelButton;
        public Image LeftPanelBorder;
        
        public ScrollRect WellboresScrollRect;
        public WellZoneToggleGroup MapobjectsToggleGroup;
        public Button SetSelectionButton;
        public Button AddSelectionButton;

        public void AdjustSidePanel(Button sidePanelButton, bool show, BaseGraphPanel graphPanel)
        {
            var panel = sidePanelButton.transform.parent;
            var group = panel.parent;
            // The panel's second child and every other child of the group follow the show flag,
            // but the panel itself stays active so its button remains clickable.
            panel.GetChild(1).gameObject.SetActive(show);

            foreach (Transform child in group)
            {
                if (child != panel)
                {
                    child.gameObject.SetActive(show);
                }
            }
            
            // A negative X scale mirrors the button icon, so the arrow points the other way when
            // collapsed.
            sidePanelButton.transform.GetChild(0).localScale = new Vector3(show ? 1 : -1, 1, 1);

            var layoutElement = group.GetComponent<LayoutElement>();
            var maxWidth = show ? 134 : 20;
            
            // Width goes to 134 when shown or 20 when collapsed over 0.2 s; the graphs are resized
            // only on completion so the grid uses the final width.
            panel.RectTr().DOSizeDelta(Vector2.right * maxWidth, 0.2f).OnComplete(() =>
            {
                graphPanel.AdjustGraphsSize(false);
            });

            DOTween.To(() => layoutElement.minWidth, x => layoutElement.minWidth = x, maxWidth, 0.2f);
            DOTween.To(() => layoutElement.preferredWidth, x => layoutElement.preferredWidth = x, maxWidth, 0.2f);
        }
        
        #region STYLE
        
        public void SetTheme(IUiStyle style)
        {
            ComponentStyling.StyleButton(LeftSidePanelButton, style, SelectableStyle.Standard, true);
            LeftPanelBorder.color = style.IconColor;
            
            ComponentStyling.StyleButton(SetSelectionButton, style, SelectableStyle.Standard, true);
            ComponentStyling.StyleButton(AddSelectionButton, style, SelectableStyle.Standard, true);
            
            ComponentStyling.StyleScrollRect(WellboresScrollRect, style);
            
            MapobjectsToggleGroup.SetTheme(style);
        }
        #endregion
    }
}
