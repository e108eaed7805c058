using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput {
    /// <summary>
    /// Base class for an input object which shows a layout of all possible objects/categories, which can be interacted with as a selection.
    /// Contains some flexibility because of SelectionType
    /// </summary>
    public abstract class AbstractListSelectionInput<TItem, TItemUi> : MonoBehaviour where TItemUi : IListItemSelectable {
        /// <summary>
        /// Keyed by item, so an item type needs value equality or stable references; duplicate
        /// items are refused in RegisterItem.
        /// </summary>
        public readonly Dictionary<TItem, TItemUi> UiItems = new Dictionary<TItem, TItemUi>();

        public SelectionType CurrentSelectionType { get; private set; } = SelectionType.Multiple;

        private RectTransform _rectTr;

        /// <summary>
        /// Callback for when the selection has been changed. This includes any kind of ChangeSelected action,
        /// and the manual ClickHandler... It doesn't include any of the Internal ChangeSelected methods
        /// </summary>
        public Action<IEnumerable<TItem>> OnSelectionChanged;

        /// <summary>
        /// Callback for when any item selection has been changed, both through any ChangeSelected, OR internally, OR
        /// manual By UI
        /// </summary>
        public Action<TItem, bool> OnSelectedChanged;

        /// <summary>
        /// Callback for when a single item has been changed manually by the UI.
        /// </summary>
        public Action<TItem, bool> OnSelectedManuallyChanged;

        /// <summary>
        /// Callback when the layout has changed (new items added, relayout..)
        /// </summary>
        public Action OnLayoutRedraw;

        [Header("Search components (optional)")] [SerializeField]
        private TMP_InputField _searchField = default;

        [SerializeField] private Button _clearSearchButton = default;

        private readonly List<TItem> _itemCache = new List<TItem>();
        /// <summary>
        /// Stays null until the first InitLayout, so members that use it without a null check fail
        /// before a layout exists.
        /// </summary>
        private WatchableList<TItem> _selection;


        public RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());
        protected bool HasSearch => _searchField != null && _searchField.enabled;

        protected void TrySetSearchFieldActive(bool active) => _searchField?.gameObject.SetActive(active);

        /// <summary>
        /// All items which are being showcased in this control, regardless of whether they are selected or not.
        /// </summary>
        public IEnumerable<TItem> LayoutItems => UiItems.Keys;

        /// <summary>
        /// All ui's of the items which are being showcased in this control, regardless of whether they are selected or not.
        /// </summary>
        public IEnumerable<TItemUi> LayoutUiItems => UiItems.Values;

        /// <summary>
        /// Amount of items which are being showcased in this control.
        /// </summary>
        public int ItemCount => UiItems.Count;

        /// <summary>
        /// Whether any items are being showcased
        /// </summary>
        public bool HasItems => UiItems.Count > 0;

        public bool HasSelection => SelectionCount > 0;
        public int SelectionCount => _selection?.Count ?? 0;
        public IEnumerable<TItem> Selection => _selection;
        public IEnumerable<TItem> SelectionSorted => GetSelectionSorted();

        /// <summary>
        /// Returns selected items in layout order rather than the order they were picked. The
        /// buffer is copied with ToArray so a later call cannot change a result already handed out.
        /// </summary>
        private IEnumerable<TItem> GetSelectionSorted() {
            if (!HasSelection) {
                // When nothing is selected this is the empty list, or null before any layout.
                return _selection;
            }

            _itemCache.Clear();
            foreach (var item in LayoutItems) {
                if (_selection.Contains(item)) {
                    _itemCache.Add(item);
                }
            }

            return _itemCache.ToArray();
        }

        /// <summary>
        /// Throws before the first InitLayout, because the selection list does not exist yet.
        /// </summary>
        public bool IsSelected(TItem item) => _selection.Contains(item);

        /// <summary>
        /// Sets the selection type to none, single or multiple.
        /// </summary>
        public void SetSelectionType(SelectionType type) {
            // Adjusts the existing selection first, because SetSelected truncates using the old
            // CurrentSelectionType, which is only assigned at the end.
            switch (type) {
                case SelectionType.None:
                    ClearSelection();
                    break;
                case SelectionType.Single:
                    if (HasSelection) {
                        if (SelectionCount > 1) {
                            SetSelected(Selection.First());
                        }
                    } else {
                        // With an empty layout FirstOrDefault gives default; for reference types
                        // AddSelected then ignores the null and nothing is selected.
                        SetSelected(LayoutItems.FirstOrDefault());
                    }

                    break;
                case SelectionType.SingleAndNone:
                    if (HasSelection && SelectionCount > 1) {
                        SetSelected(Selection.First());
                    }

                    break;
                case SelectionType.Multiple:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }

            // Assigned last, so the SetSelected calls above still run under the previous type's
            // truncation rules.
            CurrentSelectionType = type;
        }

        protected bool BaseInited { get; set; }

        /// <summary>
        /// Guarded so search listeners are added once; repeated calls would otherwise stack
        /// duplicate handlers.
        /// </summary>
        protected void BaseInit() {
            if (BaseInited) {
                return;
            }

            BaseInited = true;
            if (HasSearch) {
                _searchField.onValueChanged.AddListener(Search);
                _clearSearchButton.onClick.AddListener(ClearSearch);
            }

            BaseInit2();
        }

        protected abstract void BaseInit2();

        /// <summary>
        /// Layout items without selecting anything.
        /// </summary>
        protected void InitLayout(TItem[] items) {
            BaseInit();
            // The list is made once so its add and remove hooks keep routing into
            // OnSelectedChanged across relayouts.
            if (_selection == null) {
                _selection = new WatchableList<TItem>(i => OnSelectedChanged?.Invoke(i, true),
                    i => OnSelectedChanged?.Invoke(i, false));
            } else {
                _selection.Clear();
            }

            // Clears click handlers from the old UI items so pooled objects stop calling back into
            // items from the previous layout.
            ClearRegisteredItemsAndSelection();
            // Init new items
            foreach (var item in items) {
                var ui = GetAndInitUiItem(item);
                RegisterItem(item, ui);
            }

            // Reapplies the current search text so new items get the same filter as the old ones.
            RefreshSearch();
            OnLayoutRedraw?.Invoke();
        }

        /// <summary>
        /// Layout items, and keep prev selection, only classifying valid items in selection.
        /// </summary>
        protected void InitLayoutKeepSelection(TItem[] items) {
            BaseInit();
            // Stop notifications while redrawing
            var prevHook = OnSelectionChanged;
            OnSelectionChanged = null;

            // Copied before InitLayout empties the selection. A previous selection of {A, B} with
            // new items {B, C} ends as {B}.
            var prevSelection = Selection?.ToArray(SelectionCount);
            InitLayout(items);

            // Make selection intersect with current items
            if (prevSelection != null) {
                // Intersect drops items no longer laid out; SetSelected is then limited again by
                // the current selection type.
                SetSelected(prevSelection.Intersect(LayoutItems));
            }

            RefreshSearch();
            // Redraw notification on end redraw
            OnSelectionChanged = prevHook;
            OnSelectionChanged?.Invoke(Selection);
            OnLayoutRedraw?.Invoke();
        }


        public void SetTheme(IUiStyle style) {
            if (HasSearch) {
                _searchField.StyleInputField(style, false);
                _clearSearchButton.StyleButton(style, SelectableStyle.Icon);
            }

            foreach (var ui in LayoutUiItems) {
                ui.SetTheme(style);
            }

            SetTheme2(style);
        }

        protected abstract void SetTheme2(IUiStyle style);

        /// <summary>
        /// Gets a new UI object with the new item
        /// </summary>
        protected abstract TItemUi GetAndInitUiItem(TItem item);

        /// <summary>
        /// A duplicate is logged and skipped, so its UI object stays unregistered and keeps no
        /// click handler.
        /// </summary>
        protected void RegisterItem(TItem item, TItemUi ui) {
            if (UiItems.ContainsKey(item)) {
                Debug.LogError($"Trying to add duplicate items: {item}");
                return;
            }

            // Adds rather than replaces the handler; ClearRegisteredItemsAndSelection nulls it
            // again before the object is reused.
            ui.OnClicked += () => ItemClicked(ui, item);
            UiItems.Add(item, ui);
            ui.RectTr.gameObject.SetActive(true);
        }

        /// <summary>
        /// Only the dictionary entry goes; the click handler, visuals and any selection of the item
        /// stay as they were.
        /// </summary>
        protected void RemoveItem(TItem item, TItemUi ui) {
            UiItems.Remove(item);
        }


        #region Selecting

        /// <summary>
        /// Selects all interactable visible items.
        /// </summary>
        public void SelectAll(bool invokeChanged = false) => SetSelected(LayoutItems, invokeChanged);

        /// <summary>
        /// <see cref="TrySetSelected(IEnumerable{TItem})"/> with the single item.
        /// </summary>
        public void TrySetSelected(TItem item) => TrySetSelected(new[] { item });

        /// <summary>
        /// Checks if the selection is valid before deciding to change it.
        /// </summary>
        /// <param name="selection"></param>
        public void TrySetSelected(IEnumerable<TItem> selection) {
            // Converts once so the comparison and SetSelected read the same snapshot of a lazy
            // sequence.
            var selectionArray = selection as TItem[] ?? selection?.ToArray();
            if (Selection.EqualsCollection(selectionArray)) {
                return;
            }

            SetSelected(selectionArray);
        }

        /// <summary>
        /// Under SelectionType.None this still selects the item; only clicks respect None.
        /// </summary>
        public void SetSelected(TItem selected) => SetSelected(new[] {selected});


        /// <summary>
        /// Sets the current selection to be only these items. Deselects/selects respectively
        /// </summary>
        /// <param name="movePanel">Scrolls the scroll rect the list sits in so the first selected
        /// item is in view.</param>
        public void SetSelected(IEnumerable<TItem> selection, bool invokeChanged = false, bool movePanel = false) {
            BaseInit();
            // Null input becomes an empty array, so a null selection clears everything and then
            // returns without notifying.
            var selectionArray = selection as TItem[] ?? selection?.ToArray() ?? Array.Empty<TItem>();
            // Deselect current selection
            foreach (var uiItem in LayoutUiItems) {
                uiItem.SetSelectedVisuals(false);
            }

            _selection?.Clear();
            if (selection == null) {
                return;
            }

            // Select the items specified
            if (CurrentSelectionType == SelectionType.Single) {
                // Use only first element in selection
                selection = selectionArray.Take(1);
            }

            // Truncates to at most one item; an empty input stays empty, so this mode allows no
            // selection.
            if (CurrentSelectionType == SelectionType.SingleAndNone) {
                var selectionArray2 = selection as TItem[] ?? selectionArray.ToArray();
                selection = selectionArray2.HasAny() ? selectionArray2.Take(1) : Array.Empty<TItem>();
            }

            foreach (var item in selection) {
                // Items not in the layout or null are dropped silently. Per-item notification is
                // off, so listeners get at most one call below.
                AddSelected(item, false);
            }

            if (movePanel) {
                var first = Selection.FirstOrDefault();
                var scrollRect = GetComponentInParent<ScrollRect>();
                if (first != null && scrollRect && UiItems.TryGetValue(first, out var firstUi)) {
                    scrollRect.ScrollTo(firstUi.RectTr);
                }
            }

            if (invokeChanged) {
                OnSelectionChanged?.Invoke(Selection);
            }
        }


        /// <summary>
        /// Acts only when the state really changes, so repeated calls raise no extra events.
        /// </summary>
        public void ChangeSelected(TItem item, bool setSelected) {
            var currentlySelected = _selection.Contains(item);
            if (setSelected && !currentlySelected) {
                AddSelected(item);
            }

            if (!setSelected && currentlySelected) {
                RemoveSelected(item);
            }
        }

        /// <summary>
        /// Add a single item to be selected.
        /// </summary>
        public void AddSelected(TItem item) => AddSelected(item, true);

        private void AddSelected(TItem item, bool invokeChanged) {
            if (item is null) {
                return;
            }

            if (UiItems.TryGetValue(item, out var ui)) {
                ui.SetSelectedVisuals(true);
                _selection.Add(item);
                if (invokeChanged) {
                    OnSelectionChanged?.Invoke(Selection);
                }
            }
        }


        /// <summary>
        /// Remove a single item from being selected.
        /// </summary>
        public void RemoveSelected(TItem item) => RemoveSelected(item, true);

        private void RemoveSelected(TItem item, bool invokeChanged) {
            if (item is null) {
                return;
            }

            // An unknown item is logged and its selection entry is left unchanged.
            if (!UiItems.TryGetValue(item, out var ui)) {
                Debug.LogError($"Can't find item: {item}");
                return;
            }

            ui.SetSelectedVisuals(false);
            _selection.Remove(item);
            if (invokeChanged) {
                OnSelectionChanged?.Invoke(Selection);
            }
        }

        /// <summary>
        /// Click handler for manual interactions
        /// </summary>
        private void ItemClicked(TItemUi ui, TItem item) {
            // Manual selection
            var doSelect = false;
            // Single clears everything first, so a click always ends with just that item selected;
            // clicking it again clears and reselects it.
            switch (CurrentSelectionType) {
                case SelectionType.Single:
                    // Deselect all
                    foreach (var uiItem in LayoutUiItems) {
                        uiItem.SetSelectedVisuals(false);
                    }

                    _selection.Clear();
                    goto case SelectionType.None;
                case SelectionType.SingleAndNone:
                    // True when the clicked item is not selected yet; other items are cleared so
                    // at most one remains. Clicking the selected item leaves it, and the shared
                    // case below then deselects it.
                    var isNowDeselected = !_selection.Contains(item);
                    if (HasSelection && isNowDeselected) {
                        // Deselect all
                        foreach (var uiItem in LayoutUiItems) {
                            uiItem.SetSelectedVisuals(false);
                        }

                        _selection.Clear();
                    }

                    goto case SelectionType.None;
                case SelectionType.None:
                case SelectionType.Multiple:
                    // Under None a click only ever deselects, so visuals and selection stay empty.
                    doSelect = CurrentSelectionType != SelectionType.None &&
                               !_selection.Contains(item);
                    ui.SetSelectedVisuals(doSelect);
                    if (doSelect) {
                        _selection.Add(item);
                    } else {
                        _selection.Remove(item);
                    }

                    // Raised after the selection update so listeners see the new state.
                    OnSelectionChanged?.Invoke(Selection);
                    OnSelectedManuallyChanged?.Invoke(item, IsSelected(item));
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Clears registered on selection changed events. Used for scene unload.
        /// </summary>
        public virtual void ClearEvents() {
            OnSelectionChanged = null;
            OnSelectedChanged = null;
        }

        public void ForceInvokeSelectionChanged() =>
            OnSelectionChanged?.Invoke(Selection);

        public void ClearSelection() => ClearSelection(true);

        public void ClearSelection(bool invokeChanged) {
            foreach (var ui in UiItems.Values) {
                ui.SetSelectedVisuals(false);
            }

            _selection?.Clear();
            if (invokeChanged) {
                OnSelectionChanged?.Invoke(Selection);
            }
        }

        #endregion


        #region Search

        private void SetFilteredLayout(IEnumerable<TItem> items) {
            var itemsArray = items as TItem[] ?? items.ToArray();
            foreach (var itemToUi in UiItems) {
                // Items are compared with object.Equals, matching how the dictionary keys items.
                // Each UI item is scanned against the whole filter, so cost grows with items times
                // matches.
                var has = itemsArray.HasAny(i => Equals(i, itemToUi.Key));
                itemToUi.Value.RectTr.gameObject.SetActive(has);
            }
        }

        public void ClearSearch() => Search(string.Empty);

        protected void RefreshSearch() {
            if (!HasSearch) {
                return;
            }

            Search(_searchField.text);
        }

        private void Search(string searchText) {
            if (!HasSearch) {
                return;
            }

            // A whitespace-only search counts as clear, shows every item and resets the field text
            // to empty.
            var isClear = searchText.IsNullOrWhitespace();
            _clearSearchButton?.gameObject.SetActive(!isClear);

            if (isClear) {
                SetFilteredLayout(LayoutItems);
                _searchField?.SetTextWithoutNotify(string.Empty);
                OnSearched(string.Empty);
                return;
            }

            // Subclasses receive the lowercased text, so MatchesSearch must compare
            // case-insensitively by lowering its own side too.
            var lower = searchText.ToLower();
            SetFilteredLayout(FilteredSelected());
            OnSearched(searchText);


            IEnumerable<TItem> FilteredSelected() {
                // Copies the keys so a match check cannot break iteration over the dictionary.
                foreach (var item in LayoutItems.ToArray()) {
                    if (MatchesSearch(item, lower)) {
                        yield return item;
                    }
                }
            }
        }

        protected virtual void OnSearched(string searchText) {
        }

        /// <summary>
        /// Every subclass with an enabled search field must override this, or the first non-empty
        /// search throws.
        /// </summary>
        protected virtual bool MatchesSearch(TItem item, string searchText) {
            throw new NotImplementedException("MatchesSearch isn't implemented");
        }

        #endregion


        protected void ClearRegisteredItemsAndSelection() {
            // Unregister previous events
            foreach (var uiToItem in UiItems) {
                var ui = uiToItem.Value;
                ui.OnClicked = null;
            }

            UiItems.Clear();
            // Runs with notification on, so a relayout reports an empty selection unless listeners
            // were detached first.
            ClearSelection();
        }
    }
}
