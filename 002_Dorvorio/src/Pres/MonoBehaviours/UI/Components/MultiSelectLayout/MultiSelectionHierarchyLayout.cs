/*
 * Shows a dropdown of selectable string values, split on a separator into nested, collapsible
 * groups, with a text filter that narrows the list. InitLayout builds a tree of Group nodes from
 * the strings and keeps every group and item model in _allItems. BuildHierarchy flattens a tree
 * depth-first, skipping the contents of closed groups, into the rows handed to the base table
 * view. Filtering builds a second tree from only the matching values but reuses the same item
 * models, so selection survives filtering. Group open states carry over by full path, and
 * selection changes raise OnSelectionChanged with every selected value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.UI.Components.MapObjectList;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using Newtonsoft.Json;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.UI;
using Vector2 = UnityEngine.Vector2;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.MultiSelectLayout
{

    public class MultiSelectionHierarchyLayout : AbstractTableViewLayout<ItemModel, MultiSelectionHierarchyItemUi>
    {
        /// <summary>
        /// Selection is re-evaluated on each read by walking _allItems, so SelectionCount and
        /// HasSelection enumerate the whole list every time they are used.
        /// </summary>
        public bool HasSelection => SelectionCount > 0;
        public int SelectionCount => Selection.Count();
        public IEnumerable<string> Selection => _allItems.Where(i => !i.IsGroup && i.ItemIsSelected).Select(i => i.FullValue);

        public Action<IEnumerable<string>> OnSelectionChanged;
        
        /// <summary>
        /// Every row, group or item, gets this fixed height through GetRowHeight.
        /// </summary>
        public const float ItemHeight = 20;
        
        protected override float GetRowHeight(int index) => ItemHeight;

        [Space]
        [SerializeField] private Button _dropdownButton;
        [SerializeField] private InputField _inputField;
        [SerializeField] private Text _placeholderText;
        [SerializeField] private Image _dropdownArrow;
        [SerializeField] private TweenHeightElement _dropdownContentOuter;

        /// <summary>
        /// While true, rebuilding after a group opens or closes draws the filtered tree instead of
        /// the full one.
        /// </summary>
        private bool _hasFilterActive;
        
        /// <summary>
        /// Every group and item model of the current full tree, in creation order; Selection is
        /// read from here.
        /// </summary>
        private readonly List<ItemModel> _allItems = new List<ItemModel>(); 
        /// <summary>
        /// Every non-root group of the full tree. It is used to look a group up by its full path,
        /// both to carry its open state into a new tree and to find the group a filter match
        /// expands to.
        /// </summary>
        private readonly List<Group> _groupsUnfiltered = new List<Group>(); 
        private readonly List<ItemModel> _filteredItems = new List<ItemModel>();
        
        /// <summary>
        /// Scratch lists reused by BuildHierarchy and Filter and cleared after each use.
        /// </summary>
        private readonly List<ItemModel> _itemsCache = new List<ItemModel>();
        private readonly List<string> _filterCache = new List<string>();

        public class Settings
        {
            public bool UseGroups { get; set; } = true;
            /// <summary>
            /// Splits a value into group names and an item name; the same character joins the group
            /// names back into each group's full path.
            /// </summary>
            public char GroupSeparator { get; set; } = '/';
            /// <summary>
            /// When true, a group whose path was not in the previous tree starts closed; a known
            /// path keeps its previous open state.
            /// </summary>
            public bool InitiallyClosedGroups { get; set; } = true;
        }

        private Settings _settings;
        
        /// <summary>
        /// A tree node holding its own row model, its nested groups and the items directly inside
        /// it. The root node's model never becomes a row.
        /// </summary>
        internal class Group
        {
            public readonly ItemModel ItemModel;
            public readonly List<Group> SubGroups = new List<Group>();
            public readonly List<ItemModel> Children = new List<ItemModel>();

            public Group(ItemModel itemModel)
            {
                ItemModel = itemModel;
            }

            public override string ToString()
            {
                return $"{ItemModel.Text}: {SubGroups.Count} subgroups, {Children.Count} items";
            }
        }

        private Group _hierarchy;
        private Group _filteredHierarchy;

        private bool _baseInited;
        /// <summary>
        /// Wires the dropdown button and the search field once; later calls return at once. Typing
        /// opens the dropdown and filters, but InitLayout later removes every listener on the field
        /// and adds Filter alone.
        /// </summary>
        public void InitBase()
        {
            if (_baseInited)
            {
                return;
            }
            _baseInited = true;
            _dropdownButton.onClick.AddListener(ToggleOpen);
            _inputField.onValueChanged.AddListener(value =>
            {
                SetOpen(true);
                Filter(value);
            });
        }

        /// <summary>
        /// Static, so shared by all instances; the dictionary overload fills it with every key and
        /// passes it on as the item list.
        /// </summary>
        private static readonly List<string> _dataCache = new List<string>();
        private static readonly Stack<string> _path = new Stack<string>();

        /// <summary>
        /// Collects the keys of data, and recursively the keys of any value whose text parses as a
        /// JSON object, into one flat list in visit order. Parse failures are swallowed, so a plain
        /// value contributes only its key. Nested keys are not joined to their parent's key. For
        /// example, if the value of "a" prints as {"b":1}, the list becomes "a" then "b".
        /// </summary>
        public void InitLayout(Dictionary<string, object> data, Settings settings = null)
        {
            void AddAndParse(Dictionary<string, object> obj)
            {
                foreach (var pair in obj)
                {
                    _dataCache.Add(pair.Key);
                    try
                    {
                        AddAndParse(JsonConvert.DeserializeObject<Dictionary<string, object>>(pair.Value.ToString()));

                    }
                    catch (Exception)
                    {
                    }
                }
            }
            _dataCache.Clear();
            _path.Clear();
            AddAndParse(data);
            InitLayout(_dataCache, settings);
        }
        public void InitLayout(IEnumerable<string> items, Settings settings = null)
        {
            void AddSubGroups(Group group)
            {
                foreach (var subGroup in group.SubGroups)
                {
                    _groupsUnfiltered.Add(subGroup);
                    AddSubGroups(subGroup);
                }
            }
            // Reuses the input when it is already an array; null or empty input clears the layout
            // and leaves _allItems empty.
            var array = items as string[] ?? items?.ToArray();
            var initLayout = array is { Length: > 0 };
            _allItems.Clear();
            
            if (!initLayout)
            {
                ClearLayout();
                return;
            }
            // Without settings, a default Settings with UseGroups set to false is used; its
            // separator is still '/' and groups still start closed.
            _settings = settings ?? new Settings { UseGroups = false };
            // GenerateHierarchy runs before _groupsUnfiltered is cleared, so groups that existed
            // in the previous layout keep their open state by full path.
            _hierarchy = GenerateHierarchy(array, _allItems);
            
            _groupsUnfiltered.Clear();
            // Refills the flat group list from the new tree depth-first, each parent before its
            // subgroups.
            AddSubGroups(_hierarchy);
            
            // Reset any filter
            _hasFilterActive = false;
            if (_inputField != null)
            {
                _inputField.text = string.Empty;
                _inputField.onValueChanged.RemoveAllListeners();
                _inputField.onValueChanged.AddListener(Filter);
            }
            // Drawn unfiltered, since the filter was just reset.
            BuildHierarchy(_hierarchy);
        }

        public void SetTheme(IUiStyle style)
        {
            _dropdownButton.StyleSelectable(style);
            _inputField.StyleInputField(style, 12, false);
            _inputField.transition = Selectable.Transition.None; // override transition
            StyleTableView(style);
        }

        private void RebuildHierarchy()
        {
            // The filtered tree is used only while a search is active; otherwise the full tree is
            // drawn.
            var root = _hasFilterActive && _filteredHierarchy != null ? _filteredHierarchy : _hierarchy;
            if (root == null)
            {
                return;
            }
            BuildHierarchy(root);
        }
        /// <summary>
        /// Flattens a tree into rows. For each group, its subgroups come first, each as its own row
        /// followed by its contents if open; then come the group's direct items. Example: a root
        /// with item x and an open group "a" holding "a/y" gives the rows a, y, x. The root itself
        /// gets no row.
        /// </summary>
        private void BuildHierarchy(Group root)
        {
            void AddGroupContent(Group group)
            {
                foreach (var subGroup in group.SubGroups)
                {
                    _itemsCache.Add(subGroup.ItemModel);
                    if (subGroup.ItemModel.GroupIsOpen)
                    {
                        AddGroupContent(subGroup);
                    }
                }

                _itemsCache.AddRange(group.Children);
            }
            _itemsCache.Clear();
            AddGroupContent(root);
            SetLayout(_itemsCache);
            _itemsCache.Clear();
        }
        

        
        /// <summary>
        /// Builds a tree from values, adding each new group and item model to modelsCache. A value
        /// without the separator goes straight under the root; otherwise every part but the last
        /// names a group and the last names the item. Example with '/': "fruit/red/apple" makes
        /// group "fruit" (path "fruit", indent 0), group "red" (path "fruit/red", indent 1), and
        /// item "apple" with indent 2 and full value "fruit/red/apple".
        /// </summary>
        private Group GenerateHierarchy(string[] items, List<ItemModel> modelsCache)
        {
            var root = new Group(new ItemModel(isGroup: true, string.Empty, string.Empty, indentations: 0));
            // Walks or creates the chain of groups for the given names, matching each level by
            // full path among the current parent's subgroups, and returns the deepest group.
            Group GetGroup(string[] hierarchy)
            {
                var lastParent = root;
                var h = 0;
                var currentGrouping = string.Empty;
                foreach (var groupName in hierarchy)
                {
                    currentGrouping += groupName;
                    var nextParent = lastParent.SubGroups.FirstOrDefault(q => q.ItemModel.FullValue == currentGrouping);
                    if (nextParent == null)
                    {
                        var item = new ItemModel(isGroup: true, groupName, currentGrouping, h);
                        nextParent = new Group(item);
                        lastParent.SubGroups.Add(nextParent);
                        // Assigned rather than added, so opening or closing this group does only
                        // one thing: rebuild the rows.
                        item.GroupIsOpen.OnValueChanged = RebuildHierarchy;
                        modelsCache.Add(item);
                    }
                    // Copies the open state from the group with the same path in the previous full
                    // tree, which keeps groups open across filtering and re-initialisation; a new
                    // path uses the InitiallyClosedGroups setting instead.
                    var existingGroup = _groupsUnfiltered.FirstOrDefault(r => r.ItemModel.FullValue.Equals(nextParent.ItemModel.FullValue));
                    if (existingGroup != null)
                    {
                        nextParent.ItemModel.GroupIsOpen.Value = existingGroup.ItemModel.GroupIsOpen;
                    }
                    else
                    {
                        nextParent.ItemModel.GroupIsOpen.Value = !_settings.InitiallyClosedGroups;
                    }
                     
                    
                    lastParent = nextParent;
                    h++;
                    currentGrouping += _settings.GroupSeparator;
                }

                return lastParent;
            }
            
            void AddItem(string itemName, string fullValue, Group parent, int indentations)
            {
                // An item already in _allItems with the same full value is reused, so the filtered
                // tree shares models, selection and handlers with the full tree. Only newly
                // created items get the selection handler.
                var item = _allItems.FirstOrDefault(i => !i.IsGroup && i.FullValue.Equals(fullValue));
                if (item == null)
                {
                    item = new ItemModel(isGroup: false, itemName, fullValue, indentations);
                    item.ItemIsSelected.OnValueChanged = InvokeSelection;
                }
                if (!modelsCache.Contains(item))
                {
                    modelsCache.Add(item);
                }
                parent.Children.Add(item);
            }

            
            foreach (var value in items)
            {
                if (!value.Contains(_settings.GroupSeparator))
                {
                    AddItem(value, value, root, 0);
                    continue;
                }
                var split = value.Split(_settings.GroupSeparator);
                var groups = split.Take(split.Length - 1).ToArray();
                
                var itemName = split.GetLast();
                
                var group = GetGroup(groups);
                
                AddItem(itemName, value, group, groups.Length);

            }

            return root;
        }

        private void InvokeSelection()
        {
            OnSelectionChanged?.Invoke(Selection);
        }

        /// <summary>
        /// Keeps an item when its full value contains the whole search text, or when any path part
        /// contains any single search word. A matching group keeps every item beneath it, and all
        /// checks ignore case. Example: "red app" gives the words "red" and "app";
        /// "fruit/red/apple" does not contain "red app", but its part "red" contains "red", so it
        /// matches. The matches then build a separate tree, whose groups exist only where a match
        /// lies beneath them.
        /// </summary>
        private void Filter(string search)
        {
            _filterCache.Clear();
            
            // Blank or whitespace-only text drops the filter and redraws the full tree.
            _hasFilterActive = !search.IsNullOrWhitespace();
            if (!_hasFilterActive)
            {
                ClearFilter();
                return;
            }

            var searchLower = search.ToLower();
            // Splits on spaces, drops duplicate words and removes empty words.
            var searchWords = searchLower.Split(' ').Distinct().Where(w => !w.IsNullOrWhitespace()).ToArray();
            
            void TryAddGroup(Group group)
            {
                foreach (var subGroup in group.SubGroups)
                {
                    TryAddGroup(subGroup);
                }
                foreach (var child in group.Children)
                {
                    TryAddValue(child.FullValue);
                }
            }
            
            void TryAddValue(string fullValue)
            {
                // Keeps each full value only once, in the order it was found.
                if (_filterCache.Contains(fullValue))
                {
                    return;
                }
                _filterCache.Add(fullValue);
            }
            // The parts include the item's own name as the last one, since the whole full value is
            // split.
            foreach (var item in _allItems)
            {
                var valueLower = item.FullValue.ToLower();
                var groups = valueLower.Split(_settings.GroupSeparator);
                if (item.IsGroup)
                {
                    if (Match())
                    {
                        TryAddGroup(_groupsUnfiltered.FirstOrDefault(g => g.ItemModel.FullValue == item.FullValue));
                    }
                    continue;
                }
                
                // Text contains some of the search words, prioritise that
                if (valueLower.Contains(searchLower))
                {
                    TryAddValue(item.FullValue);
                    continue;
                }
                
                // See if we match any group
                if (Match())
                {
                    TryAddValue(item.FullValue);
                }

                bool Match()
                {
                    foreach (var group in groups)
                    {
                        foreach (var word in searchWords)
                        {
                            if (group.Contains(word))
                            {
                                return true;
                            }
                        }
                    }
                    return false;
                }
            }
            _filteredItems.Clear();
            // Filtered groups are new models opened like the full tree's groups with the same
            // path, while the items are the full tree's own models. Selection is still read from
            // _allItems.
            _filteredHierarchy = GenerateHierarchy(_filterCache.ToArray(), _filteredItems);
            _filterCache.Clear();
            BuildHierarchy(_filteredHierarchy);
        }

        private void ClearFilter()
        {
            _hasFilterActive = false;
            // Points the filtered tree back at the full tree, so RebuildHierarchy draws the full
            // tree.
            _filteredHierarchy = _hierarchy;
            _filteredItems.Clear();
            BuildHierarchy(_hierarchy);
        }
        
        private bool _isOpen;
        private void ToggleOpen()
        {
            SetOpen(!_isOpen);
        }
        
        private bool _drawReversed;
        /// <summary>
        /// Opening selects the search field, registers a click-outside callback with the layout and
        /// button transforms that closes the dropdown again, and picks the side the content opens
        /// on. The placeholder fades to 75 percent of the theme font color over 0.2 seconds while
        /// open.
        /// </summary>
        public void SetOpen(bool open, bool tween = true)
        {
            _isOpen = open;
            
            _dropdownContentOuter.SetExpanded(open, tween);
            _dropdownArrow.rectTransform.TweenRotateArrowIcon(open, tween);
            _placeholderText.DOColor(ApplicationSettings.Theme.UiStyle.UiMainFontColor * (open ? .75f : 1f), .2f);

            if (open)
            {
                _inputField.Select();
                
                InputHandler.Instance.SetClickOutside(() => SetOpen(false), Layout.RectTr(), _dropdownButton.RectTr());
                
                var expandedHeight = _dropdownContentOuter.GetExpandedHeight();
                var rectBounds = RectTr.GetRectBounds();
                // Draws the content upward when this layout's bottom bound is smaller than the
                // content's expanded height.
                _drawReversed = rectBounds.Bottom < expandedHeight;
                var rect = _dropdownContentOuter.RectTr;
                // When reversed, the pivot sits at the content's bottom and it is anchored to the
                // layout's top edge, so it grows upward. Otherwise the pivot sits at its top and
                // it is anchored to the bottom edge, so it hangs below.
                rect.pivot =  new Vector2(0.5f, _drawReversed ? 0 : 1);
                rect.anchorMin = new Vector2(0, _drawReversed ? 1 : 0);
                rect.anchorMax = new Vector2(1, _drawReversed ? 1 : 0);
                rect.anchoredPosition = Vector2.zero;
                rect.ResetOffset();
            }
        }

        /// <summary>
        /// Selects exactly the non-group items whose full value appears in selection and deselects
        /// the rest; null or empty input deselects everything.
        /// </summary>
        public void SetSelection(IEnumerable<string> selection)
        {
            var array = selection as string[] ?? selection?.ToArray();
            var valid = array is { Length: > 0 };
            if (!valid)
            {
                ClearSelection();
                return;
            }
            foreach (var item in _allItems)
            {
                if (item.IsGroup) continue;
                item.ItemIsSelected.Value = array.Contains(item.FullValue);
            }
        }
        /// <summary>
        /// Also clears the flag on group models, which Selection ignores anyway.
        /// </summary>
        public void ClearSelection()
        {
            foreach (var item in _allItems)
            {
                item.ItemIsSelected.Value = false;
            }
        }
    }
    /// <summary>
    /// Row model for one group or one item. FullValue is the item's original string or the group's
    /// joined path, and it identifies the model across the full and filtered trees.
    /// </summary>
    public class ItemModel
    {
        public readonly string Text;
        public readonly int Indentations;
        public readonly bool IsGroup;
        public readonly string FullValue;
        public readonly BoolWatchable ItemIsSelected = new BoolWatchable();
        public readonly BoolWatchable GroupIsOpen = new BoolWatchable();

        public ItemModel(bool isGroup, string text, string fullValue, int indentations)
        {
            IsGroup = isGroup;
            Text = text;
            FullValue = fullValue;
            Indentations = indentations;
        }

        public override string ToString()
        {
            return (IsGroup ? "group" : "item") + ": " + Text;
        }
    }
}
