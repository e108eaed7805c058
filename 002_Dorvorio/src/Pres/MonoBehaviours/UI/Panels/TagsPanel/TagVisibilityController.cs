/*
 * Shows one tag as a draggable chip with the tag's icon and color, and fades in a drag indicator
 * whenever the pointer is over it or it is being dragged. Init must run before any pointer event,
 * because it assigns Tag and the images that the handlers use. The start and end of a drag are
 * broadcast through the static OnDrag action. It passes this controller at drag start and null at
 * drag end, so one listener can always tell which chip is in flight.
 */
using System;
using DG.Tweening;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.Theme;
using Dorvorio.Startup;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.TagsPanel
{
    public class TagVisibilityController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IBeginDragHandler, IEndDragHandler
    {
        [SerializeField] private Image _bg;
        [SerializeField] private Image _icon;
        [SerializeField] private Image _dragIndicator;
        
        /// <summary>
        /// Static and shared by every instance. It receives the dragged controller on begin-drag
        /// and null on end-drag.
        /// </summary>
        public static Action<TagVisibilityController> OnDrag;
        
        public MapObjectTag Tag { get; private set; }
        private bool _isHovered;
        private bool _isDragged;

        public TagVisibilityController Init(MapObjectTag tag)
        {
            Tag = tag;
            _icon.sprite = tag.GetSpriteFromId();
            _icon.color = tag.Color;
            // Passing false gives a zero-length fade, so the indicator snaps hidden at setup
            // instead of animating.
            SetDragIndicator(false);
            SetTheme(ApplicationSettings.Theme.UiStyle);
            return this;
        }

        public void SetTheme(IUiStyle style)
        {
            _bg.color = style.Button;
            _dragIndicator.color = style.UiActivePrimary;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _isHovered = true;
            SetDragIndicator();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _isHovered = false;
            SetDragIndicator();
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            _isDragged = true;
            OnDrag?.Invoke(this);
            SetDragIndicator();
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            _isDragged = false;
            OnDrag?.Invoke(null);
            SetDragIndicator();
        }

        private void SetDragIndicator(bool tween = true)
        {
            // The indicator stays visible while either flag is set. Leaving the chip mid-drag
            // therefore keeps it shown until the drag ends.
            bool endTweenVisible = _isHovered || _isDragged;
            _dragIndicator.DOFade(endTweenVisible ? 1 : 0, tween ? 0.2f : 0);
        }
    }
}
