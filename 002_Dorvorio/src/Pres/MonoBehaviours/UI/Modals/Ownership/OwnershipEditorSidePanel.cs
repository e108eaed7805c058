using System;
using DG.Tweening;
using Dorvorio.Pres.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.Ownership
{
    /// <summary>
    /// Collapsing of the ownership editor's side panels, as in the graph panel: the panel's
    /// content and its group's other children follow the visibility, the button icon flips, and
    /// the width tweens to 134 open or 20 collapsed in 0.2 s, after which the modal's layout is
    /// rebuilt.
    /// </summary>
    public static class OwnershipEditorSidePanel
    {
        public static void AdjustSidePanel(Button sidePanelButton, bool show, Action onLayoutNeedsRebuild)
        {
            var panel = sidePanelButton.transform.parent;
            var group = panel.parent;
            panel.GetChild(1).gameObject.SetActive(show);

            foreach (Transform child in group)
            {
                if (child != panel)
                {
                    child.gameObject.SetActive(show);
                }
            }

            sidePanelButton.transform.GetChild(0).localScale = new Vector3(show ? 1 : -1, 1, 1);

            var layoutElement = group.GetComponent<LayoutElement>();
            var maxWidth = show ? 134 : 20;

            panel.RectTr().DOSizeDelta(Vector2.right * maxWidth, 0.2f).OnComplete(() => onLayoutNeedsRebuild?.Invoke());

            DOTween.To(() => layoutElement.minWidth, x => layoutElement.minWidth = x, maxWidth, 0.2f);
            DOTween.To(() => layoutElement.preferredWidth, x => layoutElement.preferredWidth = x, maxWidth, 0.2f);
        }
    }
}
