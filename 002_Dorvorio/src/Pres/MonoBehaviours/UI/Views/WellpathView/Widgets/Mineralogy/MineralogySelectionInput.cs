/*
 * Shows a pick list of minerals, a lithotype selector and a specs panel for the hovered or last
 * selected mineral. SetSourceWithLitho rebuilds the layout only when the mineral set changes.
 * Group entries and their children come from two pools, and the "other phases" group uses one
 * fixed serialized instance. The selection handler keeps a group and its children from being
 * selected together, and it tracks the mineral that the specs panel falls back to when hover ends.
 * Layout rebuilds run on a short timer so they happen after group expansion and reparenting have
 * settled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Mineralogy;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Input;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.Utils;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Widgets.Mineralogy
{
    public class MineralogySelectionInput: AbstractListSelectionInput<Mineral, IMineralInput>
    {
        [SerializeField] private LithotypeSelectionInput _lithotypes;
        /// <summary>
        /// Groups go here. Single minerals also go here when any group is present; otherwise they
        /// go into _singlesGridLayout.
        /// </summary>
        [SerializeField] [Space] private RectTransform  _groupsLayout;
        [SerializeField] private RectTransform  _singlesGridLayout;
        [SerializeField] private RectTransform  _othersLayout;
        /// <summary>
        /// This one scene instance always serves the "other phases" group. It is never pooled, so
        /// ClearLayout only hides it.
        /// </summary>
        [SerializeField] private MineralGroupInput _othersMineralGroupInput;
        [SerializeField] [Header("Specs")] private Image _specsColorPreview;
        [SerializeField] private TMP_Text _specsNameLabel;
        [SerializeField] private TMP_Text _specsFormulaLabel;
        [SerializeField] private RectTransform _specsExpandedContent;
        
        [SerializeField] [Space] private TMP_Text _descriptionHeader;
        [SerializeField] private TMP_Text _descriptionText;
        [SerializeField] private TMP_Text _paragenesisHeader;
        [SerializeField] private TMP_Text _paragenesisText;

        
        [SerializeField] [Space] private Button _expandSpecsButton;
        [SerializeField] private TMP_Text _expandSpecsHintText;
        [SerializeField] private Image _expandSpecsArrow;
        [SerializeField] private ScrollRect _specsInfoTextScrollRect;
        [SerializeField] private Image[] _specsInfoTextScrollIndicators;

        [SerializeField] [Space] private Image[] _borders;

        [SerializeField] [Space] private MineralInput _inputPrefab;
        [SerializeField] private MineralGroupInput _groupInputPrefab;
        
        /// <summary>
        /// Pooled inputs are parked here while not in use.
        /// </summary>
        [SerializeField] private RectTransform _poolContainer;
        private Pool<MineralInput> _inputPool;
        private Pool<MineralGroupInput> _groupInputPool;
        
        /// <summary>
        /// Falls back to Lithotypes.Bulk when the lithotype selector has nothing selected.
        /// </summary>
        public Lithotype SelectedLithotype => _lithotypes.Selection.FirstOrDefault() ?? Lithotypes.Bulk;
        public Action<Lithotype> OnSelectedLithotypeChanged;

        private MineralogyDisplayData _displayData;
        /// <summary>
        /// Set per source to _groupsLayout or _singlesGridLayout. GetSingle uses it when parenting
        /// a single mineral.
        /// </summary>
        private RectTransform _mainLayout;
        
        public UiWidget Widget { get; set; }

        private readonly string _ibsum = "Lorem ipsum dolor sit amet, consectetur adipiscing elit. Pellentesque vel aliquam ligula. Quisque sodales nulla quis diam egestas ultricies. Aenean maximus dignissim dui et gravida. In laoreet fringilla egestas. Curabitur tempor dolor maximus justo efficitur posuere. ";
        
        protected override void BaseInit2()
        {
            // Makes repeated runs a no-op, so the pools are not recreated and listeners such as
            // the expand button's are not added twice.
            if (_inputPool != null)
                return;

            // The last callback moves an item under _poolContainer, hides it and clears its
            // hover-enter handler, so a reused input does not report the previous mineral.
            _inputPool = new Pool<MineralInput>(() => Instantiate(_inputPrefab, 
                _singlesGridLayout), _ => { }, ui =>
                {
                    ui.transform.SetParent(_poolContainer);
                    ui.gameObject.SetActive(false);
                    ui.OnHoverEnter = null;
                });
            
            // Group inputs are set up with BaseInit on creation. Their last callback also clears
            // their contents, so children from an earlier layout do not remain.
            _groupInputPool = new Pool<MineralGroupInput>(() => 
                Instantiate(_groupInputPrefab, _groupsLayout).BaseInit(),
                _ => { }, ui =>
                {
                    ui.transform.SetParent(_poolContainer);
                    ui.gameObject.SetActive(false);
                    ui.OnHoverEnter = null;
                    ui.Clear();
                });

            // The lithotype picker allows one choice and starts at Bulk. Any change is forwarded
            // with the resolved SelectedLithotype rather than the raw selection.
            _lithotypes.SetSelectionType(SelectionType.Single);
            _lithotypes.SetSelected(Lithotypes.Bulk);
            _lithotypes.OnSelectionChanged = _ => OnSelectedLithotypeChanged?.Invoke(SelectedLithotype);
            
            _othersMineralGroupInput.BaseInit();

            _expandSpecsButton.onClick.AddListener(ToggleSpecsExpanded);
            
            // This stays wired after ClearEvents, because ClearEvents clears only the public
            // callbacks.
            OnSelectedChanged = SelectedChanged;

            return;
        }

        protected override void SetTheme2(IUiStyle style)
        {
            foreach (var ui in LayoutUiItems)
            {
                ui.SetTheme(style);
            }
            
            _specsNameLabel.StyleTextKeepSize();
            _specsFormulaLabel.StyleTextKeepSize();
            _specsFormulaLabel.SetAlpha(0.8f);

            new[] { _descriptionHeader, _descriptionText, _paragenesisHeader, _paragenesisText }.StyleTextKeepSize();
            _expandSpecsButton.SetSelectableColors(SelectableStyle.Icon);
            // Borders use the icon color at half opacity, and the scroll indicators use the dark
            // UI color.
            var borderColor = style.IconColor.Alpha(0.5f);
            foreach (var border in _borders)
            {
                border.color = borderColor;
            }
            _specsInfoTextScrollRect.StyleScrollRect(style);
            foreach (var indicator in _specsInfoTextScrollIndicators)
            {
                indicator.color = style.UiDark;
            }
            
            _lithotypes.SetTheme(style);
        }

        private void ClearLayout()
        {
            // Makes sure the pools exist before anything is returned to them.
            BaseInit();

            _othersMineralGroupInput.gameObject.SetActive(false);

            foreach (var ui in LayoutUiItems)
            {
                var mineral = ui as MineralInput;
                if(mineral != null)
                    _inputPool.Return(mineral);
                
                var group = ui as MineralGroupInput;
                // The fixed "other phases" group is excluded because it did not come from the
                // pool.
                if(group != null && group != _othersMineralGroupInput)
                    _groupInputPool.Return(group);
            }
        }
        
        public void SetSource(IEnumerable<Mineral> availableMinerals, MineralogyDisplayData displayData)
        {
            // Passing no lithotype counts hides the lithotype selector.
            SetSourceWithLitho(availableMinerals, displayData, null);
        }

        public void SetSourceWithLitho(IEnumerable<Mineral> availableMinerals, MineralogyDisplayData displayData,
            Dictionary<Lithotype,int> numberByType)
        {
            _displayData = displayData;
            var availableArr = availableMinerals as Mineral[] ?? availableMinerals.ToArray();
            // A single group entry among the minerals is enough to switch the main layout from the
            // grid to the group list.
            var hasGroups = availableArr.FirstOrDefault(m => m.IsGroup) != null;
            
            _mainLayout = hasGroups ? _groupsLayout : _singlesGridLayout;
            // The layout is rebuilt only when EqualsCollection reports that the minerals differ
            // from the current items, so an unchanged source keeps its inputs.
            if (!availableArr.EqualsCollection(LayoutItems))
            {
                SetLayout(availableArr);
            }

            // Keeps only the selected minerals that are still available. If Selection is null,
            // null is passed on.
            var selection = Selection?.Intersect(availableArr).ToArray();
            SetSelected(selection, false);
            
            var hasLitho = numberByType != null;
            _lithotypes.gameObject.SetActive(hasLitho);
            if(!hasLitho)
                return;

            // Re-applies the current lithotype, or Bulk if none is selected, before the counts per
            // lithotype are shown.
            var selectedType = _lithotypes.Selection.FirstOrDefault() ?? Lithotypes.Bulk;
            _lithotypes.SetSelected(selectedType);
            _lithotypes.SetCutNumberRatios(numberByType);
        }

        public void SetLayout(Mineral[] minerals)
        {
            // Cleared so the specs panel cannot fall back to a mineral from the previous layout.
            _lastSelected = null;
            ClearLayout();
            InitLayout(minerals);
            
            foreach (var layout in new[] { _groupsLayout, _singlesGridLayout, _othersLayout })
            {
                // Each container is shown only if InitLayout placed at least one child in it.
                layout.gameObject.SetActive(layout.childCount > 0);
            }
            
            DirtyLayout();

            // Starts the specs panel on the first mineral, because no selection exists yet to fall
            // back to.
            SetSpecsElement(minerals.GetFirst());
        }

        private void DirtyLayout()
        {
            // Deferred by 0.1 seconds, and also triggered when any group expands or collapses.
            // Only containers that are active at that moment are rebuilt.
            InputHandler.Instance.CallTimer(0.1f, () =>
            {
                CheckLayout(_groupsLayout);
                CheckLayout(_singlesGridLayout);
                CheckLayout(_othersLayout);
            });
            
            return;

            void CheckLayout(RectTransform layout)
            {
                if (layout.gameObject.activeSelf)
                    LayoutRebuilder.ForceRebuildLayoutImmediate(layout);
            }
        }

        protected override IMineralInput GetAndInitUiItem(Mineral item)
        {
            var ui = GetInternal();
            SetupHover(ui, item);

            return ui;
            
            IMineralInput GetInternal() =>
                item switch
                {
                    MineralGroup group => GetGroup(group),
                    _ => GetSingle(item)
                };

            IMineralInput GetGroup(MineralGroup group)
            {
                // The "other phases" group is recognized by matching its name, not by reference.
                var isOthers = group.Name == Dorvorio.Pres.MonoBehaviours.UI.Utility.Mineralogy.Mineralogy.OtherPhasesGroup.Name;
                var pool = isOthers ? 
                        _othersMineralGroupInput : 
                        _groupInputPool.Get();
                var groupInput = pool.Init(group, 
                        _displayData.GetDisplayName(group), isOthers);
                // Expanding or collapsing a group changes its height, so the enclosing layouts are
                // rebuilt.
                groupInput.IsExpanded.OnValueChanged = DirtyLayout;

                if (!isOthers)
                {
                    SetParentSibling(groupInput.RectTr, _groupsLayout);
                }
                else
                {
                    // The fixed instance keeps its own scene parent and only needs to be shown
                    // again after ClearLayout hid it.
                    groupInput.gameObject.SetActive(true);
                }
                
                foreach (var child in group.Children)
                {
                    var pool2 = _inputPool.Get();
                    // The last argument is true when the child has the same name as its group.
                    var childInput = pool2.Init(child,
                        _displayData.GetDisplayName(child), child.Name == group.Name);
                    SetupHover(childInput, child);
                    
                    // Hover-expansion is turned on only for groups with more than three children.
                    // For example, four children turn it on and three do not.
                    childInput.ExpandOnHoverActive = group.Children.Length > 3;
                    SetParentSibling(childInput.RectTr, groupInput.ChildLayout);
                    // Each child is registered as an item in its own right, so it can be selected
                    // apart from its group.
                    RegisterItem(child, childInput);
                }
                
                return groupInput;
            }

            IMineralInput GetSingle(Mineral single)
            {
                var singleInput = _inputPool.Get().Init(single, 
                    _displayData.GetDisplayName(single));
                SetParentSibling(singleInput.RectTr, _mainLayout);
                
                return singleInput;
            }
            
            void SetupHover(IMineralInput hoverUi, Mineral mineral)
            {
                if (hoverUi is not HoverHandler hover)
                    return;

                void SetElement() => SetSpecsElement(mineral);
                void RemoveElement() => SetSpecsElement(null);
                hover.OnHoverEnter = SetElement;
                hover.OnHoverExit = RemoveElement;
            }

            // Appending as the last sibling keeps the on-screen order the same as the order in
            // which items are created.
            static void SetParentSibling(RectTransform rectTr, RectTransform parent)
            {
                rectTr.SetParent(parent);
                rectTr.SetAsLastSibling();
            }
        }
        
        private bool _stopRecursive;
        private Mineral _lastSelected;
        private void SelectedChanged(Mineral mineral, bool isSelected)
        {
            // ChangeSelected calls made inside this handler are ignored while it runs, so
            // correcting a parent or child does not restart the handler.
            if (_stopRecursive)
                return;
            _stopRecursive = true;

            if (isSelected)
            {
                // Selecting a group clears its children, and selecting a child clears its parent,
                // so a group and its members are never both selected through this handler.
                if (mineral is MineralGroup group)
                {
                    foreach (var mineralChild in group.Children)
                    {
                        ChangeSelected(mineralChild, false);
                    }
                }
                else
                {
                    var parent = mineral.Parent;
                    if(parent != null)
                        ChangeSelected(parent, false);
                }
            }
            else if (mineral.Parent is not null)
            {
                // On deselection the parent is selected only if every child still reads as
                // selected. For example, deselecting child A of a group {A, B} leaves A
                // unselected, so the parent ends up deselected.
                ChangeSelected(mineral.Parent, mineral.Parent.Children.All(IsSelected));
            }
            
            // Records the mineral just selected. On deselection it records the last remaining
            // selection, or null, for the specs panel to fall back to.
            _lastSelected = isSelected ? mineral : Selection.LastOrDefault();
            _stopRecursive = false;
        }

        private bool _specsIsExpanded;

        private void ToggleSpecsExpanded()
        {
            SetSpecsExpanded(!_specsIsExpanded);
        }

        private void SetSpecsExpanded(bool expanded)
        {
            _specsIsExpanded = expanded;
            _specsExpandedContent.gameObject.SetActive(expanded);
            _expandSpecsHintText.text = expanded ? "Show less" : "Show more";
            // The arrow is drawn at 180 degrees when expanded and at 0 degrees when collapsed.
            _expandSpecsArrow.rectTransform.RotateArrowIcon(expanded, 0f, 180f);
        }

        private void SetSpecsElement(Mineral mineral)
        {
            // A null mineral comes from hover exit. The panel then shows the last selected
            // mineral; with none, it keeps its current content.
            if (mineral == null)
                mineral = _lastSelected;
            if(mineral == null)
                return;
            
            Widget.RectTr.SetPivot(Vector2.zero);
            
            _specsColorPreview.color = mineral.Color;
            _specsNameLabel.text = _displayData.GetDisplayName(mineral);
            // Formula, description and paragenesis come from optional delegates, and a missing
            // delegate gives an empty string.
            _specsFormulaLabel.text = _displayData.GetFormula?.Invoke(mineral) ?? string.Empty;

            _descriptionHeader.text = _displayData.DescriptionHeader;
            _descriptionText.text = _displayData.GetDescription?.Invoke(mineral) ?? string.Empty;
            _paragenesisText.text = _displayData.GetParagenesis?.Invoke(mineral) ?? string.Empty;

            _specsFormulaLabel.gameObject.SetActive(!_specsFormulaLabel.text.IsNullOrWhitespace());
            _descriptionHeader.gameObject.SetActive(!_descriptionHeader.text.IsNullOrWhitespace());
            _descriptionText.gameObject.SetActive(!_descriptionText.text.IsNullOrWhitespace());
            // The paragenesis header depends on the paragenesis text, so it is hidden whenever
            // that text is blank.
            _paragenesisHeader.gameObject.SetActive(!_paragenesisText.text.IsNullOrWhitespace());
            _paragenesisText.gameObject.SetActive(!_paragenesisText.text.IsNullOrWhitespace());
            // The scroll area is shown only when the description or the paragenesis text is
            // visible.
            _specsInfoTextScrollRect.gameObject.SetActive(
                _descriptionText.gameObject.activeSelf || _paragenesisText.gameObject.activeSelf);
            
            // Rebuilding right away makes the text blocks and the formula row take their new sizes
            // in the same frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_descriptionText.rectTransform);
            LayoutRebuilder.ForceRebuildLayoutImmediate(_paragenesisText.rectTransform);
            LayoutRebuilder.ForceRebuildLayoutImmediate(_specsFormulaLabel.rectTransform.parent.RectTr());
        }

        public override void ClearEvents()
        {
            // Only the public callbacks are cleared. The internal OnSelectedChanged handler stays
            // in place.
            OnSelectionChanged = null;
            OnSelectedLithotypeChanged = null;
        }

        public void ClearAllSelection()
        {
            // Resets the lithotype to Bulk and clears the mineral selection.
            _lithotypes.SetSelected(Lithotypes.Bulk);
            ClearSelection();
        }
    }
}
