/*
 * Shows a list of menu rows as pooled option items under this transform, with an optional search
 * field that hides rows whose label does not match. InitOptions returns the current items to the
 * pool, takes one item per row in row order, and forwards their sub-menu and action events to
 * OnShowSubMenu and OnAnyAction. It then forces a layout pass and applies the theme. The pool and
 * the search listeners are set up lazily on the first InitOptions call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.MonoBehaviours.UI.Components.OptionsLayout;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.OptionsLayout
{
    public class OptionsLayout : MonoBehaviour
    {
        public RectTransform RectTr => _rectTr ??= GetComponent<RectTransform>();
        
        public float RowHeight { get; set; } = 16;
        
        /// <summary>
        /// Static, so it is shared by every instance and looked up from the UI manager only once.
        /// </summary>
        private static OptionItem ItemPrefab => _itemPrefab ??= UiManager.Instance.PrefabContainer.UiContainer.OptionItemPrefab;
        
        [Header("Optional search-field")]
        [SerializeField] private TMP_InputField _searchField;
        [SerializeField] private Button _clearSearchButton;
        
        private RectTransform _rectTr;
        private static OptionItem _itemPrefab;
        /// <summary>
        /// Keyed by row, so passing the same row instance twice makes Dictionary.Add throw.
        /// </summary>
        private readonly Dictionary<IMenuRow, OptionItem> _activeItems = new();
        private Pool<OptionItem> _itemsPool;
        
        public Action<PopupPanel> OnShowSubMenu;
        public Action OnAnyAction;
        
        private bool _baseInited;
        private void InitBase()
        {
            if (_baseInited)
            {
                return;
            }
            _baseInited = true;
            _itemsPool = new Pool<OptionItem>(() =>
            {
                return Instantiate(ItemPrefab, RectTr);
            }, onGet: i =>
                {
                    i.gameObject.SetActive(true);
                    // Moving each taken item to the end keeps the children in the order the rows
                    // are given.
                    i.transform.SetAsLastSibling();
                }, onReturn: i =>
                    {
                        i.gameObject.SetActive(false);
                    });
            
            if (_searchField)
            {
                _searchField.onValueChanged.AddListener(SearchOptions);
                _clearSearchButton.onClick.AddListener(ClearSearch);
            }
        }

        public void InitOptions(IEnumerable<IMenuRow> rows)
        {
            InitBase();
            Clear();
            
            foreach (var row in rows)
            {
                var item = _itemsPool.Get().Init(row, Alignment.None, RowHeight);
                // OnShowSubMenu is read now, so assigning it after InitOptions does not reach
                // these items.
                item.OnShowSubMenu = OnShowSubMenu;
                // The handler is assigned rather than added, so a pooled item keeps no handlers
                // from earlier calls.
                item.OnAction = () => OnAnyAction?.Invoke();
                _activeItems.Add(row, item);
            }
            // Forces a layout pass now so item sizes and positions are correct within the same
            // frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(RectTr);
            
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        public void SetTheme(IUiStyle style)
        {
            foreach (var item in _activeItems.Values)
            {
                item.SetTheme(style);
            }
            if (_searchField)
            {
                _searchField.StyleInputField(style);
                _clearSearchButton.StyleButton(style, SelectableStyle.Icon);
            }
        }

        private void ClearSearch()
        {
            SearchOptions(string.Empty);
        }
        private void SearchOptions(string searchText)
        {
            // Null, empty or whitespace text counts as cleared and shows every row.
            bool searchWasCleared = searchText.IsNullOrWhitespace();
            
            // Writes the text back without raising onValueChanged, so clearing from the button
            // does not re-enter this method.
            _searchField.SetTextWithoutNotify(searchText);
            _clearSearchButton?.gameObject.SetActive(!searchWasCleared);

            foreach (var pair in _activeItems)
            {
                // Case-insensitive substring match on the row label; hidden items stay in
                // _activeItems and are not returned to the pool.
                var active = searchWasCleared || pair.Key.Label.ToLower().Contains(searchText.ToLower());
                
                pair.Value.gameObject.SetActive(active);
            }
            LayoutRebuilder.ForceRebuildLayoutImmediate(RectTr);
        }

        public void Clear()
        {
            _activeItems.Values.ReturnToPool(_itemsPool);
            _activeItems.Clear();

            // ClearSearch writes to the search field, so it runs only when a search field is set.
            if (_searchField)
            {
                ClearSearch();
            }
        }
    }
}
