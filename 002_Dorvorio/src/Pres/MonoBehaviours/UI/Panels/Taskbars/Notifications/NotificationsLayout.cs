/*
 * Keeps notifications in a list with the newest at index 0, and mirrors them into text rows cloned
 * from a prefab. BaseInit and Add both end in Refresh, which grows the row list to the
 * notification count, fills the first rows and hides the rest. Rows are only added and reused,
 * never destroyed. SetTheme restyles the background, the empty note and all rows, then refreshes
 * so every text and alpha is written again after styling.
 */
using System.Collections.Generic;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Taskbars.Notifications
{
    /// <summary>
    /// The notifications list of the main canvas: one row per notification, newest first, with a
    /// note when there are none.
    /// </summary>
    public class NotificationsLayout : MonoBehaviour
    {
        [SerializeField] private RectTransform _content;
        [SerializeField] private TMP_Text _rowPrefab;
        [SerializeField] private TMP_Text _emptyText;
        [SerializeField] private Image _background;

        private readonly List<NotificationData> _notifications = new List<NotificationData>();
        private readonly List<TMP_Text> _rows = new List<TMP_Text>();
        /// <summary>
        /// Guards BaseInit so the first Refresh runs only once.
        /// </summary>
        private bool _baseInited;

        /// <summary>The notifications shown.</summary>
        public IReadOnlyList<NotificationData> Items => _notifications;

        /// <summary>One-time setup: starts empty.</summary>
        public void BaseInit()
        {
            if (_baseInited)
            {
                return;
            }
            _baseInited = true;
            Refresh();
        }

        /// <summary>Adds a notification at the top.</summary>
        public void Add(NotificationData notification)
        {
            if (notification == null)
            {
                // A null notification is ignored, so it never reaches Refresh, which reads its
                // fields.
                return;
            }
            // Inserting at 0 keeps newest first. Refresh rewrites every row, so row i always shows
            // notification i after each call.
            _notifications.Insert(0, notification);
            Refresh();
        }

        private void Refresh()
        {
            // The empty note is shown exactly when the list is empty, even if no row prefab is
            // set.
            if (_emptyText != null)
            {
                _emptyText.gameObject.SetActive(_notifications.Count == 0);
            }
            // With no prefab, only the empty note is kept in sync and no rows are made.
            if (_rowPrefab == null)
            {
                return;
            }
            // Falls back to this object's own transform; the cast requires that transform to be a
            // RectTransform.
            var parent = _content != null ? _content : (RectTransform)transform;
            // Example: with 2 rows and 5 notifications, three clones are added. With 5 rows and 2
            // notifications none are added, and rows 2 to 4 are hidden by the loop below.
            while (_rows.Count < _notifications.Count)
            {
                _rows.Add(Instantiate(_rowPrefab, parent));
            }
            for (int i = 0; i < _rows.Count; i++)
            {
                var active = i < _notifications.Count;
                _rows[i].gameObject.SetActive(active);
                if (active)
                {
                    var n = _notifications[i];
                    // The "g" format gives the short date and time in the current culture,
                    // followed by two spaces and the message.
                    _rows[i].text = $"{n.CreationTime:g}  {n.Message}";
                    // Only the alpha is set: 0.6 for read notifications and 1 for unread ones.
                    _rows[i].color = _rows[i].color.Alpha(n.IsRead ? 0.6f : 1f);
                }
            }
        }

        /// <summary>Styles background and rows.</summary>
        public void SetTheme(IUiStyle style)
        {
            if (_background != null)
            {
                _background.color = style.UiDark;
            }
            if (_emptyText != null)
            {
                _emptyText.StyleText(TextType.Regular, style.UiSecondaryFontColor);
            }
            // Styles every row, including rows hidden for lack of notifications, so they already
            // match when reused.
            foreach (var row in _rows)
            {
                row.StyleText(TextType.Regular);
            }
            Refresh();
        }
    }
}
