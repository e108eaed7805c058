/*
 * Hosts a floating panel for choosing minerals from one selection target's data. AssignTarget
 * stores the target, shows its source file name and fetches its minerals grouped by filter name.
 * When there is more than one group, it shows a filter list whose selection calls ApplyFilter.
 * ApplyFilter rebuilds the mineral list for one group, keeps whatever stays selected, restores the
 * target's selection and sends later selection and lithotype changes back to the target. The panel
 * width depends on whether the group holds mineral groups, and the scroll area follows the list
 * height up to a cap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Mineralogy;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using LogType = Dorvorio.Models.WellLogs.LogType;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Dorvorio.Models.WellLogs;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Startup;
using Sirenix.Utilities;
using ListSelectionInput = Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Widgets.Mineralogy {
    public class MineralogyWidget : UiWidget, ISelectionWidget
    {
        [SerializeField] private RoundedRect _bg;
        [SerializeField] private Button  _clearButton;
        [SerializeField] private Button _selectAllGroupsButton;
        [SerializeField] private TMP_Text _selectAllGroupsButtonText;
        [SerializeField] private Button _selectAllChildrenButton;
        [SerializeField] private Button _ratiosTrigger;
        [SerializeField] private RectTransform _mainFilters;
        [SerializeField] private Components.ListSelectionInput.ListSelectionInput _filters;
        [Space]
        [SerializeField] private ScrollRect _selectionScrollRect;
        [SerializeField] private MineralogySelectionInput _selectionInput;
        [SerializeField] private TMP_Text _sourceText;

        private ISelectionTarget _target;

        public MineralogySelectionInput SelectionInput => _selectionInput;
        public string ActiveFilter { get; private set; }
        public PlotItemType ItemType => PlotItemType.Mineral;
        public UiWidget Widget => this;

        protected override Vector2 PreferredPivot => Vector2.zero;

        /// <summary>
        /// ApplyFilter uses the first width when the active group has no mineral groups and the
        /// second when it has.
        /// </summary>
        private float _gridLayoutWidth = 382f;
        private float _groupsLayoutWidth = 375f;

        private bool _hasGroups;
        /// <summary>
        /// GetReGroupItemParent places filter labels that match any of these names in _mainFilters.
        /// All other labels stay in the filter list.
        /// </summary>
        private string[] _mainFilterNames = new[]{
            "Total minerals",
            "Grouped",
            "Ungrouped"
        };
        
        /// <summary>
        /// Filled by AssignTarget and maps each filter name to its plot items. ApplyFilter and both
        /// select-all buttons read the entry named by ActiveFilter.
        /// </summary>
        private Dictionary<string, IEnumerable<IPlotItem>> _availableMinerals;

        protected override UiWidget InitWidget()
        {
            void SetSelectionTypeComponents(Components.ListSelectionInput.SelectionType type)
            {
                var multi = type == Components.ListSelectionInput.SelectionType.Multiple;
                _clearButton.gameObject.SetActive(multi);
            }
            
            _bg.CornerBoxRadius = new RoundedRect.BoxRadius(16);
            
            _selectAllGroupsButton.onClick.AddListener(SelectAllGroups);
            _selectAllChildrenButton.onClick.AddListener(SelectAllChildren);
            _clearButton.onClick.AddListener(SelectionInput.ClearAllSelection);
            _clearButton.gameObject.SetActive(false);
            
            // Shows the clear button only while something is selected.
            _selectionInput.OnSelectionChanged += ss => _clearButton.gameObject.SetActive(ss.Any());
            
            _filters.GetParentOverride = GetReGroupItemParent;
            
            _ratiosTrigger.EnsureComponent<EventTrigger>().SetHoverEvents(ShowRatios);
            
            _filters.SetSelectionType(Components.ListSelectionInput.SelectionType.Single);
            _selectionInput.SetSelectionType(Components.ListSelectionInput.SelectionType.Multiple);

            SetSelectionTypeComponents(_selectionInput.CurrentSelectionType);
            
            SelectionInput.Widget = this;
            
            // The scroll area height is recomputed whenever the selection list changes size.
            _selectionInput.EnsureComponent<RectTransformDimensionChangeWatcher>().OnDimensionsChanged = OnSelectionLayoutSizeChanged;
            
            SetTheme2(ApplicationSettings.Theme.UiStyle);
            return this;
        }
        
        protected override void SetTheme2(IUiStyle style)
        {
            _bg.color = style.UiDark;
            
            _clearButton.StyleSelectable(style);
            _selectAllGroupsButton.StyleSelectable(style);
            _selectAllChildrenButton.StyleSelectable(style);
            _ratiosTrigger.StyleSelectable(style);
            
            _filters.SetTheme(style);
            _selectionScrollRect.StyleScrollRect(style);
            _selectionInput.SetTheme(style);
            
            _sourceText.StyleText(TextType.TinyLabel);
            _selectAllGroupsButtonText.StyleText(TextType.Regular);
            
            _sourceText.SetAlpha(0.8f);
        }

        /// <summary>
        /// Each key must be a Mineral, or the cast throws. Keys with no item in the list, and items
        /// that are not MineralInput, are skipped.
        /// </summary>
        public void SetValueRatios(Dictionary<IPlotItem,float> values)
        {
            foreach (var kvp in values)
            {
                if (SelectionInput.UiItems.TryGetValue((Mineral)kvp.Key, out var input))
                {
                    if (input is MineralInput mi)
                    {
                        mi.AssignValueRatio(kvp.Value);
                    }
                }
            }
        }
        
        /// <summary>
        /// Receives the hover state from the ratios trigger and passes it on to each laid-out
        /// MineralInput.
        /// </summary>
        private void ShowRatios(bool ratiosOn)
        {
            foreach (var input in SelectionInput.LayoutUiItems)
            {
                if (input is MineralInput i)
                {
                    i.SetShowValueRatio(ratiosOn);
                }
            }
        }

        /// <summary>
        /// SelectionInput's selection and events are cleared, and the clear-button handler is
        /// attached again, before any data from the new target is loaded.
        /// </summary>
        public void AssignTarget(ISelectionTarget target)
        {
            _target = target;
        
            ActiveFilter = "";
            
            SelectionInput.ClearEvents();
            SelectionInput.ClearSelection();
            
            _selectionInput.OnSelectionChanged += ss => _clearButton.gameObject.SetActive(ss.Any());
            
            // A null target only hides the source label. The filters and the mineral list keep
            // their previous content.
            var sourceActive = target != null;
            _sourceText.gameObject.SetActive(sourceActive);
            
            if (target != null)
            {
                // One particular combined file name is shown as a fixed pair of file names
                // instead. Other targets show their file name, or an empty label when it is null.
                if (target.Source.FileData.FileName == "QEMSCAN combined")
                {
                    _sourceText.text = "CUTTINGS_QEMSCAN_1.CSV and CUTTINGS_QEMSCAN_RAW_1.CSV";
                }
                else
                {
                    _sourceText.text = target.Source.FileData.FileName ?? "";
                }
                
                _availableMinerals = target.GetAvailableData();

                // Filters appear only with two or more groups. For example, with a single group
                // the filter rows stay hidden, and that group is still opened by the call below.
                var hasFilters = _availableMinerals.Count > 1;
                
                _filters.gameObject.SetActive(hasFilters);
                _mainFilters.gameObject.SetActive(hasFilters);
                
                if (hasFilters)
                {
                    _filters.SetLayout(_availableMinerals.Keys);
                    // Assigned rather than added, so each new target replaces the previous
                    // handler. Only the first selected filter counts, and an empty selection
                    // changes nothing.
                    _filters.OnSelectionChanged = selection =>
                    {
                        var sel = selection.ToArray();

                        if (sel.HasContent())
                        {
                            ApplyFilter(sel[0].Label);
                        }
                    };
                    
                }

                // Opens the first group. First throws if the dictionary is empty.
                ApplyFilter(_availableMinerals.Keys.First());
            }
        }

        private RectTransform GetReGroupItemParent(IconLabelPair item)
        {
            var label = item.Label;
            return _mainFilterNames.Contains(label) ? _mainFilters : _filters.RectTr;
        }

        /// <summary>
        /// Does nothing without a target or with a blank name. An unknown name is logged as an
        /// error and ignored. Events are cleared and bound again further down, so the handlers
        /// point at the current target.
        /// </summary>
        public void ApplyFilter(string filterName)
        {
            if (_target == null)
                return;
            
            if (filterName.IsNullOrWhitespace())
                return;

            if (!_availableMinerals.ContainsKey(filterName))
            {
                Debug.LogError("Can't find a mineral-section named " + filterName);
                return;
            }

            ActiveFilter = filterName;
            
            RectTr.SetPivot(Vector2.up);

            // Null and non-mineral items are dropped before the cast. The result is built into an
            // array once, so later steps don't rerun the query.
            var all = _availableMinerals[filterName]
                .Where(i=>i != null && i.ItemType == PlotItemType.Mineral)
                .Cast<Mineral>();
            
            var arr = all as Mineral[] ?? all.ToArray();
            
            // Keeps only the current selections that exist in the new group. For example, selected
            // A and B with a group holding only A leaves A. With no current selection the result
            // is empty.
            var intersection = SelectionInput.Selection?.Intersect(arr) ?? Array.Empty<Mineral>();
            
            _filters.SetSelected(new IconLabelPair(filterName));
            _selectionInput.SetSelected(intersection);
            
            SelectionInput.SetSelectionType(_target.SelectionType);
            
            Dictionary<Lithotype, int> dict = null;

            // Lithotype cut counts are gathered only for this data type. For every other type,
            // dict stays null.
            if (_target.Data is CuttingsQemscanLogMain qem)
            {
                dict = Lithotypes.All.ToDictionary(lithotype => lithotype, lithotype => qem.GetTotalCutNumbersByLitho(lithotype));
            }
            
            SelectionInput.SetSourceWithLitho(arr, GetDisplayData(), dict);
            
            SetValueRatios(_target.GetValueRatios());
            
            // Restores the target's own selection, keeping only items of the mineral type.
            SelectionInput.SetSelected(_target.Selection?.Where(i=>i.ItemType == ItemType).Cast<Mineral>());
            
            SelectionInput.ClearEvents();
            // Each selection change is sent to the target with the selected lithotype's name. A
            // lithotype change resends the target's existing selection with the new name.
            SelectionInput.OnSelectionChanged += selection => _target.SetSelection(selection as Mineral[] ?? selection?.ToArray(), SelectionInput.SelectedLithotype.Name);
            _selectionInput.OnSelectionChanged += ss => _clearButton.gameObject.SetActive(ss.Any());
            
            SelectionInput.OnSelectedLithotypeChanged += lithotype => _target.SetSelection(_target.Selection, lithotype.Name);

            // True when any item in the group is a mineral group. This flag picks the panel width,
            // the button label and whether the select-children button shows.
            _hasGroups = arr.FirstOrDefault(m=>m.IsGroup) != null;
            
            Resize(new Vector2(_hasGroups ? _groupsLayoutWidth : _gridLayoutWidth, RectTr.sizeDelta.y), true);
            
            _selectAllGroupsButtonText.text = _hasGroups ? "Select all groups" : "Select all";

            _selectAllChildrenButton.gameObject.SetActive(_hasGroups);
        }

        /// <summary>
        /// Picks the name and description lookups by the source's log type. Xrd gets a display name
        /// and description only. QemScan also gets a formula, a description header and paragenesis.
        /// Any other type returns null.
        /// </summary>
        private MineralogyDisplayData GetDisplayData()
        {
            var source = _target.Source;

            switch (source.FileData.Type)
            {
                case LogType.Xrd:
                    return new MineralogyDisplayData
                    {
                        GetDisplayName = i => _target.Data.OverrideName(_target.Source, i),
                        GetDescription = Dorvorio.Pres.MonoBehaviours.UI.Utility.Mineralogy.Mineralogy.XrdStandards.GetDescription
                    };
                case LogType.QemScan:
                    return new MineralogyDisplayData
                    {
                        GetDisplayName = i => _target.Data.OverrideName(_target.Source, i),
                        GetFormula = QemscanResources.GetFormula,
                        DescriptionHeader = "Group description",
                        GetDescription = QemscanResources.GetGroupDescription,
                        GetParagenesis = QemscanResources.GetParagenesis
                    };
            }

            return null;
        }
        
        /// <summary>
        /// Selects every item of the active group, then forces the change event so the target
        /// receives the new selection. ActiveFilter must name a loaded group, or the dictionary
        /// lookup throws.
        /// </summary>
        private void SelectAllGroups()
        {
            var all = _availableMinerals[ActiveFilter].Cast<Mineral>();
            SelectionInput.SetSelected(all);
            SelectionInput.ForceInvokeSelectionChanged();
        }

        /// <summary>
        /// Selects the children of every mineral group in the active group. Minerals that are not
        /// groups add nothing.
        /// </summary>
        private void SelectAllChildren()
        {
            var all = _availableMinerals[ActiveFilter].Cast<Mineral>();

            SelectionInput.SetSelected(all.Where(m=>m.IsGroup).SelectMany(m=>((MineralGroup)m).Children));
            
            SelectionInput.ForceInvokeSelectionChanged();
        }

        /// <summary>
        /// The scroll area height follows the list height up to a cap. For example, a 400-unit list
        /// gives 250 and a 120-unit list gives 120.
        /// </summary>
        private void OnSelectionLayoutSizeChanged()
        {
            const float maxHeight = 250;
            _selectionScrollRect.RectTr().SetDeltaHeight(Mathf.Min(maxHeight, _selectionInput.RectTr.Height()));
            DirtyKeepInBounds();
        }
    }

    /// <summary>
    /// Holds the lookups the selection list uses to label and describe minerals. Fields left unset
    /// stay null, for example GetFormula for Xrd sources.
    /// </summary>
    public class MineralogyDisplayData
    {
        public string[] Sources;
        
        public Func<Mineral, string> GetDisplayName;
        public Func<Mineral, string> GetFormula;
        public string DescriptionHeader;
        public Func<Mineral, string> GetDescription;
        public Func<Mineral, string> GetParagenesis;
    }
}
