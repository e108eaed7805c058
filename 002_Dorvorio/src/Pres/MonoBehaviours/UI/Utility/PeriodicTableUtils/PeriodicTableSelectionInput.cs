/*
 * Builds a clickable periodic table with one input for each of 118 elements plus a separate
 * balance entry, lets the user pick entries through the base list-selection logic, and shows
 * details of whichever element is hovered. BaseInit2 builds the inputs once into a dictionary
 * keyed by element. Theming, colouring, enabling and selection lookups all read that dictionary.
 * Each selection change runs RefreshSelectedVisuals, which rebuilds pooled chips for the chosen
 * elements or shows a count label instead. SetInactive and SetInactiveFromXrf disable elements and
 * drop them from the current selection.
 */
using Dorvorio.Core.Utils;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility.PeriodicTableUtils
{
    using Element = TraceElement;
    /// <summary>
    /// Class which defines an input field for displaying and selecting elements in the periodic table.
    /// It is based on the AbstractListSelectionInput class.
    /// </summary>
    public class PeriodicTableSelectionInput : AbstractListSelectionInput<Element, ElementInput>
    {
        public enum ActiveState { Active, SemiActive, Inactive }
        public enum TableColorPalette { Element, Category, Block }
        /// <summary>
        /// These are the enlarged and compact table sizes, and PeriodicTablePopup sizes itself from
        /// MaximizedSize.
        /// </summary>
        public static readonly Vector2 MaximizedSize = new Vector2(541, 344);
        public static readonly Vector2 MinimizedSize = new Vector2(405, 240);
        /// <summary>
        /// Holds one input per element plus the balance entry, filled by SetLayout; looking up an
        /// element that is not in it throws.
        /// </summary>
        private readonly Dictionary<Element, ElementInput> _inputElements = new Dictionary<Element, ElementInput>();
        /// <summary>
        /// Holds the chips currently taken from SelectedPool, so that all of them can be handed
        /// back before the next refresh.
        /// </summary>
        private readonly List<ColoredLabel> _activeSelectedElements = new List<ColoredLabel>();
        public Pool<ColoredLabel> SelectedPool;

        [SerializeField] private RectTransform _elementsLayout;
        /// <summary>
        /// Holds either exactly 118 inputs placed in the scene, indexed by atomic number minus one,
        /// or any other length, in which case the inputs are instantiated from _elementPrefab.
        /// </summary>
        [SerializeField] private ElementInput[] _fixedLayout;
        [SerializeField] private ElementInput _balanceInput;
        
        [Space]
        [SerializeField] private RectTransform _selectedContainer;
        [SerializeField] private TMP_Text _selectedText;
        [SerializeField] private Button _clearSelectionButton;
        [Space]
        [SerializeField] private FadeableElement _specsObject;
        [SerializeField] private GameObject _specsColors;
        [SerializeField] private TMP_Text _specsNumber;
        [SerializeField] private TMP_Text _specsName;
        [SerializeField] private TMP_Text _specsDetails;
        [SerializeField] private Image _specsCategoryColor;
        [SerializeField] private TMP_Text _specsCategory;
        [SerializeField] private Image _specsBlockColor;
        [SerializeField] private TMP_Text _specsBlock;
        [SerializeField] private Image _specsCpkColor;

        [Header("Prefabs")]
        [SerializeField] private ElementInput _elementPrefab;
        [SerializeField] private ColoredLabel _selectedPrefab;

        [Header("Stylables")]
        [SerializeField] private TMP_Text[] _text;


        /// <summary>
        /// Chips for single elements are only drawn in Multiple selection mode.
        /// </summary>
        private bool DisplaySelected => CurrentSelectionType == SelectionType.Multiple;

        protected override void BaseInit2()
        {
            // SetLayout must run first because every later step, including theming, works over
            // _inputElements.
            SetLayout();

            ClearEvents();

            _clearSelectionButton.onClick.AddListener(() => { ClearSelection(); });

            // New chips are created under _selectedContainer, and returning a chip only
            // deactivates it, so chips in the pool keep their parent.
            SelectedPool = new Pool<ColoredLabel>(() => Instantiate(_selectedPrefab, _selectedContainer),
                _ => { },
                o => o.gameObject.SetActive(false));

            // Hidden without a fade so that no details panel flickers in on start.
            _specsObject.HideImmediate();

            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        protected override void SetTheme2(IUiStyle style)
        {
            foreach (var element in _inputElements.Values)
            {
                element.SetTheme(style);
            }

            ComponentStyling.StyleTextKeepSize(_specsNumber, _specsName, _specsName, _specsDetails, _specsCategory, _specsBlock);

            foreach (var text in _text)
            {
                ComponentStyling.StyleText(text);
            }

            // Passing true includes inactive children, so chips sitting unused in the pool are
            // styled as well.
            foreach (var selectedLabel in _selectedContainer.GetComponentsInChildren<ColoredLabel>(true))
            {
                selectedLabel.SetTheme(style);
            }

            ComponentStyling.StyleSelectable(_clearSelectionButton, style);
            ComponentStyling.StyleText(_selectedText);
        }

        private void SetLayout()
        {
            // Any length other than 118 is treated as having no scene layout, and a fresh array is
            // allocated for the instantiated inputs.
            var hasLayout = _fixedLayout.Length == 118;
            if (!hasLayout)
            {
                _fixedLayout = new ElementInput[118];
            }

            ElementInput GetElementInput(Element element)
            {
                // With a scene layout, element number 26 maps to _fixedLayout[25].
                return hasLayout ? _fixedLayout[element.Number - 1] : Instantiate(_elementPrefab, _elementsLayout);
            }

            void AddElementInput(Element element, ElementInput input)
            {
                input.Init(element, !hasLayout);
                // Moving each input to the end keeps sibling order the same as the order of
                // PeriodicTable.All.
                input.transform.SetAsLastSibling();
                // Dictionary.Add throws on a duplicate key, so each element can be registered only
                // once.
                _inputElements.Add(element, input);
                input.OnHoverEnter += () => { ShowSpecs(element); };
                input.OnHoverExit += () => { ShowSpecs(null); };
            }

            foreach (var element in PeriodicTable.All())
            {
                // The balance entry has its own input, which is added after the loop.
                if (element.Equals(PeriodicTable.Balance)) continue;
                var input = GetElementInput(element);
                AddElementInput(element, input);
                // Instantiated inputs are written back into the array, so it ends up indexed the
                // same way as a scene layout.
                _fixedLayout[element.Number-1] = input;
            }

            AddElementInput(PeriodicTable.Balance, _balanceInput);

            // The full list, balance included, is handed to the base list logic.
            InitLayout(PeriodicTable.All());
        }

        /// <summary>
        /// Returns the input already built by SetLayout instead of creating one.
        /// </summary>
        protected override ElementInput GetAndInitUiItem(Element item) => _inputElements[item];

        public void SetInactiveFromXrf()
        {
            BaseInit();
            // Every element except those available in the XRF log is disabled, after BaseInit has
            // run.
            SetInactive(PeriodicTable.All().Except(CuttingsXrfLog.AvailableElements).ToArray());
        }
        
        public void SetInactive(Element[] inactive)
        {
            // Every input is re-enabled first, so each call replaces the previous inactive set
            // instead of adding to it.
            foreach (var e in _inputElements.Values)
            {
                e.SetInteractive(true);
            }
            foreach (var element in inactive)
            {
                _inputElements[element].SetInteractive(false);
            }
            // Disabled elements are removed from the current selection.
            SetSelected(Selection.Except(inactive), false);
        }

        private void ShowSpecs(Element element)
        {
            // A null element, sent on hover exit, hides the panel and stops here.
            var show = element != null;
            _specsObject.SetVisible(show);
            if (!show) return;

            // For the balance entry, only the name line stays visible.
            var isBalance = element.Equals(PeriodicTable.Balance);

            _specsNumber.gameObject.SetActive(!isBalance);
            _specsDetails.gameObject.SetActive(!isBalance);
            _specsCategory.gameObject.SetActive(!isBalance);
            _specsCategoryColor.gameObject.SetActive(!isBalance);
            _specsBlock.gameObject.SetActive(!isBalance);
            _specsBlockColor.gameObject.SetActive(!isBalance);
            _specsCpkColor.gameObject.SetActive(!isBalance);

            _specsNumber.text = element.Number.ToString();
            _specsName.text = element.Symbol;
            // When the symbol and name differ the line reads like "Fe: Iron", and when they match
            // only the symbol is shown.
            if (element.Symbol != element.Name)
            {
                _specsName.text += ": " + element.Name;
            }

            // A group of 0 or less shows "none", which gives text such as "Group: none, Period:
            // 6".
            var group = element.Group > 0 ? element.Group.ToString() : "none";
            _specsDetails.text = $"Group: {group}, Period: {element.Period}";

            _specsCategory.text = PeriodicTable.GetCategoryName(element.Category);
            _specsCategoryColor.color = PeriodicTable.GetCategoryColor(element.Category);

            _specsBlock.text = element.Block.ToString();
            _specsBlockColor.color = PeriodicTable.GetBlockColor(element.Block);

            _specsCpkColor.color = element.Color;
        }

        public void SetColors(TableColorPalette palette)
        {
            foreach (var element in _inputElements.Values)
            {
                element.SetColor(palette);
            }
        }

        public void RefreshSelectedVisuals()
        {
            // Takes a chip from the pool for the element; each removal callback removes that
            // element from the selection.
            void AddSelectedPreview(Element element)
            {
                var selectedPreview = SelectedPool.Get();

                selectedPreview.transform.SetParent(_selectedContainer);
                selectedPreview.transform.SetAsLastSibling();
                selectedPreview.Height = 20;

                _activeSelectedElements.Add(selectedPreview);
                selectedPreview.Init(element, true);
                selectedPreview.OnRemove += () => { RemoveSelected(element); };
                selectedPreview.gameObject.SetActive(true);
                // Moving the clear button to the end after each chip keeps it after all chips.
                _clearSelectionButton.transform.SetAsLastSibling();
            }
            
            // Every chip from the previous refresh goes back to the pool before new ones are
            // drawn.
            ClearSelectedPool();

            var visibleSelected = CurrentSelectionType != SelectionType.None;
            _selectedContainer.gameObject.SetActive(visibleSelected);

            if (visibleSelected)
            {
                // Above 13 selected a count label replaces the chips, so 14 selected shows "14
                // selected".
                var showText = SelectionCount > 13;
                _selectedText.gameObject.SetActive(showText);

                // In other than Multiple mode no chips are drawn, and only the text is set, while
                // the label stays hidden when there are 13 or fewer.
                if (!showText && DisplaySelected)
                {
                    foreach (var element in Selection)
                    {
                        AddSelectedPreview(element);
                    }
                }
                else
                {
                    _selectedText.text = $"{SelectionCount} selected";
                }
            }

            _clearSelectionButton.gameObject.SetActive(HasSelection);
            // Forces the container layout to update in the same frame, so chip positions are
            // correct at once.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_selectedContainer);
        }

        public void OnSetEnlarged(bool large)
        {
            // Enlarging also shows the colour swatches in the details panel.
            _specsColors.SetActive(large);
            foreach (var element in _inputElements.Values)
            {
                element.SetLargeVisuals(large);
            }
        }

        private void ClearSelectedPool()
        {
            foreach (var element in _activeSelectedElements)
            {
                SelectedPool.Return(element);
            }
            _activeSelectedElements.Clear();
        }

        private void ClearInactive()
        {
            foreach (var element in _inputElements.Values)
            {
                element.SetInteractive(true);
            }
        }

        /// <summary>
        /// Drops every subscriber and adds back the refresh handler, so chips keep following the
        /// selection; any outside subscriber must attach again after this call.
        /// </summary>
        public override void ClearEvents()
        {
            OnSelectionChanged = null;
            OnSelectionChanged += _ => { RefreshSelectedVisuals(); };
        }

        public void Clear()
        {
            // Clearing before dropping events lets any change event from ClearSelection still
            // reach the refresh handler.
            ClearSelection();
            ClearEvents();
        }

        public void Reset()
        {
            Clear();
        }
    }
}
