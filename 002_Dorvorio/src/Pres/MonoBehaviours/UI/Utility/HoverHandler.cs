/*
 * Turns pointer enter and exit on a UI object into a watchable hover flag and two hover actions.
 * The pointer callbacks and OnDisable only set IsHovered, and a handler added in Start turns each
 * flag change into OnHoverEnter or OnHoverExit. SetEvents chains extra callbacks onto those
 * actions, and ClearEvents drops them all.
 */
using System;
using Dorvorio.Core.Watchables;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility
{
    public class HoverHandler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public RectTransform RectTr => _rectTr ??= GetComponent<RectTransform>();
        private RectTransform _rectTr;
        
        public readonly BoolWatchable IsHovered = new BoolWatchable();

        public Action OnHoverEnter;
        public Action OnHoverExit;

        private void SetBaseEvents()
        {
            // Called from Start and again from ClearEvents, because RemoveAllListeners also strips
            // this handler; hover changes made before Start do not reach the actions.
            IsHovered.OnChanged += isHovered =>
            {
                if (isHovered) OnHoverEnter?.Invoke();
                else OnHoverExit?.Invoke();
            };
        }

        [UsedImplicitly]
        private void Start() => SetBaseEvents();

        [UsedImplicitly]
        private void OnDisable() => IsHovered.Value = false;

        public void OnPointerEnter(PointerEventData eventData) => IsHovered.Value = true;
        public void OnPointerExit(PointerEventData eventData) => IsHovered.Value = false;

        public HoverHandler SetEvents(
            Action<bool> onHoveredChanged)
        {
            return SetEvents(
                () => onHoveredChanged.Invoke(true),
                () => onHoveredChanged.Invoke(false)
            );
        }
        
        public HoverHandler SetEvents(Action onPointerEnter, Action onPointerExit)
        {
            // Uses += so repeated calls add up rather than replace; only ClearEvents removes them.
            OnHoverEnter += onPointerEnter;
            OnHoverExit += onPointerExit;
            return this;
        }

        public void ClearEvents()
        {
            IsHovered.RemoveAllListeners();
            OnHoverEnter = null;
            OnHoverExit = null;
            // Puts back the flag-to-action link that RemoveAllListeners took away, or the new
            // actions would never fire.
            SetBaseEvents();
        }
    }
}
