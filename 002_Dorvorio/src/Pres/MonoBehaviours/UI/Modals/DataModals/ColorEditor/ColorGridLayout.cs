/*
 * Shows a pooled grid of color legend items, one per named color and sorted by name, with an
 * optional search field that hides items whose label lacks the typed text. BaseInit runs lazily on
 * the first InitLayout or AddToColorGrid call. It builds the pool and wires the search controls
 * once. InitLayout empties the grid and refills it, while AddToColorGrid appends one item.
 * _activeItems is the shared list that search, theming, lookup and Clear all walk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.ColorLegends;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ColorEditor
{
    public class ColorGridLayout : MonoBehaviour
    {
        private RectTransform _rectTr;
        private Pool<ColorLegendItem> _itemPool;
        /// <summary>
        /// Cached on first access so GetComponent runs once; pooled items are parented to this
        /// transform.
        /// </summary>
        public RectTransform RectTr => _rectTr ?? (_rectTr = gameObject.GetComponent<RectTransform>());

        [SerializeField]
        private ColorLegendItem _itemPrefab;
        
        [Header("Optional search-field")]
        [SerializeField] private TMP_InputField _searchField;
        private readonly List<ColorLegendItem> _activeItems = new List<ColorLegendItem>();
        [SerializeField] private Button _clearSearchButton;

        private bool _baseInited;

        private void BaseInit()
        {
            if(_baseInited)
                return;
            _baseInited = true;
            
            // Of the pool callbacks, the first creates an item as a child of this grid, the second
            // does nothing and the third deactivates the item.
            _itemPool = new Pool<ColorLegendItem>(
                () =>
                {
                    return Instantiate(_itemPrefab, RectTr);
                },
                (i) => {},
                (i) => 
                {
                    i.gameObject.SetActive(false);
                }
            );
            
            // The clear button is used whenever a search field is assigned, so both must be set
            // together; removing before adding keeps each handler registered once.
            if (_searchField)
            {
                _searchField.onValueChanged.RemoveListener(SearchOptions!);
                _clearSearchButton.onClick.RemoveListener(ClearSearch!);
                _searchField.onValueChanged.AddListener(SearchOptions!);
                _clearSearchButton.onClick.AddListener(ClearSearch!);
            }
        }
        
        public void InitLayout(Dictionary<Guid, NamedColor> colors, List<bool> isEditable = null )
        {
            BaseInit();
            Clear();
            // Sorting by display name sets the grid order, and Keys and Values come from the same
            // dictionary, so index i pairs each color with its own id.
            colors = colors.OrderBy(x => x.Value.Name).ToDictionary(pair => pair.Key, pair => pair.Value);
            
            var colorValues = colors.Values.ToArray();
            var colorId = colors.Keys.ToArray();
            var count = colors.Count();
            for (var i = 0; i < count; i++)
            {
                var item = _itemPool.Get();
                // Editable flags are read by position in the sorted order, not the caller's order,
                // so the list needs at least as many entries as colors; a null list passes false
                // for every item.
                item.Init(colorValues[i], string.Empty, isEditable != null && isEditable[i], colorId[i]);
                // Moving each item to the end of the hierarchy makes sibling order follow the sort
                // even when a pooled item is reused.
                item.RectTr.SetAsLastSibling();
                item.gameObject.SetActive(true);
                _activeItems.Add(item);
            }
        }

        public ColorLegendItem GetSingleActiveItem(string attributeValueName)
        {
            // Exact, case-sensitive match on label text; returns the first match, or null if none.
            return _activeItems.FirstOrDefault(item => string.Equals(item.GetLabelText(), attributeValueName));
        }
        

        public void InitLayout(List<NamedColor> colors, List<bool> isEditable = null)
        {
            BaseInit();
            Clear();
            colors = colors.OrderBy(x => x.Name).ToList();
            var count = colors.Count;
            for (var i = 0; i < count; i++)
            {
                var item = _itemPool.Get();
                // Items built from a plain list carry Guid.Empty as their id.
                item.Init(colors[i], string.Empty, isEditable != null && isEditable[i], Guid.Empty);
                item.RectTr.SetAsLastSibling();
                item.gameObject.SetActive(true);
                _activeItems.Add(item);
            }
        }

        public void SetTheme(IUiStyle style)
        {
            // Only items present now are styled; items added later need another call.
            foreach (var item in _activeItems)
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
            // Whitespace-only text counts as empty and shows every item. Writing the text without
            // notify keeps the field in step when ClearSearch calls this, without re-entering
            // through onValueChanged.
            var inputIsNull = searchText.IsNullOrWhitespace();
            _searchField.SetTextWithoutNotify(searchText);
            _clearSearchButton?.gameObject.SetActive(!inputIsNull);
            
            foreach (var option in _activeItems)
            {
                // Case-insensitive substring match, so "re" keeps "Red" and "Green" but hides
                // "Blue".
                var active = inputIsNull || option.GetLabelText().ToLower().Contains(searchText.ToLower());
                option.gameObject.SetActive(active);
            }
            // Rebuilding now lets the layout close the gaps left by hidden items in this frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(RectTr);
        }

        public ColorLegendItem AddToColorGrid(NamedColor namedColor, bool isEditable)
        {
            BaseInit();
            var item = _itemPool.Get();
            // Appended after the sorted items, without re-sorting or applying the current search
            // filter.
            item.Init(namedColor, string.Empty, isEditable, Guid.Empty);
            item.RectTr.SetAsLastSibling();
            item.gameObject.SetActive(true);
            _activeItems.Add(item);
            return item;
        }
        
        public IEnumerable<ColorLegendItem> GetActiveLegendItems()
        {
            return _activeItems;
        }

        public void Clear()
        {
            // Hands every active item back to the pool and empties the list.
            _activeItems.ReturnToPoolAndClear(_itemPool);
        }
    }
}
