/*
 * Shows a list of ColorLegendItem entries built from named colors, reusing item objects through a
 * pool instead of destroying them. Each InitLayout call first sets up the pool and the optional
 * search wiring if that has not happened yet. It then clears the previous items and takes one item
 * per color into _activeItems. SearchOptions only toggles the visibility of those items,
 * RemoveFromMissingColorGrid drops a single entry by label, and SetTheme and GetActiveLegendItems
 * act on whatever _activeItems holds at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.ColorLegends;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ColorEditor
{
    public class ColorFlexGridLayout : MonoBehaviour
    {
        /// <summary>
        /// Items currently taken from the pool, in display order. Items hidden by the search filter
        /// stay in this list.
        /// </summary>
        private readonly List<ColorLegendItem> _activeItems = new List<ColorLegendItem>();
        private RectTransform _rectTr;
        public RectTransform RectTr => _rectTr ?? (_rectTr = gameObject.GetComponent<RectTransform>());
        private Pool<ColorLegendItem> _itemPool;

        [SerializeField]
        private ColorLegendItem _itemPrefab;

        [Header("Optional search-field")]
        [SerializeField]
        private TMP_InputField _searchField;
        [SerializeField]
        private Button _clearSearchButton;
        
        private bool _baseInited;
        
        /// <summary>
        /// The _baseInited guard makes this run once, so the pool is built once and listeners are
        /// not added twice. A second AddListener would run SearchOptions twice per edit.
        /// </summary>
        private void BaseInit()
        {
            if (_baseInited) return;
            _baseInited = true;
            // New items are instantiated under this object's RectTransform. A returned item is
            // only deactivated, so the pool can hand it out again later.
            _itemPool = new Pool<ColorLegendItem>
            (
                () =>
                {
                    return Instantiate(_itemPrefab, RectTr);
                },
                // onTake:
                _ => {},
                // onReturn:
                item =>
                {
                    item.gameObject.SetActive(false);
                }
            );

            // Optional searching:
            if (_searchField)
            {
                _searchField.onValueChanged.AddListener(SearchOptions);
                // The clear button is wired together with the search field, so it is expected
                // whenever a search field is assigned.
                _clearSearchButton.onClick.AddListener(ClearSearch);
            }
        }

        // Create / update layout:
        public void InitLayout(Dictionary<Guid, NamedColor> colors, List<bool> isEditable = null)
        {
            BaseInit();
            Clear();
            // Sorts by color name, so the Keys and Values arrays below are read in that order. For
            // example, {k1: Red, k2: Blue} yields keys [k2, k1].
            colors = colors.OrderBy(x => x.Value.Name).ToDictionary(pair => pair.Key, pair => pair.Value);

            Guid[] keys = colors.Keys.ToArray();
            var values = colors.Values.ToArray();
            for (var i = 0; i < colors.Count(); i++)
            {
                var item = _itemPool.Get();
                // isEditable is indexed by sorted position, not by the caller's order, and when
                // given it needs at least one entry per color. A null list passes false for every
                // item.
                item.Init(values[i], string.Empty, isEditable != null ? isEditable[i] : false, keys[i]);
                // Moving each item to the end makes the child order match the sorted order.
                item.RectTr.SetAsLastSibling();
                item.gameObject.SetActive(true);
                _activeItems.Add(item);
            }
        }

        public void InitLayout(List<NamedColor> colors, List<bool> isEditable = null)
        {
            BaseInit();
            Clear();

            for (var i = 0; i < colors.Count(); i++)
            {
                var item = _itemPool.Get();
                // This overload keeps the caller's order and gives every item Guid.Empty as its
                // key.
                item.Init(colors[i], string.Empty, isEditable != null ? isEditable[i] : false, System.Guid.Empty);
                item.transform.SetParent(_rectTr);
                item.transform.SetSiblingIndex(i);
                item.gameObject.SetActive(true);
                _activeItems.Add(item);
            }
            // FlexVerticalLayout fix for expanding interactions
            GetComponent<FlexVerticalLayout>().SetChildren(_activeItems.Select(i => i.RectTr()).ToArray(), true);
            // The layout is marked dirty now and again after half a second through InputHandler's
            // timer. Both calls require a FlexVerticalLayout on this GameObject.
            GetComponent<FlexVerticalLayout>().SetLayoutDirty();
            InputHandler.Instance.CallTimer(.5f, GetComponent<FlexVerticalLayout>().SetLayoutDirty );
        }

        public void SetTheme(IUiStyle style)
        {
            // Only items active at call time are styled. Items taken later by InitLayout are not
            // restyled by this call.
            foreach (ColorLegendItem activeItem in _activeItems)
            {
                activeItem.SetTheme(style);
            }

            if (_searchField)
            {
                _searchField.StyleInputField(style);
                _clearSearchButton.StyleButton(style, SelectableStyle.Icon);
            }
        }
        
        public void RemoveFromMissingColorGrid(string attributeValue)
        {
            //This removes the assigned value from the missingColorGridLayout after the mapping is created.
            ColorLegendItem item = _activeItems.FirstOrDefault(legendItem =>
                string.Equals(legendItem.GetLabelText(), attributeValue, StringComparison.OrdinalIgnoreCase));
            // The match is case-insensitive and only the first match is removed, so 'red' removes
            // an item labelled 'Red'. If nothing matches, the grid is left unchanged.
            if (item != null)
            {
                item.gameObject.SetActive(false);
                _activeItems.Remove(item);
            }
        }

        private void ClearSearch()
        {
            SearchOptions(string.Empty);
        }

        private void SearchOptions(string searchText)
        {
            bool clear = searchText.IsNullOrWhitespace();
            // SetTextWithoutNotify keeps ClearSearch from re-entering this method through
            // onValueChanged.
            _searchField.SetTextWithoutNotify(searchText);
            // The clear button is visible only while there is search text.
            _clearSearchButton?.gameObject.SetActive(!clear);
            foreach (ColorLegendItem option in _activeItems)
            {
                // Case-insensitive substring match: 'bl' keeps 'Blue' and 'Black', and empty or
                // whitespace-only text shows every item.
                bool activate = clear || option.GetLabelText().ToLower().Contains(searchText.ToLower());
                option.gameObject.SetActive(activate);
            }
            // The layout is rebuilt immediately so hidden items stop taking space in the same
            // frame.
            UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(RectTr);
        }

        public IEnumerable<ColorLegendItem> GetActiveLegendItems()
        {
            // Returns the live list, not a copy, and it includes items currently hidden by the
            // search filter.
            return _activeItems;
        }

        public void Clear()
        {
            // InitLayout calls this before refilling, so a new layout never stacks onto earlier
            // items.
            _activeItems.ReturnToPoolAndClear(_itemPool);
        }
    }
}
