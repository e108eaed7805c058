/*
 * A popup that lists the attribute columns of one GridModel group as toggles, with a search box to
 * filter them. Init sets up a pool of toggle items. SetSettings sends the active items back to the
 * pool and takes one per attribute name, keyed by name in _items so the search can show or hide
 * them.
 */
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.Utils;
using Dorvorio.Pres.Theme;
using Sirenix.Utilities;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.MapObjectList
{
    public class MapObjectListSettingsPopup : PopupPanel
    {
        [SerializeField] private InputField _searchField;
        [SerializeField] private RectTransform _itemsLayout;
        [SerializeField] private ScrollRect _scrollRect;

        private readonly Dictionary<string, MultiSelectionHierarchyItemUi> _items = new Dictionary<string, MultiSelectionHierarchyItemUi>();
        private Pool<MultiSelectionHierarchyItemUi> _itemsPool;

        public override void Init()
        {
            InitContent(RectTr.GetChild(0).RectTr());

            // The pool creates items under _itemsLayout, turns them on when taken and turns them
            // off when returned.
            _itemsPool = new Pool<MultiSelectionHierarchyItemUi>(() =>
                Instantiate(AppManagers.UiManager.Instance.UiContainer.MapObjectListSettingsTogglePrefab, _itemsLayout),
                i => i.gameObject.SetActive(true),
                i => i.gameObject.SetActive(false)
            );

            _searchField.onValueChanged.AddListener(FilterAttributes);
        }

        public void SetSettings(GridModel.Group section)
        {
            // Resetting the text first calls FilterAttributes with an empty string, which turns
            // every filtered-out item back on, so the activeSelf check below returns all of them
            // to the pool.
            _searchField.text = string.Empty;

            // Clear existing
            _items.Clear();
            foreach (var button in _itemsLayout.GetComponentsInChildren<MultiSelectionHierarchyItemUi>())
            {
                if (button.gameObject.activeSelf)
                    _itemsPool.Return(button);
            }

            // Init new
            foreach (var name in section.AttributeNames)
            {
                var attribute = section.Columns[name];
                var uiItem = _itemsPool.Get().Init(attribute);
                // Pooled items keep their old place among siblings, so each one is moved to the
                // end to follow the AttributeNames order.
                uiItem.transform.SetAsLastSibling();

                // Dictionary.Add throws if an attribute name appears twice.
                _items.Add(name, uiItem);
            }

            LayoutRebuilder.ForceRebuildLayoutImmediate(_itemsLayout);
        }

        protected override void SetTheme2(IUiStyle style)
        {
            _searchField.StyleInputField(style, 12, true);
            _scrollRect.StyleScrollRect(style, false);

            // Includes inactive pooled items, so they also carry the current style when they are
            // reused.
            foreach (var item in _itemsLayout.GetComponentsInChildren<MultiSelectionHierarchyItemUi>(true)) {
                item.SetTheme(style);
            }
        }

        private void FilterAttributes(string searchText)
        {
            // Whitespace-only search text counts as empty and shows every item.
            if (searchText.IsNullOrWhitespace())
            {
                foreach (var uiItem in _items.Values)
                    uiItem.gameObject.SetActive(true);

                return;
            }

            foreach (var pair in _items)
            {
                // Keeps items whose attribute name contains the search text, ignoring case.
                pair.Value.gameObject.SetActive(pair.Key.ToLower().Contains(searchText.ToLower()));
            }
        }
    }
}
