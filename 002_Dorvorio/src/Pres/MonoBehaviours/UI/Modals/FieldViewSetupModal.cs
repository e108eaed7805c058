/*
 * Builds a searchable, single-selection list of every field from the field manager inside a modal.
 * Init creates the search box and its icon at runtime. LoadAllFields then wraps each field in a
 * FieldListItem, hooks its selection events, and feeds a WatchableList of visible items to a
 * TableView through FieldListDataSource. Typing runs FilterList, which replaces the watched list's
 * contents and reloads the table, while the selection events keep _selectedField and its label in
 * step. The open button acts only when a field is selected, and then closes the modal through its
 * parent ModalsContainer.
 */
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Models.NPD.Fields;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Tacticsoft;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals
{
    /// <summary>
    /// SetTheme styles the search icon that Init creates, so Init has to run first.
    /// </summary>
    public class FieldViewSetupModal : ModalBase
    {
        public FieldViewDataListCell DataListCellPrefab;
        
        public RectTransform MainPanel;
        public RectTransform SearchFieldContainer;
        public TextMeshProUGUI SearchHintText;
        public TableView FieldsTableView;
        public Button OpenViewButton;

        private FieldListDataSource _mainListDataSource;
        /// <summary>
        /// Every loaded item, in load order; FilterList always searches this list, never the
        /// filtered one.
        /// </summary>
        private List<FieldListItem> _allItems;
        /// <summary>
        /// The rows the table shows. FieldListDataSource reads this same instance, so replacing its
        /// contents and reloading the table is enough to update the view.
        /// </summary>
        private WatchableList<FieldListItem> _filteredItems;
        private IField _selectedField;
        public override string ModalHeader => "Field-view setup";
        public override Vector2 ModalSize => new Vector2(400, 300);
        /// <summary>
        /// Static so FieldListDataSource can give every row the same 30-unit height without needing
        /// the modal.
        /// </summary>
        public static float ItemHeight => 30;

        public TextMeshProUGUI SelectedItemLabel;
        private TMP_InputField _inputField;
        private Image _searchIcon;
        
        public override void Init()
        {
            // The input field is created before LoadAllFields runs, because ResetSelection clears
            // its text.
            _inputField = UiSetupProvider.NewInputFieldObject("Search", SearchFieldContainer);
            _inputField.RectTr().Stretch();
            _inputField.onValueChanged.AddListener(FilterList);
            
            // Indents the text component and the input's first child by 30 units on the left and
            // removes any right inset, leaving room for the search icon.
            foreach (var child in new []{ _inputField.textComponent.rectTransform, _inputField.transform.GetChild(0).RectTr() })
            {
                child.offsetMin = Vector2.right * 30;
                child.offsetMax = Vector2.zero;
            }
            
            // Starts with a blank 2x2 texture sprite; SetTheme later swaps in the themed search
            // icon.
            _searchIcon = UiSetupProvider.NewImageObject("SearchIcon", _inputField.RectTr(), Color.white, new Texture2D(2,2).GetSprite());
            _searchIcon.preserveAspect = true;
            
            var iconRt = _searchIcon.rectTransform;
            // The anchors run along the left edge at full height, with a bottom-left pivot.
            // sizeDelta is assigned last, so it replaces the size the offsets gave.
            iconRt.pivot = Vector2.zero;
            iconRt.anchorMin = Vector2.zero;
            iconRt.anchorMax = Vector2.up;
            iconRt.offsetMin = Vector2.one * 5;
            iconRt.offsetMax = Vector2.one * -5;
            iconRt.sizeDelta = Vector2.one * 20;
            
            FieldsTableView.GetComponentInChildren<VerticalLayoutGroup>().spacing = 0;
            FieldsTableView.GetComponentInChildren<ScrollRect>().RectTr().ResetOffset();

            OpenViewButton.onClick.AddListener(OpenSelectedField);
            // Comes last because it needs _inputField and the table view set up above.
            LoadAllFields();
        }
        
        public override void SetTheme(IUiStyle style)
        {
            SelectedItemLabel.StyleTextCustomSize(18);
            SearchHintText.StyleTextCustomSize(11);
            // Keeps the hint's current colour at 70% opacity; the icon below uses 50%.
            SearchHintText.color = SearchHintText.color.Alpha(0.7f);
            
            _searchIcon.sprite = style.UiIcons.Search;
            _searchIcon.color = style.IconColor.Alpha(0.5f);
            
            OpenViewButton.SetSelectableColors(SelectableStyle.Standard);
            OpenViewButton.GetComponent<Image>().sprite = style.UiElements.ButtonFill;
            OpenViewButton.transform.GetChild(0).GetComponent<Text>().color = style.UiMainFontColor;
            
            var panel = MainPanel.GetComponent<Image>();
            panel.sprite = style.UiElements.FreeWindowFill;
            panel.color = style.UiMedium;
            
            FieldsTableView.GetComponentInChildren<ScrollRect>().StyleScrollRect(Startup.ApplicationSettings.Theme.UiStyle, false);
        }

        private void LoadAllFields()
        {
            var fieldManager = DataManagerFactory.GetFieldManager();
            var fields = fieldManager.GetAllFields();
            
            // Fixes the "of M" part of the hint at the full count. For example, 12 fields and a
            // search matching 3 gives "Showing 3 of 12".
            _totalFields = fields.Count;
            
            _allItems = new List<FieldListItem>();
            foreach (var field in fields)
            {
                var item = new FieldListItem(field.FieldName, field);
                _allItems.Add(item);
                // Each item's selection events report back here; the modal keeps only the last
                // selected field, not a list.
                item.OnSelected += OnSelectionChange;
                item.OnDeselected += OnDeselection;
            }
            
            // The first callback marks an item visible and the second marks it hidden;
            // WatchableList decides when each one runs.
            _filteredItems = new WatchableList<FieldListItem>(notVisible =>
                {
                    notVisible.IsVisibleInList = true;
                },
                visible => { visible.IsVisibleInList = false; });
            // Runs after _filteredItems exists, since ResetSelection fills it, and before the data
            // source is built, so the table starts with every item.
            ResetSelection();
            _mainListDataSource = new FieldListDataSource(this, _filteredItems, true);
            
            FieldsTableView.dataSource = _mainListDataSource;
            // Any change the WatchableList reports triggers a table reload, on top of the explicit
            // reloads in ResetSelection and FilterList.
            _filteredItems.OnValueChanged += () => { FieldsTableView.RequestDataReload(); };
            SearchHintText.text = $"Showing {_filteredItems.Count()} of {_totalFields}";
        }

        /// <summary>
        /// Clears the search text, deselects and shows every item, and restores the full unfiltered
        /// list.
        /// </summary>
        public void ResetSelection()
        {
            _inputField.text = "";
            foreach (var item in _allItems)
            {
                item.SetSelected(false);
                item.IsVisibleInList = true;
            }
            _filteredItems.ReplaceAllWith(_allItems, false);
            FieldsTableView.RequestDataReload();
        }

        public void OnSelectionChange(IField selectedField)
        {
            _selectedField = selectedField;
            SelectedItemLabel.text = selectedField.FieldName;
        }

        private void OnDeselection(IField deselectedField)
        {
            // A deselection of any item other than the current one is ignored, so an older item's
            // deselect arriving after a new selection cannot blank the label.
            if (_selectedField != deselectedField)
                return;
            _selectedField = null;
            SelectedItemLabel.text = string.Empty;
        }

        private int _totalFields;
        private void FilterList(string search)
        {
            // An empty search restores all items in load order without scanning.
            if (search == "")
            {
                _filteredItems.ReplaceAllWith(_allItems, false);
            }
            else
            {
                var searchItems = new List<FieldListItem>();
                foreach (var item in _allItems)
                {
                    // Case-insensitive substring match through ToLower on both sides. A field
                    // named "Depth" matches "EP" because "depth" contains "ep". Matches keep load
                    // order.
                    if (item.Name.ToLower().Contains(search.ToLower()))
                    {
                        searchItems.Add(item);
                    }
                }
                _filteredItems.ReplaceAllWith(searchItems, false);
            }
            SearchHintText.text = $"Showing {_filteredItems.Count()} of {_totalFields}";
            FieldsTableView.RequestDataReload();
        }

        public void OpenSelectedField()
        {
            // With nothing selected, the button only logs and the modal stays open.
            if (_selectedField != null)
            {
                print("Selected " + _selectedField.FieldName);
                // Relies on the modal's parent carrying a ModalsContainer.
                transform.parent.GetComponent<ModalsContainer>().TryCloseModal();
            }
            else
            {
                print("No field selected");
            }
        }
    }
    
    /// <summary>
    /// Adapts a WatchableList of FieldListItem to Tacticsoft's ITableViewDataSource, supplying the
    /// row count, a fixed row height and one cell per row.
    /// </summary>
    public class FieldListDataSource : ITableViewDataSource
    {
        public WatchableList<FieldListItem> Items;

        private readonly FieldViewSetupModal _fieldViewSetupModal;
        private readonly bool _isSearchList;

        public FieldListDataSource(FieldViewSetupModal fieldViewSetupModal, WatchableList<FieldListItem> items, bool isSearchList)
        {
            Items = items;
            
            _fieldViewSetupModal = fieldViewSetupModal;
            _isSearchList = isSearchList;
        }
        
        // number of rows in the table view
        public int GetNumberOfRowsForTableView(TableView tableView)
        {
            // Counted through LINQ on each call, so it reflects the list's current contents.
            return Items.Count();
        }

        // height of row with "row" index
        public float GetHeightForRowInTableView(TableView tableView, int row)
        {
            return FieldViewSetupModal.ItemHeight;
        }
        
        public TableViewCell GetCellForRowInTableView(TableView tableView, int row)
        {
            // Reuses a recycled cell with the prefab's reuseIdentifier. The as-cast gives null
            // when no cell is free or the recycled cell is another type, and a fresh prefab copy
            // is made instead.
            var cell = tableView.GetReusableCell(_fieldViewSetupModal.DataListCellPrefab.reuseIdentifier) as FieldViewDataListCell;
            if (cell == null)
            {
                cell = Object.Instantiate(_fieldViewSetupModal.DataListCellPrefab);
                cell.name =  "FieldListCell";
            }

            // Row index maps straight to position in the filtered list, so row 0 is the first
            // match of the current search.
            var item = Items.ElementAt(row);
            
            // Recycled cells are re-initialised with this row's name and item.
            cell.Init(item.Name, item);
            
            return cell;
        }
    }
}
