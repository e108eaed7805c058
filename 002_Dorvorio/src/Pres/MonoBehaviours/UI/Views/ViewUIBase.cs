/*
 * Keeps a side panel and the main container in step. SetSidePanelVisible stores the state and lets
 * the panel update its own visuals. Over 0.2 s it then widens or narrows the panel and moves the
 * container's left edge by the same amount, so the two never overlap.
 */
using DG.Tweening;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views
{
    public class ViewUiBase : MonoBehaviour
    {
        [SerializeField] protected RectTransform _mainContainer;
        [SerializeField] protected RectTransform _widgetsContainer;
        [SerializeField] protected SidePanelBase _sidePanel;
        public bool SidePanelVisible { get; private set; }

        protected void ToggleSidePanelVisible()
        {
            SetSidePanelVisible(!SidePanelVisible);
        }
        
        public void SetSidePanelVisible(bool visible)
        {
            SidePanelVisible = visible;
            _sidePanel.SetVisibleVisuals(visible);
            // Tweens from the panel's current width to OpenWidth or 0. For example, with OpenWidth
            // 300 the width and the left offset both run from 0 to 300. Only x is written, so
            // sizeDelta.y and offsetMin.y become 0.
            DOTween.To(() => _sidePanel.RectTr.sizeDelta.x,
                       x  =>
                       {
                           _sidePanel.RectTr.sizeDelta = Vector2.right * x;
                           _mainContainer.offsetMin = Vector2.right * x;
                       }, visible ? _sidePanel.OpenWidth : 0f, 0.2f);
        }
    }
} 
