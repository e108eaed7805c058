/*
 * Lists change-log entries newest first, next to a column of version buttons that scroll the list
 * to the matching entry. Init subscribes to the updater's static change-log event and asks the
 * scene's updater controller for the log; OnDestroy unsubscribes. SetChangeLog builds both lists
 * and an index from version to entry. ScrollToVersion uses that index to turn an entry's position
 * into a normalized scroll value and move there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.ChangeLog
{
    public class WhatsNewModal : ModalBase
    {
        [Space, SerializeField] private ScrollRect _changeLogScrollRect;
        [SerializeField] private ScrollRect _changeLogHeadersScrollRect;
        [SerializeField] private ChangeLogItemPrefab _changeLogItemPrefab;
        [SerializeField] private RectTransform _content;
        [SerializeField] private ChangeLogVersionButtonPrefab _changeLogVersionButtonPrefab;
        /// <summary>
        /// Maps each version to its entry. A later history item with the same version overwrites
        /// the earlier mapping.
        /// </summary>
        private readonly Dictionary<Version, RectTransform> _index = new();
        private Dorvorio.Updater.Scripts.Core.UpdaterController _controller;

        public override string ModalHeader => "What's new";

        public override Vector2 ModalSize => new(720, 520);

        public override void Init()
        {
            // The handler is removed before it is added, so calling Init more than once leaves a
            // single subscription.
            Dorvorio.Updater.Scripts.Core.UpdaterController.ChangeLogUpdateable -= SetChangeLog;
            Dorvorio.Updater.Scripts.Core.UpdaterController.ChangeLogUpdateable += SetChangeLog;
            _controller = FindObjectOfType<Dorvorio.Updater.Scripts.Core.UpdaterController>();
            _controller.GetChangeLog();
        }

        private void OnDestroy()
        {
            Dorvorio.Updater.Scripts.Core.UpdaterController.ChangeLogUpdateable -= SetChangeLog;
        }

        public override void SetTheme(IUiStyle style)
        {
            _changeLogScrollRect.StyleScrollRect(style);
            _changeLogHeadersScrollRect.StyleScrollRect(style);
        }

        private void SetChangeLog(Dorvorio.Updater.Scripts.Core.ChangeLog log)
        {
            _index.Clear();
            // Sorted by Date descending, so the newest release comes first in both the entry list
            // and the button column.
            foreach (var ver in log.History.OrderByDescending(x => x.Date))
            {
                var item = Instantiate(_changeLogItemPrefab, _changeLogScrollRect.content.transform);
                item.Init(ver);
                
                _index[ver.Version] = item.RectTr();
                
                var headerBtn = Instantiate(_changeLogVersionButtonPrefab, _changeLogHeadersScrollRect.content.transform);
                headerBtn.Init(ver, v => ScrollToVersion(v));
            }
            
            // Layouts are rebuilt immediately, so entry positions are valid for scroll
            // calculations right after the log is set.
            Canvas.ForceUpdateCanvases();
            LayoutRebuilder.ForceRebuildLayoutImmediate(_content);
        }
        
        private void ScrollToVersion(string version, bool smooth = true)
        {
            // A version string that does not parse, or that has no entry in the index, is ignored.
            if (!Version.TryParse(version, out var v) || !_index.TryGetValue(v, out var target)) return;

            if (smooth) StartCoroutine(SmoothScrollTo(target, 0.25f));
            else _changeLogScrollRect.verticalNormalizedPosition = TargetToNormalized(target);
        }

        /// <summary>
        /// Converts the target's top edge into ScrollRect's vertical normalized position, where 1
        /// is the top. Example: content 1000 high with pivot y 1, viewport 400, target top at -300.
        /// That gives scrollPixels 300 out of maxScroll 600, so the result is 1 - 0.5 = 0.5.
        /// </summary>
        private float TargetToNormalized(RectTransform target)
        {
            var sr = _changeLogScrollRect;
            var content  = sr.content;
            var viewport = sr.viewport != null ? sr.viewport : (RectTransform)sr.transform;

            var bounds = RectTransformUtility.CalculateRelativeRectTransformBounds(content, target);

            float contentH  = content.rect.height;
            float viewportH = viewport.rect.height;
            // The floor of 1 avoids dividing by zero when the content is no taller than the
            // viewport; the clamp then keeps the result within 0 to 1.
            float maxScroll = Mathf.Max(1f, contentH - viewportH);

            float contentTopToPivot = (1f - content.pivot.y) * contentH; // distance from content's top to pivot
            float targetTop         = bounds.max.y;                       // target top relative to content's pivot
            float scrollPixels      = contentTopToPivot - targetTop;      // how far to scroll down

            float normalized = 1f - Mathf.Clamp01(scrollPixels / maxScroll);
            return normalized;
        }

        /// <summary>
        /// Eases from the current position to the target with SmoothStep over duration seconds of
        /// unscaled time, so it still runs when the time scale is 0. At 0.25 seconds and 60 frames
        /// per second, the move takes about 15 frames.
        /// </summary>
        private IEnumerator SmoothScrollTo(RectTransform target, float duration)
        {
            Canvas.ForceUpdateCanvases();
            float start = _changeLogScrollRect.verticalNormalizedPosition;
            float end   = TargetToNormalized(target);

            float t = 0f;
            while (t < 1f)
            {
                t += Time.unscaledDeltaTime / duration;
                float eased = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t));
                _changeLogScrollRect.verticalNormalizedPosition = Mathf.Lerp(start, end, eased);
                yield return null;
            }

            // Sets the exact end value, because the last eased step can stop short of it.
            _changeLogScrollRect.verticalNormalizedPosition = end;
        }
    }
}
