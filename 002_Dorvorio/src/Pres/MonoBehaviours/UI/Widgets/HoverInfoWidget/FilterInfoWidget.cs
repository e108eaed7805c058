/*
 * Shows which data types currently have active filters, as a short list of icon-and-label rows
 * that each carry a result count. The widget subscribes to the filter manager's toggle event at
 * init and rebuilds the whole list on every toggle. Each rebuild returns all rows to a pool, takes
 * back up to five, and adds an "And N more" line when more filters are active. Rows come from a
 * pool whose create callback parents them under the items container and whose return callback only
 * deactivates them. Theme styling is applied at init, and again to any rows present when the theme
 * changes.
 */
using System;
using System.Collections.Generic;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Widgets.HoverInfoWidget
{
    public class FilterInfoWidget : UiWidget
    {
        protected override RectTransform ClosingTarget => MainCanvas.MainTaskbar.MenuBar.GetMenuButton("Widgets");

        [SerializeField]
        private Image _backgroundImage;
        [SerializeField]
        private TMP_Text _cappedDisplayText;
        [SerializeField]
        private TMP_Text _noActiveFilterIndicator;
        [SerializeField]
        private TMP_Text _header;
        [SerializeField]
        private RectTransform _itemsContainer;

        [Header("Prefabs")]
        [SerializeField]
        private LabeledSymbol _itemPrefab;

        private Pool<LabeledSymbol> _itemPool;

        private readonly List<LabeledSymbol> _activeItems = new List<LabeledSymbol>();
        /// <summary>
        /// Cap on visible rows: the loop in RefreshActiveFilters stops once this many rows exist,
        /// and the overflow text counts the rest.
        /// </summary>
        private int _maxDisplayCount = 5;

        private FilterManager FilterManager => FilterManager.Instance;

        protected override UiWidget InitWidget()
        {
            // Subscribed before the first refresh, so every later toggle rebuilds the list.
            FilterManager.OnFilterToggled += RefreshActiveFilters;
            // Starts in the empty state, with only the placeholder visible, until
            // RefreshActiveFilters decides what to show.
            _cappedDisplayText.gameObject.SetActive(false);
            _header.gameObject.SetActive(false);
            _itemsContainer.gameObject.SetActive(false);
            _noActiveFilterIndicator.gameObject.SetActive(true);

            // onGet does nothing and onReturn hides the row, so SetLabeledSymbol has to reactivate
            // each row it takes from the pool.
            _itemPool = new Pool<LabeledSymbol>(
                create: () => Instantiate(_itemPrefab, _itemsContainer),
                onGet: _ => { },
                onReturn: i => i.gameObject.SetActive(false));
            SetTheme2(ApplicationSettings.Theme.UiStyle);
            // One refresh at init, so filters that were already active before the widget existed
            // are listed immediately.
            RefreshActiveFilters();
            return this;
        }

        protected override void SetTheme2(IUiStyle style)
        {
            _backgroundImage.color = style.WidgetBackgroundColor;
            _backgroundImage.sprite = style.UiElements.ButtonFill;
            _backgroundImage.type = Image.Type.Tiled;
            _cappedDisplayText.StyleText(TextType.Regular);
            _noActiveFilterIndicator.StyleText(TextType.Regular);
            _noActiveFilterIndicator.SetAlpha(0.5f);
            foreach (var item in _activeItems)
                item.SetTheme(style);
        }

        private void RefreshActiveFilters()
        {
            // Rows go back to the pool first, so the cap check below counts from zero on every
            // refresh.
            ClearItems();
            var activeDataTypes = new List<DataType>();
            _noActiveFilterIndicator.text = "No filters applied";
            // A data type counts as active when it has at least one active filter. This list only
            // decides between the empty state and the list; the rows themselves come from
            // GetActiveFilterInfo.
            foreach (var dataTypeContent in ContentManager.Instance.AllDataTypeContents)
            {
                if (FilterManager.GetActiveFilterCount(dataTypeContent.DataType) > 0)
                    activeDataTypes.Add(dataTypeContent.DataType);
            }

            if (activeDataTypes.Count == 0)
            {
                _noActiveFilterIndicator.gameObject.SetActive(true);
                _header.gameObject.SetActive(false);
                _itemsContainer.gameObject.SetActive(false);
                return;
            }
            _noActiveFilterIndicator.gameObject.SetActive(false);
            _header.gameObject.SetActive(true);
            _itemsContainer.gameObject.SetActive(true);
            var activeFiltersInfo = FilterManager.GetActiveFilterInfo();
            // The count is checked after each add, so at most _maxDisplayCount rows are built;
            // with 8 active filters and a cap of 5, rows 1 to 5 are built and the loop breaks.
            foreach (var activeFilterInfo in activeFiltersInfo)
            {
                SetLabeledSymbol(activeFilterInfo);
                if (_activeItems.Count == _maxDisplayCount)
                    break;
            }

            // Overflow is measured against the full info list rather than the rows built, so 8
            // filters with a cap of 5 gives "And 3 more".
            var cappedResults = activeFiltersInfo.Count > _maxDisplayCount;
            _cappedDisplayText.gameObject.SetActive(cappedResults);
            if (cappedResults)
            {
                _cappedDisplayText.text = $"And {activeFiltersInfo.Count - _maxDisplayCount} more";
                // Moved to the end of its parent's child order, so it follows any siblings in a
                // layout group.
                _cappedDisplayText.rectTransform.SetAsLastSibling();
            }
            // Forces the layout to update in the same frame, after children were toggled and
            // added.
            LayoutRebuilder.ForceRebuildLayoutImmediate(RectTr);
        }

        private void SetLabeledSymbol(ActiveFilterInfo activeFilterInfo)
        {
            // The icon is looked up by the data type's name string.
            var sprite = activeFilterInfo.DataType.ToString().TryGetSprite();
            // The label reads as the filter name followed by its result count in parentheses, for
            // example "Name (12)".
            var iconLabelPair = new IconLabelPair(activeFilterInfo.Name + $" ({activeFilterInfo.ResultCount})", sprite);
            var newNearbyItem = _itemPool.Get().Init(iconLabelPair);
            newNearbyItem.gameObject.SetActive(true);
            _activeItems.Add(newNearbyItem);
        }

        private void ClearItems()
        {
            // Hands every active row back to the pool and empties the list, so a refresh starts
            // with no rows.
            _activeItems.ReturnToPoolAndClear(_itemPool);
        }

        public override Models.ApplicationSettings.Layout.WidgetPrefs GetDefaultPrefs()
        {
            return new Models.ApplicationSettings.Layout.WidgetPrefs(true, false, Vector2.zero);
        }
    }
}
