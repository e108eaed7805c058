/*
 * Shows one dated changelog entry together with one attribute line per change, borrowing those
 * lines from a pool that the popup shares with every entry. BaseInit must run before Init because
 * Init takes and returns items through that pool. Each Init first gives back the lines from the
 * previous use, then fills the date and requests fresh lines.
 */
using System;
using System.Collections.Generic;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Popups.NotificationsChangeLog
{
    public class ChangeLogHistoryItemUi : MonoBehaviour
    {
        private RectTransform _rectTr;
        public RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());

        [SerializeField] private Image _bg;
        [SerializeField] private TMP_Text _timeText;
        [SerializeField] private RectTransform _attributesLayout;
        
        /// <summary>
        /// Set once by BaseInit; if it is null, Init would fail when it tries to return or take
        /// items.
        /// </summary>
        private Pool<ChangeLogAttributeItemUi> _attributesPool;
        
        private readonly List<ChangeLogAttributeItemUi> _activeAttributeItems = new List<ChangeLogAttributeItemUi>();

        /// <summary>
        /// The first pool given is kept, and later calls return at once without reapplying the
        /// theme.
        /// </summary>
        public ChangeLogHistoryItemUi BaseInit(Pool<ChangeLogAttributeItemUi> attributesPool)
        {
            if (_attributesPool != null)
                return this;
            
            _attributesPool = attributesPool;
            
            SetTheme(ApplicationSettings.Theme.UiStyle);
            return this;
        }

        public void SetTheme(IUiStyle style)
        {
            _bg.color = style.UiMedium;
            _timeText.StyleText(TextType.Regular);

            foreach (var attr in _activeAttributeItems)
                attr.SetTheme(style);
        }

        public void Init(DataType dataType, DateTime timestamp, ChangelogItem[] changes)
        {
            // Returns the previous lines first, so a reused entry shows only its current changes
            // instead of adding to the old ones.
            _activeAttributeItems.ReturnToPoolAndClear(_attributesPool);

            // Only the date is shown, in the current culture's short format, so two entries from
            // the same day display identical text.
            _timeText.text = timestamp.ToShortDateString();

            foreach (ChangelogItem change in changes)
            {
                var attrItem = _attributesPool.Get();
                
                attrItem.Init(dataType, change);
                // The pool's release moves items back under the popup layout, so each line must be
                // reparented into this entry.
                attrItem.RectTr.SetParent(_attributesLayout);
                attrItem.gameObject.SetActive(true);
                
                _activeAttributeItems.Add(attrItem);
            }
            
            // Rebuilt so the entry's height fits its new number of attribute lines.
            RectTr.RebuildLayout();
        }
    }
}
