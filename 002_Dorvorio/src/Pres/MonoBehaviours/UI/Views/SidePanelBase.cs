/*
 * Runs an abstract side panel with a toggle button, themed colours and animated open and closed
 * visuals. SetListener only forwards button clicks to OnVisibleToggled and does not change any
 * state. The owner decides whether the panel is visible and then calls SetVisibleVisuals. SetTheme
 * colours the shared parts and then calls SetTheme2. SetVisibleVisuals sets IsOpen, fades, slides
 * the button and rotates the icon, and then calls ToggleVisibleObjects.
 */
using System;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Utils;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views
{
    public abstract class SidePanelBase : MonoBehaviour
    {
        [SerializeField] protected Button _toggleVisibleButton;
        [SerializeField] protected Image _toggleVisibleIcon;
        [SerializeField] protected Image _bg;
        [SerializeField] FadeableElement _fader;
        [Space]
        RectTransform _rectTr;
        /// <summary>
        /// The RectTransform is looked up on first access and cached for later calls.
        /// </summary>
        public RectTransform RectTr => _rectTr ?? (_rectTr = gameObject.GetComponent<RectTransform>());

        public Action OnVisibleToggled;
        protected bool IsOpen;

        public abstract float OpenWidth { get; }
        
        public void SetListener()
        {
            // Clearing earlier listeners first means repeated SetListener calls leave one handler,
            // so each click raises OnVisibleToggled once.
            _toggleVisibleButton.onClick.RemoveAllListeners();
            _toggleVisibleButton.onClick.AddListener( () =>
            {
                OnVisibleToggled?.Invoke();                
            });
        }
        
        public void SetTheme(IUiStyle style)
        {
            _bg.color = style.UiDark;

            _toggleVisibleButton.GetComponent<Image>().color = style.UiMedium;
            _toggleVisibleButton.SetSelectableColors(SelectableStyle.Icon);
            _toggleVisibleIcon.color = style.IconColor;

            SetTheme2(style);
        }
        /// <summary>
        /// Subclass hook, run last in SetTheme, for panel-specific parts.
        /// </summary>
        public abstract void SetTheme2(IUiStyle style);

        public void SetVisibleVisuals(bool visible, bool tween = true)
        {
            IsOpen = visible;
            _fader.SetVisible(visible);
            
            // When tween is false the duration is zero, so the button offset and the icon rotation
            // jump straight to their end values.
            var duration = tween ? 0.2f : 0f;
            var toggleRectTr = _toggleVisibleButton.RectTr();
            // Tweens the button's right offset to 0 when open and to 20 when closed. The setter
            // builds a vector from x alone, so offsetMax.y is set to 0.
            DOTween.To(() => toggleRectTr.offsetMax.x, 
                       x  => toggleRectTr.offsetMax = Vector2.right * x, 
                visible ? 0 : 20, duration);
            
            // Rotates the icon about z to -90 when open and to 90 when closed, which flips the
            // arrow's direction.
            _toggleVisibleIcon.rectTransform.DOLocalRotate(Vector3.forward * (visible ? -90 : 90), duration);
            
            ToggleVisibleObjects();
        }
        /// <summary>
        /// Runs after the shared visuals, so IsOpen already holds the new state.
        /// </summary>
        protected abstract void ToggleVisibleObjects();
    }
}
