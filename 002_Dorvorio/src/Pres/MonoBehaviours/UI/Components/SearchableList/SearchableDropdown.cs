/*
 * A dropdown control that shows the chosen option as a label when closed, and when open shows a
 * text field that filters a scrollable TableView of options. SetOptions stores the full option
 * list, rebuilds the filtered list and picks a default. Typing opens the list, and FilterList
 * narrows _filteredOptions by a case-insensitive substring match, recording in _optionIndex which
 * full-list index each visible row stands for. SearchableListDataSource feeds the filtered list to
 * the TableView and sends clicked rows to SetValue. SetValue maps the row back through
 * _optionIndex, raises OnValueChanged on a change, then closes the list and clears the filter.
 * SetTheme and SetOptions run InitComponents lazily, while SetValue does nothing until it has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Filters;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.UI.Components.Styling;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables.PanelComponents.SearchableList;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using JetBrains.Annotations;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Tacticsoft;
using KeyCode = UnityEngine.KeyCode;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.SearchableList
{
    public class SearchableDropdown : Selectable
    {
        #region Components of the dropdown setup

        private RectTransform _rectTr;
        [SerializeField] private CanvasGroup _canvasGroup;

        [SerializeField] private Button _dropdownButton;
        [SerializeField] private TMP_InputField _inputField;
        [SerializeField] private LabeledSymbol _placeholder;
        [SerializeField] private FadeableElement _placeholderFader;
        [SerializeField] private Image _dropdownArrow;

        [Space]
        [SerializeField] private Image _contentBg;
        [SerializeField] private TweenHeightElement _contentHeightTweener;
        /// <summary>
        /// Nested canvas that gets its own sorting order, so the open list can draw above
        /// neighbouring UI.
        /// </summary>
        [SerializeField] private Canvas _tableViewOuterCanvas;
        [SerializeField] private TableView _tableView;
        [SerializeField] private ScrollRect _scrollRect;

        [Header("Prefabs and shapes")]
        [SerializeField] private MonoBehaviours.UI.Dockables.PanelComponents.SearchableList.SearchableDropdownItem _itemPrefab;

        #endregion

        #region Fields

        /// <summary>
        /// Shared empty arrays keep OptionsString and Options non-null before the first SetOptions
        /// call.
        /// </summary>
        private static readonly string[] _emptyOptionsString = Array.Empty<string>();
        private static readonly ILabelPair[] _emptyOptions = Array.Empty<ILabelPair>();

        private SearchableListDataSource _dataSource;
        /// <summary>
        /// Receives the index into the full Options array, not the filtered row index.
        /// </summary>
        public Action<int> OnValueChanged;
        private Action _onDestroying;

        // Properties
        public RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());
        public RectTransform DropdownContent => _contentHeightTweener.RectTr;
        /// <summary>
        /// Reads OptionsString, which ResetOptions empties while leaving Options as it was, so this
        /// can be false while Options still holds the old entries.
        /// </summary>
        public bool HasOptions => OptionsString.HasContent();
        /// <summary>
        /// Setting this also closes the list, and it dims the control to alpha 0.8 while it is not
        /// interactable.
        /// </summary>
        public bool IsInteractable
        {
            get => _canvasGroup.interactable;
            set
            {
                _canvasGroup.interactable = value;
                _canvasGroup.blocksRaycasts = value;
                _canvasGroup.alpha = value ? 1f : .8f;
                SetOpen(false);
            }
        }

        // State
        private bool _isOpen;
        private bool _hasGraphics;
        /// <summary>
        /// True while the open list is placed above the control instead of below it, as decided in
        /// SetOpen.
        /// </summary>
        private bool _drawReversed;
        private bool _isInitialized;
        private Color _iconColor;
        public string[] OptionsString { get; private set; } = _emptyOptionsString;
        public ILabelPair[] Options { get; private set; } = _emptyOptions;
        /// <summary>
        /// The same list instance is handed to the data source, so replacing its contents changes
        /// what the TableView shows.
        /// </summary>
        private readonly WatchableList<ILabelPair> _filteredOptions = new WatchableList<ILabelPair>();
        /// <summary>
        /// Maps a visible row index to an index in Options. Without a filter it is the identity
        /// mapping, for example {0:0, 1:1, 2:2}.
        /// </summary>
        private readonly Dictionary<int, int> _optionIndex = new Dictionary<int, int>();
        /// <summary>
        /// Set to -1 by ResetOptions, so it can hold an index that matches no option.
        /// </summary>
        public int ValueIndex { get; private set; }
        public string ValueText => ValueOption?.Label;
        public ILabelPair ValueOption => Options.GetFixedValue(ValueIndex);

        public static float ElementHeight => 20f;

        // Cache
        private bool _applyingOption;
        /// <summary>
        /// Reused buffer for FilterList matches, cleared after each use to avoid allocating a new
        /// list on every keystroke.
        /// </summary>
        private readonly List<ILabelPair> _filterCache = new List<ILabelPair>();

        #endregion

        #region Init

        /// <summary>
        /// Wires listeners and the data source once. If no prefab references were serialized, it
        /// builds the whole widget in code from UiContainer prefabs.
        /// </summary>
        private void InitComponents()
        {
            // The flag is set before any other work because SetTheme, called at the end, calls
            // back into this method. The flag stops that call from recursing.
            if (_isInitialized) return;
            _isInitialized = true;
            // A null button is taken as the sign that the serialized references are missing, so
            // every component is created here instead.
            if (_dropdownButton == null)
            {
                print($"SearchableDropdown is not initialized with prefab");
                _canvasGroup = gameObject.EnsureComponent<CanvasGroup>();

                // Dropdown button
                var dropdownButton = UiSetupProvider.CreateUiElement<Image>("DropdownButton", RectTr);
                dropdownButton.type = Image.Type.Sliced;
                _dropdownButton = dropdownButton.gameObject.AddComponent<Button>();
                _dropdownButton.RectTr().Stretch();

                _inputField = Instantiate(AppManagers.UiManager.Instance.UiContainer.InputFieldTmp, _dropdownButton.RectTr());
                Destroy(_inputField.GetComponent<Image>());
                _inputField.RectTr().Stretch();
                _placeholder = Instantiate(AppManagers.UiManager.Instance.UiContainer.LabeledSymbolPrefab, _dropdownButton.RectTr());
                _placeholder.RectTr.Stretch();
                _placeholderFader = _placeholder.EnsureComponent<FadeableElement>();
                _placeholderFader.HiddenAlpha = .8f;

                var dropdownArrow = UiSetupProvider.NewImageObject("Arrow", _inputField.RectTr(), Color.white).rectTransform;
                _dropdownArrow = dropdownArrow.GetComponent<Image>();
                _dropdownArrow.preserveAspect = true;
                dropdownArrow.pivot = new Vector2(1, .5f);
                dropdownArrow.anchorMin = Vector2.right;
                dropdownArrow.anchorMax = Vector2.one;
                dropdownArrow.ResetOffset();
                dropdownArrow.anchoredPosition = Vector2.left * 5;
                dropdownArrow.sizeDelta = Vector2.one * ElementHeight;

                // Content, Tables and Scroll

                _contentHeightTweener = Instantiate(AppManagers.UiManager.Instance.UiContainer.TableViewPrefab, RectTr).gameObject.AddComponent<TweenHeightElement>();
                _tableViewOuterCanvas = _contentHeightTweener.gameObject.EnsureComponent<Canvas>();
                _tableViewOuterCanvas.overrideSorting = true;
                _tableViewOuterCanvas.sortingOrder = 2;
                // A Canvas with override sorting needs its own GraphicRaycaster for its children
                // to receive pointer clicks.
                _contentHeightTweener.gameObject.AddComponent<GraphicRaycaster>();

                // Default placement hangs the list from the control's bottom edge with a top
                // pivot, 2 units below. SetOpen may later flip this.
                DropdownContent.pivot = new Vector2(.5f, 1);
                DropdownContent.anchorMin = Vector2.zero;
                DropdownContent.anchorMax = Vector2.right;
                DropdownContent.localPosition = Vector3.down * 2f;
                _tableView = DropdownContent.GetChild(0).GetComponent<TableView>();
                _scrollRect = _tableView.GetComponent<ScrollRect>();
                _scrollRect.RectTr().ResetOffset();
                _scrollRect.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;
                _scrollRect.content.GetComponent<VerticalLayoutGroup>().spacing = 0;
                _contentBg = DropdownContent.EnsureComponent<Image>();
                _contentBg.type = Image.Type.Sliced;
                _contentBg.raycastTarget = false;
                _contentBg.sprite = LocalApplicationSettings.UiElements.InputElementFill;
            }

            _dropdownButton.onClick.AddListener(ToggleOpen);
            _inputField.Select();

            // Placeholder                
            _placeholder.Init(new IconLabelPair(string.Empty), null);

            // Initialize dropdown arrow
            _dropdownArrow.raycastTarget = true;
            // The arrow gets its own click trigger, so clicking it toggles the list like the
            // button does.
            _dropdownArrow.EnsureComponent<EventTrigger>().SetTriggerEvent(EventTriggerType.PointerClick, () => { SetOpen(!_isOpen); });

            _dataSource = new SearchableListDataSource(this, _itemPrefab, _filteredOptions);
            _tableView.dataSource = _dataSource;

            // Any text change opens the list and refilters it.
            _inputField.onValueChanged.AddListener((value) =>
            {
                SetOpen(true);
                FilterList(value);
            });

            _filteredOptions.OnValueChanged += () => { _tableView.RequestDataReload(); };
            // Starts closed without animation, so the list does not visibly collapse on creation.
            SetOpen(false, false);
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        /// <summary>
        /// Calls InitComponents first, so styling can be applied before SetOptions. The
        /// dropdownStyle parameter is not read here.
        /// </summary>
        public void SetTheme(IUiStyle style, DropdownStyle dropdownStyle = DropdownStyle.Regular)
        {
            InitComponents();
            _dropdownButton.StyleButton(style);
            _dropdownArrow.color = style.IconColor;
            _contentBg.color = style.UiDark;
            _placeholder.SetTheme(style);
            _inputField.StyleInputField(style);
            // Turns off the input field's own transition so it does not tint over the button
            // styling.
            _inputField.transition = Selectable.Transition.None;
            _scrollRect.StyleScrollRect(style);
        }

        #endregion

        #region On Update

        [UsedImplicitly]
        private void Update()
        {
            if (!_isInitialized) return;
            // Enter, while the input field is focused and at least one row is visible, picks
            // visible row 0, which is the first match of the current filter.
            if (UnityEngine.Input.GetKeyUp(KeyCode.Return) || UnityEngine.Input.GetKeyUp(KeyCode.KeypadEnter))
            {
                if (EventSystem.current.currentSelectedGameObject == _inputField.gameObject && _optionIndex.HasAny())
                {
                    SetValue(0);
                }
            }
        }

        #endregion

        #region Interface

        public void SetOptions(IEnumerable<string> options, int defaultValue = 0)
        {
            // Passes arrays through without copying and materializes any other sequence.
            SetOptions(options as string[] ?? options.ToArray(), defaultValue);
        }

        public void SetOptions(string[] options, int defaultValue = 0)
        {
            // Each string becomes a plain label pair. A null array stays null and reaches the
            // overload below.
            var converted = options?.Select(o => (ILabelPair)new IconLabelPair(o)).ToArray();
            SetOptions(converted, defaultValue);
        }

        public void SetOptions(ILabelPair[] options, int defaultValue = 0)
        {
            // A null list only makes sure the components exist, and leaves the current options and
            // value untouched.
            if (options == null)
            {
                InitComponents();
                return;
            }

            _hasGraphics = options.HasAny(o => o.Type == LabelPairType.Color || o.Type == LabelPairType.Icon);
            // When already initialized, this sets ValueIndex to -1, so the SetValue below always
            // counts as a change and raises OnValueChanged. On the very first call, ValueIndex
            // keeps its initial 0 instead.
            ResetOptions();

            _filteredOptions.ReplaceAllWith(options);
            Options = options;
            OptionsString = options.Select(o => o.Label).ToArray();
            _optionIndex.Clear();

            if (!_isInitialized) InitComponents();

            ResetFilter();
            SetOpen(false, false);

            // Set value if options are given
            if (options.HasAny())
            {
                // Negative defaults are clamped to 0. A default past the end is not in
                // _optionIndex, so SetValue ignores it and no value is selected.
                SetValue(Mathf.Max(0, defaultValue));
            }

            // The open height is based on the full option count, not the filtered count: 5 options
            // give 5 × 20 = 100 units.
            _contentHeightTweener.ExpandedHeight = (options.Length) * ElementHeight;
        }

        public void SetDropdownButtonInteractable(bool interactable)
        {
            if (_dropdownButton != null) _dropdownButton.interactable = interactable;
        }

        /// <summary>
        /// Example: Options "Apple", "Banana", "Grape" and the search "ap" match Apple and Grape.
        /// That gives _optionIndex {0:0, 1:2}, so clicking row 1 selects index 2.
        /// </summary>
        private void FilterList(string search)
        {
            if (_applyingOption)
            {
                return;
            }

            // Blank or whitespace-only input restores the full list instead of matching everything
            // by substring.
            if (search.IsNullOrWhitespace()) ResetFilter();
            else
            {
                _optionIndex.Clear();
                _filterCache.Clear();

                for (var i = 0; i < Options.Length; i++)
                {
                    var option = Options[i];
                    if (option != null && option.Label.ToLower().Contains(search.ToLower()))
                    {
                        _filterCache.Add(option);
                        // The key is the row the match will occupy in the filtered list. The value
                        // is its position in Options.
                        _optionIndex.Add(_filterCache.Count - 1, i);
                    }
                }

                _filteredOptions.ReplaceAllWith(_filterCache, false);
                _filterCache.Clear();
            }

            _tableView.RequestDataReload();
        }

        /// <summary>
        /// Restores the full list with an identity row mapping and empties the search text.
        /// </summary>
        public void ResetFilter()
        {
            _optionIndex.Clear();
            _filteredOptions.ReplaceAllWith(Options, false);

            for (var i = 0; i < OptionsString.Length; i++)
            {
                _optionIndex.Add(i, i);
            }

            _inputField.text = string.Empty;
        }

        public void ResetOptions()
        {
            if (!_isInitialized) return;
            // Options itself is kept. Only the string view and the selection are cleared, which
            // makes HasOptions false until SetOptions runs again.
            OptionsString = _emptyOptionsString;
            ValueIndex = -1;
            ResetFilter();
        }

        public void ClearEvents()
        {
            OnValueChanged = null;
        }

        /// <summary>
        /// Matches by exact string equality. When nothing matches, it optionally falls back to the
        /// first option and otherwise leaves the value unchanged.
        /// </summary>
        public void TrySetValue(string value, bool setFirstOnFailure = false)
        {
            // SetValue reads its argument as a row through _optionIndex. With no active filter
            // that mapping is the identity, so an OptionsString index selects itself.
            var index = GetIndex(OptionsString, value);
            if (index >= 0) SetValue(index);
            else if (setFirstOnFailure) SetValue(0);
        }

        /// <summary>
        /// Returns the first index whose string equals value by ordinal ==, or -1 when there is
        /// none or the array is empty.
        /// </summary>
        public static int GetIndex(string[] array, string value)
        {
            for (var i = 0; i < array.Length; i++)
            {
                if (array[i] == value) return i;
            }

            return -1;
        }

        /// <summary>
        /// Takes a visible row index, for example from a clicked cell or the Enter key, not a
        /// full-list index. Rows with no entry in _optionIndex are ignored.
        /// </summary>
        public void SetValue(int valueIndex)
        {
            if (!_isInitialized || valueIndex < 0) return;
            
            if (!HasOptions || !_optionIndex.ContainsKey(valueIndex))
            {
                return;
            }

            if (_applyingOption)
            {
                return;
            }

            _applyingOption = true;

            // Clears the search text without raising onValueChanged, so the listener does not
            // reopen and refilter the list.
            _inputField.SetTextWithoutNotify(string.Empty);

            var previousIndex = ValueIndex;
            var actualIndex = _optionIndex[valueIndex];
            ValueIndex = actualIndex;

            // OnValueChanged fires only when the resolved option differs from the previous one.
            // Reselecting the current option still closes the list and refreshes the label.
            if (!actualIndex.Equals(previousIndex))
            {
                OnValueChanged?.Invoke(ValueIndex);
            }

            SetOpen(false);
            ResetFilter();
            // The label shows the chosen option, taken from the full Options array via ValueIndex.
            _placeholder.Init(ValueOption);

            _applyingOption = false;
        }

        #endregion

        #region Handling Interaction with Dropdown

        private void ToggleOpen() => SetOpen(!_isOpen);

        /// <summary>
        /// The input field is only active while the list is open. The closed control shows the
        /// placeholder label instead, which fades back in on close.
        /// </summary>
        private void SetOpen(bool open, bool tween = true)
        {
            _isOpen = open;

            _inputField.gameObject.SetActive(open);
            if (open)
            {
                EventSystem.current.SetSelectedGameObject(_inputField.gameObject);
            }
            
            _contentHeightTweener.SetExpanded(open, tween);
            _dropdownArrow.rectTransform.TweenRotateArrowIcon(open, tween);
            _placeholderFader.SetVisible(!open);
            
            if (open)
            {
                _inputField.Select();
                // A click outside both the list and the button closes the list.
                InputHandler.Instance.SetClickOutside(() =>{ SetOpen(false); }, DropdownContent, _dropdownButton.RectTr());

                var contentHeight = _contentHeightTweener.GetExpandedHeight();
                var rectBounds = RectTr.GetRectBounds();
                // When the Bottom value of the control's rect bounds is smaller than the expanded
                // list height, the list is anchored to the top edge with a bottom pivot so it
                // grows upward. Otherwise it hangs below with a top pivot.
                _drawReversed = rectBounds.Bottom < contentHeight;
                DropdownContent.pivot = new Vector2(.5f, _drawReversed ? 0 : 1);
                DropdownContent.anchorMin = new Vector2(0, _drawReversed ? 1 : 0);
                DropdownContent.anchorMax = new Vector2(1, _drawReversed ? 1 : 0);
                DropdownContent.anchoredPosition = Vector2.zero;
                DropdownContent.ResetOffset();
            }
        }

        /// <summary>
        /// Selecting the control, for example through UI navigation, opens it and focuses the
        /// search field.
        /// </summary>
        public override void OnSelect(BaseEventData eventData)
        {
            _inputField.Select();
            SetOpen(true);
        }

        #endregion

        #region Cleanup

        [UsedImplicitly]
        private void OnDestroy()
        {
            _onDestroying?.Invoke();
        }

        #endregion
    }

    /// <summary>
    /// Adapter that presents the dropdown's shared filtered list to the TableView, with a fixed row
    /// height and pooled cells.
    /// </summary>
    class SearchableListDataSource : ITableViewDataSource
    {
        public WatchableList<ILabelPair> Elements;
        private readonly SearchableDropdown _dropdown;
        private SearchableDropdownItem _cellPrefab;

        public SearchableListDataSource(SearchableDropdown dropdown, SearchableDropdownItem prefab, WatchableList<ILabelPair> elements)
        {
            _dropdown = dropdown;
            Elements = elements;

            if (prefab == null) Debug.Log($"SearchableDropdown {dropdown.name} is missing a prefab");
            // Falls back to the UiContainer item prefab when none was assigned.
            _cellPrefab = prefab != null ? prefab : AppManagers.UiManager.Instance.UiContainer.SearchableDropdownItemPrefab;
        }

        public int GetNumberOfRowsForTableView(TableView tableView)
        {
            return Elements.Count();
        }

        public float GetHeightForRowInTableView(TableView tableView, int row)
        {
            return SearchableDropdown.ElementHeight;
        }

        public TableViewCell GetCellForRowInTableView(TableView tableView, int row)
        {
            // Cells are pooled by reuse identifier. A recycled cell keeps the click handler it got
            // when created, so the handler is only attached to new cells.
            var cell = tableView.GetReusableCell(_cellPrefab.reuseIdentifier) as SearchableDropdownItem;

            if (!cell)
            {
                cell = GameObject.Instantiate(_cellPrefab);
                cell.name = "Item";
                cell.OnClicked = _dropdown.SetValue;
            }

            var element = Elements.ElementAt(row);
            // The cell is given its filtered row index. SetValue maps that index back to Options
            // through _optionIndex when the cell is clicked.
            cell.Init(element, row);

            return cell;
        }
    }
}
