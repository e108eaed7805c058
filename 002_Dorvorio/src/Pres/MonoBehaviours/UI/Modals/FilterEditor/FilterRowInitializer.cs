/*
 * Drives one parent filter row, made of a label, an enable toggle, an add button, a delete button
 * and a container of FilterRowPrefab children. Each Init overload stores the row id and source,
 * creates a fresh Params FilterQuery and fills in children: the first from a FilterAttribute
 * through SetParameters, the second from a saved query through EditParameters. Child updates,
 * child deletions and toggling all end in FilterRowParentUpdated, while deleting the whole row
 * raises the static OnDeleteFilterRowParentClicked with FilterRowId. Child positions in the
 * container serve as indexes into Params.Query.SubQuery.
 */
using System;
using System.Linq;
using Dorvorio.Core.Filters;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.API.Content.SearchFilter;
using Dorvorio.Shared.Models.Internal.Filters;
using Dorvorio.Startup;
using Newtonsoft.Json.Linq;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Toggle = UnityEngine.UI.Toggle;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.FilterEditor
{
    public class FilterRowInitializer : MonoBehaviour
    {
        [Header("Filter Parameters")]
        [SerializeField] private Toggle _disableFilterRpwParent;
        [SerializeField] private TextMeshProUGUI _attributetext;
        [SerializeField] private Button _addRowElement;
        [SerializeField] private Button _deleteFilterRowParent;
        public FilterRowPrefab FilterRowPrefab;
        [SerializeField] private Image _filterRowInitializerBg;
        [SerializeField] private GameObject _filterRowContainer;
        
        public FilterQuery Params { get; private set; }
        /// <summary>
        /// Mirrors Params.IsActive and the toggle; the toggle listener flips this value rather than
        /// reading the toggle's argument.
        /// </summary>
        private bool _parentRowEnabled;
        
        public string AttributeSource { get; set; }     
        public Guid FilterRowId { get; set; }
        
        public event Action FilterRowParentUpdated;
        public event Action<Guid> FilterParentDeleted;
        public static event Action<Guid> OnDeleteFilterRowParentClicked;

        /// <summary>
        /// Builds a new row, and a null attribute leaves the component uninitialised. SetParameters
        /// adds the first child, and after that each add click runs SetParameters again and appends
        /// another child.
        /// </summary>
        public void Init(FilterAttribute attr, bool enableRow, Guid filterRowId, string source)
        {
            if(attr == null)
                return;
            
            AttributeSource = source;
            FilterRowId = filterRowId;
            _parentRowEnabled = enableRow;
            
            _attributetext.gameObject.SetActive(true);
            _attributetext.text = attr.Name + " (" + source + ")";

            Params = new FilterQuery(
                enableRow,
                new QueryParameterDto()
            );

            SetParameters(attr);
            _addRowElement.onClick.AddListener(() =>
            {
                SetParameters(attr);
            });
            
            _disableFilterRpwParent.onValueChanged.AddListener((x) => DisablingFilterRow(!_parentRowEnabled));
            _deleteFilterRowParent.onClick.AddListener(DeleteParentRow);   
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        /// <summary>
        /// Rebuilds a row from a saved query. The label uses the saved PropertyName rather than the
        /// attribute's Name, and a saved query whose Query is null leaves the component
        /// uninitialised.
        /// </summary>
        public void Init(FilterAttribute attr, FilterQuery editFilterQuery, Guid filterRowId, string source)
        {
            if(editFilterQuery.Query == null) {
                return;
            }
            
            AttributeSource = source;
            FilterRowId = filterRowId;
            _parentRowEnabled = editFilterQuery.IsActive;
            
            _attributetext.gameObject.SetActive(true);
            _attributetext.text = editFilterQuery.Query.PropertyName + " (" + source + ")";
            
            Params = new FilterQuery(
                _parentRowEnabled,
                new QueryParameterDto()
            );

            EditParameters(attr, editFilterQuery.Query);
            // Applies the saved enabled state before the toggle listener is attached, so setting
            // isOn here cannot trigger that listener.
            DisablingFilterRow(_parentRowEnabled);
            
            _addRowElement.onClick.AddListener(() =>
            {
                SetParameters(attr);
            });
            
            _disableFilterRpwParent.onValueChanged.AddListener((x) => DisablingFilterRow(!_parentRowEnabled));
            _deleteFilterRowParent.onClick.AddListener(DeleteParentRow);   
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        private void UpdateQueryRowChild(FilterAttribute attribute, bool edit, QueryParameterDto query = null)
        {
            // New children take the parent's current active flag, while edited children receive
            // their saved sub-query; both kinds report deletions and updates back to this row.
            var comp = Instantiate(FilterRowPrefab, _filterRowContainer.RectTr());
            comp.SetTheme(ApplicationSettings.Theme.UiStyle);
            
            if (!edit) {
                comp.Init(attribute, Params, Params.IsActive);
            } else {
                comp.Init(attribute, query, Params, true);
            }

            comp.FilterRowDelete += DeleteQueryRow;
            comp.FilterRowUpdated += FilterRowUpdated;
        }
        
        /// <summary>
        /// Finds the deleted row's position among the container children and removes the SubQuery
        /// entry at that index, which relies on SubQuery order matching child order. Example: with
        /// three children, deleting the second removes SubQuery[1].
        /// </summary>
        private void DeleteQueryRow(GameObject row)
        {
            var childCounter = 0;
            var index = 0;

            foreach (Transform child in _filterRowContainer.transform.Children())
            {
                if (row.transform == child)
                    index = childCounter;
                childCounter++;
            }

            var list = Params.Query.SubQuery.ToList();
            list.RemoveAt(index);
            Params.Query.SubQuery = list.ToArray();
            
            Destroy(row);
            FilterRowParentUpdated?.Invoke();
        }

        public void SetTheme(Pres.Theme.IUiStyle style)
        {
            _attributetext.StyleTextKeepSize();
            _addRowElement.StyleButton(style, SelectableStyle.Medium, true);
            _filterRowInitializerBg.color = style.UiLight;
            _deleteFilterRowParent.SetSelectableColors( SelectableStyle.Icon);

            _disableFilterRpwParent.GetComponent<MonoBehaviours.UI.Utility.ToggleButtonSpriteSwap>().SetTheme(style);
            
            // Restyles the existing children as well, reading a FilterRowPrefab from each
            // container child.
            foreach (Transform child in _filterRowContainer.transform.Children())
            {
                child.gameObject.GetComponent<FilterRowPrefab>().SetTheme(style);
            }
        }
        
        /// <summary>
        /// Keeps the flag, Params.IsActive and the toggle in step, pushes the state to every child,
        /// makes the add button non-interactable while the row is disabled, then notifies
        /// listeners.
        /// </summary>
        private void DisablingFilterRow(bool isEnabled)
        {
            _parentRowEnabled = isEnabled;
            Params.IsActive = _parentRowEnabled;
            _disableFilterRpwParent.isOn = isEnabled;
            
            foreach (Transform child in _filterRowContainer.transform.Children())
            {
                child.GetComponent<FilterRowPrefab>().DisablingParameters(isEnabled);       
            }
            
            _addRowElement.interactable = isEnabled;
            FilterRowParentUpdated?.Invoke();
        }
        
        private void SetParameters(FilterAttribute filterAttribute)
        {
            // A blank attribute name leaves Params and the children untouched. Otherwise the
            // attribute's Operation becomes the query's LogicalOperator and decides how children
            // are created.
            if (filterAttribute.Name.IsNullOrWhitespace()) {
                return;
            }
            
            Params.Query.LogicalOperator = filterAttribute.Operation;
            Params.Query.PropertyName = filterAttribute.Name;

            switch (filterAttribute.Operation)
            {
                case "PRIMITIVE":
                case "ARRAY_CONTAINS":
                    UpdateQueryRowChild(filterAttribute, false);
                    
                    // A boolean attribute keeps a single child: the add button loses its listeners
                    // and its parent object is hidden.
                    if (filterAttribute.ValueType == "BOOLEAN")
                    {
                        _addRowElement.onClick.RemoveAllListeners();
                        _addRowElement.transform.parent.gameObject.SetActive(false);
                    }
        
                    break;
                case "JOIN" :
                    // For JOIN, Value is a JSON array of nested attributes; each element becomes
                    // one child, ValueType is stored as ComparisonOperator, and no further rows
                    // can be added.
                    var joinObj = (JArray) filterAttribute.Value;
                    _addRowElement.onClick.RemoveAllListeners();
                    _addRowElement.transform.parent.gameObject.SetActive(false);
                    
                    Params.Query.ComparisonOperator = filterAttribute.ValueType;
                    
                    foreach (var item in joinObj.ToArray())
                    {
                        var att = item.ToObject<FilterAttribute>();
                        UpdateQueryRowChild(att, false);
                    }
                    
                    break;
                // Any other operation adds no child but still raises the update below.
                default: 
                    Debug.LogError("Unhandled Type! " + filterAttribute.Value.GetType());
                    break;
            }
            FilterRowParentUpdated?.Invoke();
        }

        private void EditParameters(FilterAttribute attr, QueryParameterDto query)
        {
            // A saved query with a blank PropertyName is ignored. The saved LogicalOperator, not
            // the attribute's Operation, selects the branch.
            if (query.PropertyName.IsNullOrWhitespace()) {
                return;
            }
            
            Params.Query.LogicalOperator = query.LogicalOperator;
            Params.Query.PropertyName = query.PropertyName;
            
            switch (query.LogicalOperator)
            {
                case "PRIMITIVE":
                case "ARRAY_CONTAINS":
                    // Creates one child per saved sub-query, each seeded with that sub-query.
                    foreach (var q in query.SubQuery)
                    {
                        UpdateQueryRowChild(attr, true, q);
                        if (attr.ValueType == "BOOLEAN")
                        {
                            _addRowElement.onClick.RemoveAllListeners();
                            _addRowElement.transform.parent.gameObject.SetActive(false);
                        }
                    }
                    break;
                
                case "JOIN":
                    var joinArray = (JArray) attr.Value;
                    _addRowElement.onClick.RemoveAllListeners();
                    _addRowElement.transform.parent.gameObject.SetActive(false);
                    
                    Params.Query.ComparisonOperator = attr.ValueType;
                    
                    var arr = joinArray.ToArray();
                    var i = 0;
                    // JOIN children are paired with saved sub-queries by index, so a count
                    // mismatch builds no children at all. Example: two joined attributes against
                    // three saved sub-queries leave the row empty.
                    if (arr.Length != query.SubQuery.Length)
                        break;
                    
                    foreach (var t in arr)
                    {
                        var attribute = t.ToObject<FilterAttribute>();
                        UpdateQueryRowChild(attribute, true, query.SubQuery[i]);
                        i++;
                    }
                    break;
            }
            FilterRowParentUpdated?.Invoke();
        }

        private void FilterRowUpdated()
        {
            FilterRowParentUpdated?.Invoke();
        }

        public void DeleteParentRow()
        {
            // Removes its own listener first so later clicks do not raise the event again. The
            // event is static, so every subscriber hears every row's deletion and can tell rows
            // apart only by the id passed.
            _deleteFilterRowParent.onClick.RemoveListener(DeleteParentRow);
            OnDeleteFilterRowParentClicked?.Invoke(FilterRowId);
        }
    }
}
