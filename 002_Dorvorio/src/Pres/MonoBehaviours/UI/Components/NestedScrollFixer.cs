/*
 * Hands vertical scrolling from an inner ScrollRect or a TMP input field to the nearest parent
 * ScrollRect once the inner element is at the edge being scrolled toward. When scroll events reach
 * this object, OnScroll checks that edge, stops the inner CanvasGroup from blocking raycasts, and
 * re-sends the event to the parent. After scene initialization, ValidateScroll also follows
 * InputHandler.IsScrolling. It applies the same edge check when scrolling starts and turns raycast
 * blocking back on when scrolling stops. GetPassScrollToParent makes the edge decision for both
 * paths, and OnDestroy removes the IsScrolling subscription.
 */
using System.Collections;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components
{
    /// <summary>
    /// Passes scrolling to the parent ScrollRect at the edges, which makes it possible to scroll top to bottom for nested ScrollRect
    /// </summary>
    public class NestedScrollFixer : MonoBehaviour, IScrollHandler
    {
        private ScrollRect _scrollRect;
        private TMPro.TMP_InputField _inputField;
        private CanvasGroup _canvasGroup;
        /// <summary>
        /// Nearest ScrollRect above this object; the search starts at the parent so this object's
        /// own ScrollRect is not returned.
        /// </summary>
        private ScrollRect _parentScrollRect;

        private Coroutine _raycastDisableCoroutine;
        private bool _isScrolling;
        /// <summary>
        /// Set only once the scene-init callback has subscribed, so OnDestroy never unsubscribes a
        /// handler that was never added.
        /// </summary>
        private bool _isSubscribed;
        
        [UsedImplicitly]
        private void Start()
        {
            _scrollRect = GetComponent<ScrollRect>();
            _inputField = GetComponent<TMPro.TMP_InputField>();
            
            _parentScrollRect = transform.parent ? transform.parent.GetComponentInParent<ScrollRect>() : null;

            // The raycast switch sits on the viewport for a ScrollRect or on the input field
            // itself; one of the two must be present, since both scroll paths write to
            // _canvasGroup.
            if (_scrollRect)
            {
                _canvasGroup = _scrollRect.viewport.EnsureComponent<CanvasGroup>();
            }
            else if (_inputField)
            {
                _canvasGroup = _inputField.EnsureComponent<CanvasGroup>();
            }

            // Subscription waits for scene initialization; the current IsScrolling value is
            // applied at once, so the state is right even if scrolling is already under way.
            SceneInitBase.CallOnInitialized(() =>
            {
                _scrollRect = GetComponent<ScrollRect>();
                
                InputHandler.IsScrolling.OnChanged += ValidateScroll;
                _isSubscribed = true;
                ValidateScroll(InputHandler.IsScrolling.Value);
            });
        }
        
        /// <summary>
        /// Inactive objects are skipped; a positive ScrollValue counts as scrolling up, matching
        /// OnScroll's use of scrollDelta.y.
        /// </summary>
        private void ValidateScroll(bool isScrolling)
        {
            _isScrolling = isScrolling;
            
            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            if (_raycastDisableCoroutine != null)
            {
                StopCoroutine(_raycastDisableCoroutine);
            }
                
            if (isScrolling)
            {
                bool passScrollToParent = GetPassScrollToParent(InputHandler.Input.ScrollValue > 0);
        
                _canvasGroup.blocksRaycasts = !passScrollToParent;
            }
                
            // When scrolling stops, raycasts are always restored, whatever the edge check said.
            if (!isScrolling)
            {
                _canvasGroup.blocksRaycasts = true;
            }
        }
        
        private IEnumerator DisableRaycastsAfterDelay(bool isScrolling)
        {
            if (isScrolling)
            {
                yield return new WaitForSeconds(0f);
            }
            else
            {
                yield return new WaitForSeconds(0.5f);
            }
            
            _canvasGroup.blocksRaycasts = !_isScrolling;
        }
        
        /// <summary>
        /// At an edge, the same event data is executed on the parent ScrollRect; with no parent,
        /// only the raycast blocking changes.
        /// </summary>
        public void OnScroll(PointerEventData eventData)
        {
            bool passScrollToParent = GetPassScrollToParent(eventData.scrollDelta.y > 0);
            
            _canvasGroup.blocksRaycasts = !passScrollToParent;

            if (passScrollToParent && _parentScrollRect)
            {
                ExecuteEvents.Execute<IScrollHandler>(_parentScrollRect.gameObject, eventData, ExecuteEvents.scrollHandler);
            }
        }

        /// <summary>
        /// For a ScrollRect, a verticalNormalizedPosition of 1 is the top and 0 the bottom, so e.g.
        /// 1 while scrolling up passes to the parent. If the ScrollRect check does not pass, the
        /// input-field check still runs.
        /// </summary>
        private bool GetPassScrollToParent(bool isScrollingUp)
        {
            if (_scrollRect)
            {
                if (_scrollRect.verticalNormalizedPosition >= 1 & isScrollingUp)
                {
                    return true;
                }

                if (_scrollRect.verticalNormalizedPosition <= 0 && !isScrollingUp)
                {
                    return true;
                }
            }

            if (_inputField)
            {
                float textHeight = TextSizeMeasurer.MeasureHeight(_inputField.textComponent, _inputField.text, maxCharacters: 818);
                float inputFieldHeight = _inputField.RectTr().Height();

                // Text shorter than the field means it cannot scroll at all, so every scroll goes
                // to the parent.
                if (textHeight < inputFieldHeight)
                {
                    return true;
                }
                
                // A position of 0 or below counts as the top edge and 0.99 or above as the bottom
                // edge; between them the field keeps the scroll.
                float scrollPosition = _inputField.GetScrollPosition();

                if (isScrollingUp && scrollPosition <= 0)
                {
                    return true;
                }
                if (!isScrollingUp && scrollPosition >= 0.99f)
                {
                    return true;
                }

                return false;
            }

            return false;
        }
        
        [UsedImplicitly]
        private void OnDisable()
        {
            StopAllCoroutines();
        }

        [UsedImplicitly]
        private void OnDestroy()
        {
            // Removes the handler so IsScrolling no longer calls into this destroyed component.
            if (_isSubscribed)
            {
                InputHandler.IsScrolling.OnChanged -= ValidateScroll;
                _isSubscribed = false;
            }
        }
    }
}
