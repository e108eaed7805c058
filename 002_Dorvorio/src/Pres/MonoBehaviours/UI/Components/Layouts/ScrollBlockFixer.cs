/*
 * Stops clicks on the contents of a scroll view while InputHandler reports scrolling, by clearing
 * blocksRaycasts on a CanvasGroup on the viewport. Setup waits for
 * SceneInitBase.CallOnInitialized. After that, ScrollingChanged restarts a single coroutine on
 * each change, and OnEnable and OnDisable re-add and remove the handler.
 */
using System.Collections;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.Layouts
{
    public class ScrollBlockFixer : MonoBehaviour
    {
        public ScrollRect ExternalScrollRect;
        
        private ScrollRect _scrollRect;
        private CanvasGroup _canvasGroup;
        private Coroutine _raycastDisableCoroutine;
        private bool _isScrolling;

        [UsedImplicitly]
        private void Start()
        {
            SceneInitBase.CallOnInitialized(() =>
            {
                if (ExternalScrollRect != null)
                {
                    // An assigned ExternalScrollRect takes precedence over a ScrollRect on this
                    // GameObject.
                    _scrollRect = ExternalScrollRect;
                }
                else
                {
                    _scrollRect = GetComponent<ScrollRect>();
                }
                
                _canvasGroup = _scrollRect.viewport.EnsureComponent<CanvasGroup>();
                InputHandler.IsScrolling.OnChanged += ScrollingChanged;
                ScrollingChanged(InputHandler.IsScrolling);
            });
        }

        private void ScrollingChanged(bool isScrolling)
        {
            // Changes are ignored before setup and while the object is inactive, because Unity
            // cannot start a coroutine on an inactive GameObject.
            if (_canvasGroup == null || !gameObject.activeInHierarchy) return;

            _isScrolling = isScrolling;
            
            if (_raycastDisableCoroutine != null)
            {
                // Only the newest change may finish, so a pending restore is dropped when
                // scrolling resumes.
                StopCoroutine(_raycastDisableCoroutine);
            }
            
            _raycastDisableCoroutine = StartCoroutine(DisableRaycastsAfterDelay(_isScrolling));
        }

        private IEnumerator DisableRaycastsAfterDelay(bool isScrolling)
        {
            if (isScrolling)
            {
                yield return new WaitForEndOfFrame();
            }
            else
            {
                // Blocking turns off at the end of the frame in which scrolling starts, but comes
                // back only 0.5 seconds after scrolling stops.
                yield return new WaitForSeconds(0.5f);
            }

            // Reads the field rather than the argument, so the latest reported state wins.
            _canvasGroup.blocksRaycasts = !_isScrolling;
        }

        [UsedImplicitly]
        private void OnEnable()
        {
            // Before initialisation Start adds the handler; later enables add it back here.
            if (_canvasGroup == null) return;
            InputHandler.IsScrolling.OnChanged -= ScrollingChanged;
            InputHandler.IsScrolling.OnChanged += ScrollingChanged;
            ScrollingChanged(InputHandler.IsScrolling);
        }

        [UsedImplicitly]
        private void OnDisable()
        {
            // The handler is removed on every disable and added again in OnEnable.
            InputHandler.IsScrolling.OnChanged -= ScrollingChanged;
            StopAllCoroutines();
        }
    }
}
