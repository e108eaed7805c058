/*
 * Popup that lists a changelog's history entries with the latest timestamp at the top. Init must
 * run before InitChangeLog because it creates the two pools that InitChangeLog draws from. The
 * attribute pool hides released lines and moves them back under _layout; every history entry is
 * created already bound to that same attribute pool. InitChangeLog returns the current entries to
 * their pool, sorts the history by timestamp and builds one entry per timestamp.
 */
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using UnityEngine;
using Dorvorio.Shared.Models.Internal.DataManagement;

namespace Dorvorio.Pres.MonoBehaviours.UI.Popups.NotificationsChangeLog
{
    public class NotificationsChangeLogPopup : PopupPanel
    {
        [SerializeField] private RectTransform _layout;
        
        [Header("Prefabs"), SerializeField] private ChangeLogHistoryItemUi _historyItemPrefab;
        [SerializeField] private ChangeLogAttributeItemUi _attributeItemPrefab;

        private readonly List<ChangeLogHistoryItemUi> _activeHistoryItems = new List<ChangeLogHistoryItemUi>();
        
        private Pool<ChangeLogHistoryItemUi> _historyItemPool;
        private Pool<ChangeLogAttributeItemUi> _attributeItemPool;

        public override void Init()
        {
            PreferredAlignment = Alignment.Bottom;
            SmartPositionOnUpdate = true;
            
            // Attribute lines are created under _layout, and on release they are hidden and
            // reparented there so they leave the entry that held them.
            _attributeItemPool = new Pool<ChangeLogAttributeItemUi>(() => Instantiate(_attributeItemPrefab, _layout),
                i => { }, i =>
                {
                    i.gameObject.SetActive(false);
                    i.RectTr.SetParent(_layout);
                });
            
            // History entries receive the shared attribute pool at creation; BaseInit ignores any
            // later pool.
            _historyItemPool = new Pool<ChangeLogHistoryItemUi>(() => Instantiate(_historyItemPrefab, _layout)
                .BaseInit(_attributeItemPool),
                i => { }, i => i.gameObject.SetActive(false));
        }

        /// <summary>
        /// Only entries currently on screen are restyled; pooled entries are themed again through
        /// their own Init path when they are reused.
        /// </summary>
        protected override void SetTheme2(IUiStyle style)
        {
            foreach (var item in _activeHistoryItems)
                item.SetTheme(style);
        }

        public void InitChangeLog(DataChangelog changelog)
        {
            _activeHistoryItems.ReturnToPoolAndClear(_historyItemPool);
            
            // Sorted ascending, then each entry is placed first: keys 1, 5, 3 sort to 1, 3, 5, and
            // the repeated SetAsFirstSibling calls leave them in the order 5, 3, 1 from top to
            // bottom.
            var changes = changelog.History.OrderBy(c => c.Key).ToArray();

            foreach (var change in changes)
            {
                var historyItem = _historyItemPool.Get();
                historyItem.Init(changelog.ReferenceDataType, change.Key, change.Value);
                historyItem.RectTr.SetAsFirstSibling();
                historyItem.gameObject.SetActive(true);
                
                _activeHistoryItems.Add(historyItem);
            }
            
            _layout.RebuildLayout();
        }
    }
}
