/*
 * Drives one row of a filter editor: it shows a comparison operator and a value control chosen by
 * the attribute's value type, and keeps one QueryParameterDto for the row inside the SubQuery
 * array of the parent FilterQuery handed to Init. Either Init overload first sets the logical
 * operator dropdown and delete button, then builds the controls (SetParameters for a new row,
 * EditFilterValues to restore a stored query), then stores the row once and subscribes that store
 * to every control's change event. Each store reads whichever value control is active, builds a
 * fresh DTO, and appends it on the first call or replaces the one RowParams points at.
 * SliderSetValue carries the last stored number from the store back into the value setup methods.
 * FilterRowUpdated and FilterRowDelete report changes and delete requests to whoever owns the row.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Dorvorio.Core.Filters;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.MonoBehaviours.UI.Components.SearchableList;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.API.Content;
using Dorvorio.Shared.Models.Internal.Filters;
using Dorvorio.Startup;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SearchFilter = Dorvorio.Shared.Models.API.Content.SearchFilter;

#endregion

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.FilterEditor
{
    /// <summary>
    /// The row keeps no query of its own beyond RowParams; every result is written into the
    /// FilterQuery passed to Init, so that object is where the owner finds the row's current filter
    /// after FilterRowUpdated.
    /// </summary>
    public class FilterRowPrefab : MonoBehaviour
    {
        /// <summary>
        /// Shows the attribute or property name with spaces inserted before inner capitals; the
        /// first Init hides it when the parent query already carries the same property name.
        /// </summary>
        [SerializeField, Header("Filter Parameters")]
        private TextMeshProUGUI _attributeText;
        /// <summary>
        /// Fixed value label used when a numeric range has no width; in that mode the store parses
        /// this text as the row's value.
        /// </summary>
        [SerializeField] private TextMeshProUGUI _valueText;
        /// <summary>
        /// Option list for STRING attributes; while it is active its selected text is stored as the
        /// value.
        /// </summary>
        [SerializeField] private SearchableDropdown _valueDropdown;
        [SerializeField] private GameObject _valueRangeSliderContainer;
        /// <summary>
        /// Two-handle slider used for the "range" operator; its lower and upper values become two
        /// subqueries.
        /// </summary>
        [SerializeField] private RangeSlider _valueRangeSlider;
        /// <summary>
        /// Joins this row to the previous ones with AND or OR; while it is hidden the store writes
        /// "AND".
        /// </summary>
        [SerializeField] private TMP_Dropdown _logicalOperatorDropdown;
        /// <summary>
        /// Holds human-readable labels such as "greater than"; ParseComparisonOperator turns the
        /// selected label into the stored symbol.
        /// </summary>
        [SerializeField] private SearchableDropdown _comparisionOperator;
        /// <summary>
        /// Container for the single slider and its text field, which are kept in sync in both
        /// directions.
        /// </summary>
        [SerializeField] private GameObject _inputFieldSliderContainer;
        [SerializeField] private CustomSingleSlider _inputFieldSlider;
        [SerializeField] private TMP_InputField _singleSliderInputField;
        /// <summary>
        /// Element 0 is the operator for the lower bound and element 1 for the upper bound of a
        /// range; the code indexes both, so the list needs at least two entries.
        /// </summary>
        [SerializeField] private List<SearchableDropdown> _rangeOperators;
        /// <summary>
        /// Shown only for rows after the first, so the first row of a query cannot be deleted from
        /// here.
        /// </summary>
        [SerializeField] private Button _deleteFilterRowButton;
        
        /// <summary>
        /// Assigned to the single slider's handle image in SetTheme.
        /// </summary>
        [SerializeField] private Sprite _spriteCircleSlider;
        
        /// <summary>
        /// Options of the logical operator dropdown; the editing Init selects a stored operator
        /// only if it is one of these.
        /// </summary>
        private readonly string[] _logicalOperatorValue = { "AND", "OR" };
        
        /// <summary>
        /// Copied into every FilterQuery the row builds; DisablingParameters changes it, so it
        /// takes effect on the next store.
        /// </summary>
        private bool _rowIsEnabled = false;
        
        /// <summary>
        /// Raised after the controls are set up, after every store, on enable changes and on
        /// delete.
        /// </summary>
        public event Action FilterRowUpdated;
        public event Action<GameObject> FilterRowDelete;
        
        /// <summary>
        /// The FilterQuery last built by the store; its Query is the DTO instance placed in the
        /// parent's SubQuery and is used to find that slot again. Null until the first store, which
        /// is what makes the first store append instead of replace.
        /// </summary>
        private FilterQuery RowParams { get; set; }
        /// <summary>
        /// Last numeric value read during a store; 0 means nothing stored yet. ConvertNumericType
        /// turns it into the stored value, and the value setup methods use it to decide between
        /// initialising and only moving a slider.
        /// </summary>
        private float SliderSetValue { get; set; }

        /// <summary>
        /// Sets up a new row for an attribute; queryParams is the parent whose SubQuery receives
        /// this row. Handlers added here are never removed here, so calling Init again on the same
        /// row adds a second set.
        /// </summary>
        public void Init(FilterAttribute attr, FilterQuery queryParams, bool enableRow)
        {
            //null check for possible scroll view destroying FilterRowPrefab, if not, attr live reloading can cause problems
            if (attr == null) return;
            _rowIsEnabled = enableRow;
            // Reset so the value setup below treats the row as fresh and initialises sliders with
            // the attribute's bounds only.
            SliderSetValue = 0;
            // Options must be filled before any index is assigned to the dropdown's value.
            ComponentStyling.SetOptions(_logicalOperatorDropdown, _logicalOperatorValue);

            // An empty SubQuery means this is the first row, and a JOIN query gets no per-row
            // joining, so both cases hide the logical operator and the delete button.
            if (queryParams.Query.SubQuery.Length == 0 || queryParams.Query.LogicalOperator == "JOIN")
            {
                // Boolean rows leave the dropdown's current index as it is; the store writes "AND"
                // anyway while the dropdown is hidden.
                if (attr.ValueType != "BOOLEAN")
                {
                    _logicalOperatorDropdown.value = _logicalOperatorDropdown.options
                        .FindIndex(option => option.text == "AND");
                }

                // Unity's bool conversion on a UnityEngine.Object is false once the object is
                // destroyed, so a torn-down dropdown is skipped.
                if (_logicalOperatorDropdown)
                {
                    _logicalOperatorDropdown.gameObject.SetActive(false);
                }
                
                _deleteFilterRowButton.gameObject.SetActive(false);
            }
            else
            {
                // Later rows default to OR and can be deleted.
                _deleteFilterRowButton.gameObject.SetActive(true);
                _logicalOperatorDropdown.value = _logicalOperatorDropdown.options
                    .FindIndex(option => option.text == "OR");
                _deleteFilterRowButton.onClick.AddListener(DeleteFilterRow);
            }

            // Example: attribute name "MaxSpeed" becomes "Max Speed", because \B[A-Z] matches
            // every capital not at a word start; names that already contain a space are shown
            // unchanged.
            if (queryParams.Query.PropertyName != attr.Name)
            {
                _attributeText.gameObject.SetActive(true);
                _attributeText.text = attr.Name.Contains(" ") ? attr.Name : Regex.Replace(attr.Name, @"(\B[A-Z])", " $1");
            }
            else
            {
                _attributeText.gameObject.SetActive(false);
            }
            
            // Must run before the first store, because the store decides what to write from which
            // value controls are active.
            SetParameters(attr);
            
            // First store: RowParams is null, so this appends the row's DTO to the parent's
            // SubQuery.
            UpdateAndStoreParameterValues(queryParams, attr);
            // SetParameters attached its own comparison handler earlier, so with ordinary delegate
            // invocation the controls are switched to the new operator before this handler stores
            // the row.
            _comparisionOperator.OnValueChanged += _ => UpdateAndStoreParameterValues(queryParams, attr);
            _valueDropdown.OnValueChanged += _ => UpdateAndStoreParameterValues(queryParams, attr);
            _valueRangeSlider.OnEditEnd += () => UpdateAndStoreParameterValues(queryParams, attr);
            foreach (var s in _rangeOperators)
            {
                s.OnValueChanged += _ => UpdateAndStoreParameterValues(queryParams, attr);
            }

            _logicalOperatorDropdown.onValueChanged.AddListener(x => UpdateAndStoreParameterValues(queryParams, attr));
            // The typed value is only applied when editing ends, and only if it lies inside the
            // slider's bounds.
            _singleSliderInputField.onEndEdit.AddListener(x => SetSliderValue(x, queryParams, attr));
            // Dragging only mirrors the number into the text field; the row is stored once the
            // handle is released.
            _inputFieldSlider.onValueChanged.AddListener(UpdateSliderInputField);
            _inputFieldSlider.OnSliderReleased += _ => UpdateAndStoreParameterValues(queryParams, attr);
            
            // Styling runs last, after the controls for this attribute type have been chosen.
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        /// <param name="attr">serverattribute</param>
        /// <param name="query">the tree view dto</param>
        /// <param name="editQueryParams">control object for future updates of the value (passed through from parent)</param>
        public void Init(FilterAttribute attr, SearchFilter.QueryParameterDto query, FilterQuery editQueryParams, bool enableRow)
        {
            // Nothing is set up for a missing DTO; the row keeps whatever state it had.
            if (query == null) return;
        
            ComponentStyling.SetOptions(_logicalOperatorDropdown, _logicalOperatorValue);
            _rowIsEnabled = enableRow;
            SliderSetValue = 0;
        
            // Property-level labels are hidden for PRIMITIVE and ARRAY_CONTAINS parents; other
            // parents show the stored property name, spaced as in the other Init.
            if (editQueryParams.Query.LogicalOperator == "PRIMITIVE" || editQueryParams.Query.LogicalOperator == "ARRAY_CONTAINS")
            {
                _attributeText.gameObject.SetActive(false);
            }
            else
            {
                _attributeText.gameObject.SetActive(true);
                
                _attributeText.text = query.PropertyName.Contains(" ") ? query.PropertyName : Regex.Replace(query.PropertyName, @"(\B[A-Z])", " $1");
            }

            string t = query.LogicalOperator; //converted because of compiler trouble, can be used directly 
            // Only AND or OR can be preselected; any other stored operator leaves the dropdown at
            // its current index.
            if (_logicalOperatorValue.Contains(t))
            {
                // set the logical operator, treeQuery will propvide the root AND or OR and if its method together with upcoming one's lets say C, AND, D
                _logicalOperatorDropdown.value = _logicalOperatorDropdown.options
                    .FindIndex(option => option.text == t);
            }
            
            // Same first-row rule as the other Init, but here the logical dropdown is shown
            // explicitly for later rows.
            if(editQueryParams.Query.SubQuery.Length == 0 || editQueryParams.Query.LogicalOperator == "JOIN")
            {
                _deleteFilterRowButton.gameObject.SetActive(false);
                _logicalOperatorDropdown.gameObject.SetActive(false);
            }
            else
            {
                _deleteFilterRowButton.gameObject.SetActive(true);
                _logicalOperatorDropdown.gameObject.SetActive(true);
                _deleteFilterRowButton.onClick.AddListener(DeleteFilterRow);
            }

            // Restores the controls to the stored operator and value before the first store reads
            // them back.
            EditFilterValues(attr, query);
        
            // RowParams is still null at this point, so this store appends a freshly built DTO for
            // the row.
            UpdateAndStoreParameterValues(editQueryParams, attr);
            _comparisionOperator.OnValueChanged += _ => UpdateAndStoreParameterValues(editQueryParams, attr);
            _valueDropdown.OnValueChanged += _ => UpdateAndStoreParameterValues(editQueryParams, attr);
            _valueRangeSlider.OnEditEnd += () => UpdateAndStoreParameterValues(editQueryParams, attr);
            foreach (var s in _rangeOperators)
            {
                s.OnValueChanged += i => UpdateAndStoreParameterValues(editQueryParams, attr);
            }
        
            // Unlike the new-row Init, every slider movement is stored here, not only the release.
            _inputFieldSlider.onValueChanged.AddListener(_ => UpdateAndStoreParameterValues(editQueryParams, attr));
            _logicalOperatorDropdown.onValueChanged.AddListener(_ => UpdateAndStoreParameterValues(editQueryParams, attr));
        
        
            // Runs on every keystroke; SetSliderValue's tolerance check stops the text written
            // back from the slider from storing the row a second time.
            _singleSliderInputField.onValueChanged.AddListener(text => SetSliderValue(text, editQueryParams, attr));

            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        /// <summary>
        /// Uses the invariant culture so SetSliderValue can parse the same text back, e.g. 12.5 is
        /// written "12.5" and never "12,5".
        /// </summary>
        private void UpdateSliderInputField(float value)
        {
            _singleSliderInputField.text = value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Applies typed text to the slider and stores the row, but only for a value that is inside
        /// the bounds and differs from the slider.
        /// </summary>
        private void SetSliderValue(string val, FilterQuery queryParams, FilterAttribute attr)
        {
            // A cleared field leaves the slider and the stored query unchanged.
            if (val == "") return;
            // The field text is written with the invariant culture, so it is parsed with it too.
            var f = (float)Convert.ToDecimal(val, CultureInfo.InvariantCulture);
            // Out-of-bounds text is ignored, e.g. with bounds 1..10 typing "15" leaves the slider
            // where it was; the field keeps the typed text.
            if (!(f >= _inputFieldSlider.minValue) || !(f <= _inputFieldSlider.maxValue)) return;
            // Values within 0.01 of the slider count as unchanged, which stops the slider-to-text
            // mirroring from looping back into another store.
            if (Math.Abs(f - _inputFieldSlider.value) > 0.01f)
            {
                _inputFieldSlider.value = f;
                UpdateAndStoreParameterValues(queryParams, attr);
            } 
        }
        
        /// <summary>
        /// Applies the current UI style to every control of the row, including hidden ones, so
        /// controls that appear later already match.
        /// </summary>
        public void SetTheme(IUiStyle style)
        {
            ComponentStyling.StyleText(_attributeText, TextType.Regular);
            ComponentStyling.StyleText(_valueText, TextType.Regular);
            ComponentStyling.StyleDropdown(_logicalOperatorDropdown, style, DropdownStyle.Secondary);
            _valueDropdown.SetTheme(style, DropdownStyle.Regular);
            ComponentStyling.StyleRangeSlider(_valueRangeSlider, style);
            
            _comparisionOperator.SetTheme(style, DropdownStyle.Regular);
            
            ComponentStyling.StyleSlider(_inputFieldSlider, style);
            ComponentStyling.StyleInputField(_singleSliderInputField, style);

            foreach (var r in _rangeOperators)
            {
                r.SetTheme(style, DropdownStyle.Regular);
            }
            
            ComponentStyling.SetSelectableColors(_deleteFilterRowButton, SelectableStyle.Icon);
            // The handle sprite is replaced directly on the handle's Image after the slider style
            // has been applied.
            _inputFieldSlider.handleRect.GetComponent<Image>().sprite = _spriteCircleSlider;
        }

        /// <summary>
        /// Rebuilds the controls from a stored DTO: the stored symbol is turned back into a label
        /// and the stored value is pushed into the control for that value type.
        /// </summary>
        private void EditFilterValues(FilterAttribute attr, SearchFilter.QueryParameterDto editableParameters)
        {
            string[] buttonOptionBoolean = { "True", "False" };
            string[] buttonOptionString = { "equals to", "not equals to" };
            // Same label set as in SetParameters; "range" is last, which lets the fixed-value case
            // drop it with Take(Length - 1).
            string[] comparisionExpressionInt = { "greater & equals", "greater than", "less than", "equals to", "not equals to", "range" };
            var globalOperator = attr.ValueType;
            switch (globalOperator)
            {
                case "STRING":
                {
                    // STRING attributes carry their allowed values as a JArray; any other Value
                    // type makes this cast throw.
                    var attributeValues = ((Newtonsoft.Json.Linq.JArray)attr.Value).ToArray();
                    var f = "";

                    // Only "=" and "!=" have labels for strings; any other operator gives "",
                    // which is handed on as the value to select.
                    switch (editableParameters.ComparisonOperator)
                    {
                        case "=":
                            f = "equals to";
                            break;
                        case "!=":
                            f = "not equals to";
                            break;
                        default:
                            f = "";
                            break;
                    }
                    
                    SetComparisionOperation(buttonOptionString, f);
                    // The stored value is matched by its ToString text against the option texts.
                    SetStringAttributeValues(attributeValues, editableParameters.Value.ToString()); 
                    break; 
                }
                case "LONG":
                {
                    _singleSliderInputField.contentType = TMP_InputField.ContentType.IntegerNumber;
                    // Convert.ToInt64 follows Convert's rounding, so a Range bound of 2.5 becomes
                    // 2 and 3.5 becomes 4.
                    var rMin = Convert.ToInt64(attr.Range.Min);
                    var rMax = Convert.ToInt64(attr.Range.Max);
                    
                    var f = ParseOperatorName(editableParameters.ComparisonOperator);
                    object propType;
                    // A range is stored as two subqueries, so the whole SubQuery array is passed
                    // on and unpacked in SetLongAttributeValues; every other operator passes the
                    // single Value.
                    if (f == "range")
                    {
                        propType = editableParameters.SubQuery;
                    } else
                    {
                        propType = editableParameters.Value;
                    }

                    object queryValue = propType;

                    //Tries to capture values with no range, if comparision does not contain greater or less, set all values
                    if (Math.Abs(rMin - rMax) < 0.5f)
                    {
                        _valueText.text = rMin.ToString(CultureInfo.InvariantCulture);
                        SetComparisionOperation(comparisionExpressionInt.Take(comparisionExpressionInt.Length - 1).ToArray(), f);
                    }
                    else
                    {
                        SetComparisionOperation(comparisionExpressionInt, f);
                    }
                    
                
                    SetLongAttributeValues(rMin, rMax, f, queryValue);
                    // The handler maps the selected dropdown index through
                    // comparisionExpressionInt and re-runs the value setup without a value, so
                    // switching operators shows the matching control.
                    _comparisionOperator.OnValueChanged += index => SetLongAttributeValues(rMin, rMax,
                        comparisionExpressionInt[index]);
                    break;
                }
                case "DECIMAL":
                {
                    _singleSliderInputField.contentType = TMP_InputField.ContentType.DecimalNumber;
                    // DECIMAL bounds are handled as floats, so the slider works in float
                    // precision.
                    var rMin = Convert.ToSingle(attr.Range.Min);
                    var rMax = Convert.ToSingle(attr.Range.Max);

                    var f = ParseOperatorName(editableParameters.ComparisonOperator);
                    object propType;
                    if (f == "range")
                    {
                        propType = editableParameters.SubQuery;
                    } else
                    {
                        propType = editableParameters.Value;
                    }
                    
                    object queryValue = propType;

                    // Bounds closer than 0.5 are treated as a single fixed value, e.g. 1.2..1.5
                    // shows the text "1.2".
                    if (Math.Abs(rMin - rMax) < 0.5f)
                    {
                        _valueText.text = rMin.ToString(CultureInfo.InvariantCulture);
                        SetComparisionOperation(comparisionExpressionInt.Take(comparisionExpressionInt.Length - 1).ToArray(), f);
                    }
                    else
                    {
                        SetComparisionOperation(comparisionExpressionInt, f);
                    }
                    
                    SetDecimalAttributeValues(rMin, rMax, f, queryValue);
                    _comparisionOperator.OnValueChanged += index => SetDecimalAttributeValues(rMin, rMax,
                        comparisionExpressionInt[index]);
                    break;
                }
                // Dates are edited as whole years on an integer slider.
                case "DATETIME":
                {
                    _singleSliderInputField.contentType = TMP_InputField.ContentType.IntegerNumber;
                    _inputFieldSlider.wholeNumbers = true;
                    
                    // The lower bound is the year of Range.Min, which must be a boxed DateTime for
                    // this cast; the upper bound is the current year, not Range.Max.
                    var rMin = ((DateTime)attr.Range.Min).Year;
                    var rMax = DateTime.Today.Year;
                    
                    var f = ParseOperatorName(editableParameters.ComparisonOperator);
                    
                    object propType;
                    if (f == "range")
                    {
                        // Range subqueries are rebuilt with year numbers so the float path can
                        // read them, e.g. stored values 2015-01-01 and 2020-01-01 become 2015f and
                        // 2020f, keeping their operators.
                        SearchFilter.QueryParameterDto[] subQueries = new SearchFilter.QueryParameterDto[2];
                        propType = null;
                        var b = (float)DateTime.Parse(editableParameters.SubQuery[0].Value.ToString()).Year;
                        var c = (float)DateTime.Parse(editableParameters.SubQuery[1].Value.ToString()).Year;
                        subQueries[0] = new SearchFilter.QueryParameterDto(editableParameters.SubQuery[0].LogicalOperator, editableParameters.SubQuery[0].PropertyName, editableParameters.SubQuery[0].ComparisonOperator, b);
                        subQueries[1] = new SearchFilter.QueryParameterDto(editableParameters.SubQuery[1].LogicalOperator, editableParameters.SubQuery[1].PropertyName, editableParameters.SubQuery[1].ComparisonOperator, c);
                        propType = subQueries;
                    } else
                    {
                        // A single date is reduced to its year, e.g. 2018-01-01 becomes 2018f.
                        propType = (float)DateTime.Parse(editableParameters.Value.ToString()).Year;
                    }
                    
                    object queryValue = propType;

                    if (Math.Abs(rMin - rMax) < 0.5f)
                    {
                        _valueText.text = rMin.ToString(CultureInfo.InvariantCulture);
                        SetComparisionOperation(comparisionExpressionInt.Take(comparisionExpressionInt.Length - 1).ToArray(), f);
                    }
                    else
                    {
                        SetComparisionOperation(comparisionExpressionInt, f);
                    }

                    // Years go through the float setup, the int bounds widening to float.
                    SetDecimalAttributeValues(rMin, rMax, f, queryValue);
                    _comparisionOperator.OnValueChanged += index => SetDecimalAttributeValues(rMin, rMax,
                        comparisionExpressionInt[index]);
                    break;
                }
                // A boolean row has no value control: "=" restores "True" and "!=" restores
                // "False", and the store later writes true with that operator.
                case "BOOLEAN":
                {
                    var f = "";
                    switch (editableParameters.ComparisonOperator)
                    {
                        case "=":
                            f = "True";
                            break;
                        case "!=":
                            f = "False";
                            break;
                        default:
                            f = "";
                            break;
                    }
                    
                    SetComparisionOperation(buttonOptionBoolean, f);

                    _valueRangeSliderContainer.gameObject.SetActive(false);
                    _inputFieldSliderContainer.gameObject.SetActive(false);
                    _singleSliderInputField.gameObject.SetActive(false);
                    _valueText.gameObject.SetActive(false);
                    _valueDropdown.gameObject.SetActive(false);
                    break;
                }
                default:
                {
                    // Unknown value types get no value control; the row is still stored
                    // afterwards.
                    Debug.LogError("Unhandled Type! " + attr.Value.GetType());
                    break;   
                }
            }
        
            // Raised once the controls match the stored DTO, before Init stores the row.
            FilterRowUpdated?.Invoke();
        }

        /// <summary>
        /// Builds the row's DTO from the visible controls and writes it into
        /// queryParams.Query.SubQuery. Which control is read depends on Range and on what is
        /// active: single slider, range slider or fixed text for ranged types, value dropdown or
        /// the boolean true for the rest.
        /// </summary>
        private void UpdateAndStoreParameterValues(FilterQuery queryParams, FilterAttribute attr)
        {
            string propName = "";
            // Either branch yields a name equal to attr.Name.
            if (queryParams.Query.PropertyName != attr.Name)
            {
                propName = attr.Name;
            }
            else
            {
                propName = queryParams.Query.PropertyName;
            }

            string logicalOperator = "";
        
            // SubQuery is an array, so edits go through a list and are written back as a new array
            // at the end of each branch.
            var query = queryParams.Query.SubQuery.ToList();
            var comparisionOperator = _comparisionOperator.ValueText;
            // A hidden logical dropdown, as on the first row, always yields "AND".
            if (_logicalOperatorDropdown.IsActive())
            {
                logicalOperator = _logicalOperatorDropdown.options[_logicalOperatorDropdown.value].text;    
            }
            else
            {
                logicalOperator = "AND";
            }

            object finalValue = "";
            // Only attributes with a Range take the numeric and date paths; STRING and BOOLEAN
            // rows go to the final branch.
            if (attr.Range != null)
            {
                if (_inputFieldSlider.isActiveAndEnabled)
                {
                    // Recorded before ConvertNumericType runs, which reads it to produce the
                    // stored value.
                    SliderSetValue = _inputFieldSlider.value;
                    // Writes the text only when it differs, so the field is not rewritten with the
                    // same value on every store.
                    if (!_singleSliderInputField.text.Equals(_inputFieldSlider.value.ToString(CultureInfo.InvariantCulture)))
                    {
                        _singleSliderInputField.text = (_inputFieldSlider.value).ToString(CultureInfo.InvariantCulture);
                    }
                    
                    
                    if (RowParams == null)
                    {
                        // First store: a new DTO with the slider value converted to the
                        // attribute's type is appended, e.g. LONG and a slider at 42 store 42L.
                        RowParams = new FilterQuery(_rowIsEnabled, new SearchFilter.QueryParameterDto(logicalOperator, propName, ParseComparisonOperator(comparisionOperator), ConvertNumericType(attr.ValueType)));
                        query.Add(RowParams.Query);

                    } 
                    else
                    {
                        // Later stores find the earlier DTO by its place in the list and put the
                        // rebuilt one in the same slot, so the row keeps its position among the
                        // other rows.
                        var idx = query.IndexOf(RowParams.Query);
                        RowParams = new FilterQuery(_rowIsEnabled ,new SearchFilter.QueryParameterDto(logicalOperator, propName, ParseComparisonOperator(comparisionOperator), ConvertNumericType(attr.ValueType)));
                        query[idx] = RowParams.Query;
                    }

                    queryParams.Query.SubQuery = query.ToArray();
                }
                else if (_valueRangeSlider.isActiveAndEnabled)
                {
                    // The lower handle is kept so a later switch back into range mode starts from
                    // it.
                    SliderSetValue = _valueRangeSlider.MinValue;
                    var minVal = _valueRangeSlider.MinValue;
                    var minOperator = _rangeOperators[0].ValueText;
                    var maxVal = _valueRangeSlider.MaxValue;
                    var maxOperator = _rangeOperators[1].ValueText;
                    
                    // Example: lower operator "<=", bounds 10 and 50, upper operator "<" give "<=
                    // 10&< 50", which ParseRangeValue splits into two subqueries.
                    string rangeStr = $"{minOperator} {minVal.ToString(CultureInfo.InvariantCulture)}&{maxOperator} {maxVal.ToString(CultureInfo.InvariantCulture)}";

                    if (RowParams == null)
                    {
                        // A range row stores no value of its own; the bounds live in the two
                        // subqueries.
                        RowParams = new FilterQuery(_rowIsEnabled, new SearchFilter.QueryParameterDto(logicalOperator, propName, ParseComparisonOperator(comparisionOperator), null, ParseRangeValue(propName, rangeStr, attr.ValueType)));
                        query.Add(RowParams.Query);

                    } 
                    else
                    {
                        //contains won't find it and the hascode for equals is not consistent tried
                        var idx = 0;
                        // The DTO is looked up by Contains first, with a fallback that matches the
                        // entry whose SubQuery is the same array instance as the one stored
                        // before.
                        if (query.Contains(RowParams.Query)) {
                            idx = query.IndexOf(RowParams.Query);
                        }
                        else
                        {
                            idx = query.FindIndex((i) => i.SubQuery == RowParams.Query.SubQuery);
                        }

                        // If neither lookup finds the earlier entry, RowParams and the list stay
                        // unchanged.
                        if (idx >= 0)
                        {
                            RowParams = new FilterQuery(_rowIsEnabled, new SearchFilter.QueryParameterDto(logicalOperator, propName, ParseComparisonOperator(comparisionOperator), null, ParseRangeValue(propName, rangeStr, attr.ValueType)));
                            query[idx] = RowParams.Query;
                        }
                    }
                    
                    queryParams.Query.SubQuery = query.ToArray();
                } else
                {
                    if (_valueText.text.GetType() != typeof(string))
                    {
                        return;
                    }
                    // The fixed value is read back from the label, e.g. "5" gives 5f and a LONG
                    // row stores 5L.
                    SliderSetValue = Convert.ToSingle(_valueText.text, CultureInfo.InvariantCulture);
                    if (RowParams == null)
                    {
                        RowParams = new FilterQuery(_rowIsEnabled, new SearchFilter.QueryParameterDto(logicalOperator, propName, ParseComparisonOperator(comparisionOperator), ConvertNumericType(attr.ValueType)));
                        query.Add(RowParams.Query);

                    } 
                    else
                    {
                        var idx = query.IndexOf(RowParams.Query);
                        RowParams = new FilterQuery(_rowIsEnabled, new SearchFilter.QueryParameterDto(logicalOperator, propName, ParseComparisonOperator(comparisionOperator), ConvertNumericType(attr.ValueType)));
                        query[idx] = RowParams.Query;
                    }

                    queryParams.Query.SubQuery = query.ToArray();
                }
            }
            else
            {
                // A shown value dropdown supplies the selected text as the value.
                if (_valueDropdown.isActiveAndEnabled)
                {
                    finalValue = _valueDropdown.ValueText;
                }
                else
                {
                    // Boolean rows hide the dropdown, so the stored value is true and the
                    // True/False choice is carried by the operator as "=" or "!=".
                    finalValue = true;
                }

                if (RowParams == null)
                {
                    RowParams = new FilterQuery(_rowIsEnabled, new SearchFilter.QueryParameterDto(logicalOperator, propName, ParseComparisonOperator(comparisionOperator), finalValue));
                    query.Add(RowParams.Query);

                } 
                else
                {
                    var idx = query.IndexOf(RowParams.Query);
                    // If the earlier entry is no longer in the list, nothing is replaced.
                    if (idx >= 0)
                    {
                        RowParams = new FilterQuery(_rowIsEnabled, new SearchFilter.QueryParameterDto(logicalOperator,  propName, ParseComparisonOperator(comparisionOperator), finalValue));
                        query[idx] = RowParams.Query;
                    }
                }
                
                queryParams.Query.SubQuery = query.ToArray();
            }

            // Raised after every store, including the one Init makes during setup.
            FilterRowUpdated?.Invoke();
        }

        /// <summary>
        /// Turns "op value&amp;op value" into one DTO per part, each joined with AND, with the
        /// value converted for LONG, DECIMAL or DATETIME. Every part needs an operator, a space and
        /// a number, otherwise indexing ss[1] or the parse fails.
        /// </summary>
        private static SearchFilter.QueryParameterDto[] ParseRangeValue(string propertyType, string input, string valueType)
        {
            var arr = input.Split('&');
            var queryParams = new SearchFilter.QueryParameterDto[arr.Length];

            object value = "";
            for (var i = 0; i < arr.Length; i++)
            {
                var s = arr[i];
                var ss = s.Split(' ');
                if (valueType == "LONG")
                {
                    // Decimal parsing first, then truncation toward zero, e.g. "10.7" becomes 10.
                    value = (long)Convert.ToDecimal(ss[1], CultureInfo.InvariantCulture);
                } 
                else if (valueType == "DECIMAL")
                {
                    value = Convert.ToDecimal(ss[1], CultureInfo.InvariantCulture);
                } 
                else if (valueType == "DATETIME")
                {
                    var year = ss[1];
                    // A DATETIME bound is the first of January of that year, e.g. "2015" becomes
                    // 2015-01-01.
                    value = new DateTime((int)Convert.ToDecimal(year, CultureInfo.InvariantCulture), 1, 1);
                }
                // For any other value type the value is left as it was, "" for the first part.
                var queryItem = new SearchFilter.QueryParameterDto("AND", propertyType, ss[0], value);
                queryParams[i] = queryItem;
            }

            return queryParams;
        }
        
        /// <summary>
        /// Converts SliderSetValue to the type the stored DTO uses for the attribute's value type;
        /// any other type gives null.
        /// </summary>
        private object ConvertNumericType(string value)
        {
            object t = null;
            switch (value)
            {
                case "LONG":
                    // The cast truncates, e.g. 42.7 becomes 42.
                    t = (long)SliderSetValue;
                    break;
                case "DECIMAL":
                    // Goes through float, so 0.1f becomes a decimal rounded to float precision
                    // rather than the exact slider text.
                    t = (decimal)SliderSetValue;
                    break;
                case "DATETIME":
                    // The year must be in DateTime's 1..9999 range, otherwise the DateTime
                    // constructor throws.
                    var year = (int)SliderSetValue;
                    t = new DateTime(year, 1, 1);
                    break; 
            }
            return t;
        }

        /// <summary>
        /// Maps the labels shown in the dropdowns to the symbols stored in the query; several
        /// labels share a symbol, e.g. "True", "has" and "equals to" all give "=".
        /// </summary>
        private static string ParseComparisonOperator(string input)
        {
            switch (input)
            {
                case "True": return "=";
                case "False": return "!=";
                case "has": return "=";
                case "has not": return "!=";
                case "equals to": return "=";
                case "not equals to": return "!=";
                case "equals": return "=";
                case "greater than": return ">";
                case "greater & equals": return ">=";
                case "less than": return "<";
                case "range": return "RANGE";
                // Unlisted labels, including an empty selection, give null as the operator.
                default: return null;
            }
        }

        /// <summary>
        /// Inverse mapping used when restoring a stored DTO; any symbol not listed, such as
        /// "&lt;=", gives "".
        /// </summary>
        private static string ParseOperatorName(string input)
        {
            return input switch
            {
                "=" => "equals to",
                "!=" => "not equals to",
                "<" => "less than",
                ">" => "greater than",
                "RANGE" => "range",
                ">=" => "greater & equals",
                _ => ""
            };
        }

        /// <summary>
        /// Builds the controls for a new row from the attribute alone, without preselecting an
        /// operator or value from a stored query.
        /// </summary>
        private void SetParameters(FilterAttribute filterAttribute)
        {
            // A blank attribute name sets up no controls and raises no update.
            if (filterAttribute.Name.IsNullOrWhitespace())
            {
                return;
            }
        
            string[] buttonOptionBoolean = { "True", "False" };
            string[] buttonOptionString = { "equals to", "not equals to" };
            string[] comparisionExpressionNumber = { "greater & equals", "greater than", "less than", "equals to", "not equals to", "range" };
            var globalOperator = filterAttribute.ValueType;
            switch (globalOperator)
            {
                case "STRING":
                {
                    // STRING attributes must carry their options as a JArray; any other Value type
                    // makes this cast throw.
                    var atributes = ((Newtonsoft.Json.Linq.JArray)filterAttribute.Value).ToArray();
                    SetComparisionOperation(buttonOptionString);
                    SetStringAttributeValues(atributes);
                    break;
                }
                case "LONG":
                {
                    _singleSliderInputField.contentType = TMP_InputField.ContentType.IntegerNumber;
                    var rMin = Convert.ToInt64(filterAttribute.Range.Min);
                    var rMax = Convert.ToInt64(filterAttribute.Range.Max);

                    //Tries to capture values with no range, if comparision does not contain greater or less, set all values
                    if (Math.Abs(rMin - rMax) < 0.5f)
                    {
                        _valueText.text = rMin.ToString(CultureInfo.InvariantCulture);
                        SetComparisionOperation(comparisionExpressionNumber.Take(comparisionExpressionNumber.Length - 1).ToArray());
                    }
                    else
                    {
                        SetComparisionOperation(comparisionExpressionNumber);
                    }
                    // New numeric rows start at dropdown index 1 of the options as
                    // SetComparisionOperation set them.
                    _comparisionOperator.SetValue(1);
                    
                
                    // The value setup uses "greater & equals", the first entry of the array, which
                    // is not "range", so the single slider or the fixed label is shown.
                    SetLongAttributeValues(rMin, rMax, comparisionExpressionNumber[0]);
                
                    // Attached before Init attaches its storing handler, so the controls are
                    // switched first when the operator changes.
                    _comparisionOperator.OnValueChanged += index => SetLongAttributeValues(rMin, rMax,
                        comparisionExpressionNumber[index]);
                    break;
                }
                case "DECIMAL":
                {
                    _singleSliderInputField.contentType = TMP_InputField.ContentType.DecimalNumber;
                    var rMin = Convert.ToSingle(filterAttribute.Range.Min);
                    var rMax = Convert.ToSingle(filterAttribute.Range.Max);

                    //Tries to capture values with no range, if comparision does not contain greater or less, set all values
                    if (Math.Abs(rMin - rMax) < 0.5f)
                    {
                        _valueText.text = rMin.ToString(CultureInfo.InvariantCulture);
                        SetComparisionOperation(comparisionExpressionNumber.Take(comparisionExpressionNumber.Length - 1).ToArray());
                    }
                    else
                    {
                        SetComparisionOperation(comparisionExpressionNumber);
                    }
                    _comparisionOperator.SetValue(1);

                    SetDecimalAttributeValues(rMin, rMax, comparisionExpressionNumber[0]);
                    _comparisionOperator.OnValueChanged += index => SetDecimalAttributeValues(rMin, rMax,
                        comparisionExpressionNumber[index]);


                    break;
                }
                case "DATETIME":
                {
                    _singleSliderInputField.contentType = TMP_InputField.ContentType.IntegerNumber;
                    _inputFieldSlider.wholeNumbers = true;

                    // Both bounds come from Range here, unlike EditFilterValues, where the upper
                    // bound is the current year.
                    var rMin = ((DateTime)filterAttribute.Range.Min).Year;
                    var rMax = ((DateTime)filterAttribute.Range.Max).Year;
                    
                    //Tries to capture values with no range, if comparision does not contain greater or less, set all values
                    if (Math.Abs(rMin - rMax) < 0.5f)
                    {
                        _valueText.text = rMin.ToString(CultureInfo.InvariantCulture);
                        SetComparisionOperation(comparisionExpressionNumber.Take(comparisionExpressionNumber.Length - 1).ToArray());
                    }
                    else
                    {
                        SetComparisionOperation(comparisionExpressionNumber);
                    }
                    _comparisionOperator.SetValue(1);
                    
                    SetDecimalAttributeValues(rMin, rMax, comparisionExpressionNumber[0]);
                
                    _comparisionOperator.OnValueChanged += index => SetDecimalAttributeValues(rMin, rMax,
                        comparisionExpressionNumber[index]);
                    break;
                }
                // Booleans need only the comparison operator, which holds "True" or "False"; every
                // value control stays hidden.
                case "BOOLEAN":
                {
                    SetComparisionOperation(buttonOptionBoolean);

                    _valueRangeSliderContainer.gameObject.SetActive(false);
                    _valueDropdown.gameObject.SetActive(false);
                    break;
                }
                default:
                {
                    Debug.LogError("Unhandled Type! " + filterAttribute.Value.GetType());
                    break;   
                }
            }
        
            FilterRowUpdated?.Invoke();
        }
    
        /// <summary>
        /// Resets the value area by hiding all four value controls and showing the comparison
        /// dropdown; callers run it before the value setup, which then shows the one control that
        /// is needed.
        /// </summary>
        private void SetComparisionOperation(string[] comparisionExpression, string valueToSet = null)
        {
        
            _valueRangeSliderContainer.gameObject.SetActive(false);
            _valueText.gameObject.SetActive(false);
            _valueDropdown.gameObject.SetActive(false);
            _inputFieldSliderContainer.gameObject.SetActive(false);
            _comparisionOperator.gameObject.SetActive(true);
        
            // Options appear sorted, and any preselection looks the label up in this array after
            // sorting, so it matches the dropdown's order.
            comparisionExpression.Sort();
            _comparisionOperator.SetOptions(comparisionExpression);
            if(valueToSet != null) 
            {
                _comparisionOperator.SetValue(comparisionExpression.GetIndex(valueToSet));
            }
        }

        /// <summary>
        /// Fills the value dropdown from any enumerable of values and optionally selects the option
        /// whose text equals valueToSet.
        /// </summary>
        private void SetStringAttributeValues(object filterAttribute, string valueToSet = null)
        {
            _valueRangeSliderContainer.gameObject.SetActive(false);
            _valueText.gameObject.SetActive(false);
            _valueDropdown.gameObject.SetActive(true);
            _inputFieldSliderContainer.gameObject.SetActive(false);
        
            var optionStrings = new List<string>();
            // Enumerated through dynamic, so the argument only has to be enumerable at run time,
            // such as the JToken array passed in.
            foreach (var attribute in (dynamic)filterAttribute)
            {
                optionStrings.Add(attribute.ToString());
            }
            // Sorted before any index is looked up, so the selection index matches the dropdown's
            // order.
            optionStrings.Sort();
            _valueDropdown.SetOptions(optionStrings);
            if(valueToSet != null)
            {
                var idx = optionStrings.ToArray().GetIndex(valueToSet);
                _valueDropdown.SetValue(idx);   
            }
        
        }

        /// <summary>
        /// Shows either the range slider or the single slider or the fixed label for float-valued
        /// attributes and optionally restores a stored value; DECIMAL and DATETIME rows use it.
        /// </summary>
        private void SetDecimalAttributeValues(float min, float max, string comparisionOperator, object valueToSet = null)
        {
            if (string.Equals(comparisionOperator, "range"))
            {
                //needed to generate rangeValue's string
                var arr = new[] { "<", "<=" };
                _valueDropdown.gameObject.SetActive(false);
                _inputFieldSliderContainer.gameObject.SetActive(false);
                _valueRangeSliderContainer.gameObject.SetActive(true);

                if (SliderSetValue != 0f) // first = zero, after set it values
                {
                    if (_valueRangeSlider.MinValue == 0)  //** so it could be necessary to init the slider with set or not set parameter, clicking and selecting options, the input gets null!
                    {
                        // Example: bounds 0..100 with SliderSetValue 20 start the handles at 20
                        // and 100.
                        _valueRangeSlider.Init(new FloatRange(min, max), new FloatRange(SliderSetValue, max));
                    }
                    else
                    {
                        _valueRangeSlider.SetCurrentValue(new FloatRange(SliderSetValue, max));
                    }
                }
                else
                {
                    // With nothing stored yet, the slider is initialised with the attribute's
                    // bounds only.
                    _valueRangeSlider.Init(new FloatRange(min, max));
                }
                
                //*this was completly wrong in older version, the range dropdown values need to be here since the setValue below onValueChanged Event of the comparision operator needs them
                arr.Sort();
                _rangeOperators[0].SetOptions(arr);
                _rangeOperators[1].SetOptions(arr);
                // Preselects "<=" as the upper bound's operator.
                _rangeOperators[1].SetValue(1);
                
                // The handles' own value labels are turned off for this slider.
                _valueRangeSlider.SetHandleValueHidden(true);
                if (valueToSet != null)
                {
                    // valueToSet must be a QueryParameterDto array with at least two entries here,
                    // which EditFilterValues supplies from the stored SubQuery.
                    var val = (dynamic)valueToSet;
                    SearchFilter.QueryParameterDto[] value = val;
                    
                    _valueRangeSlider.SetCurrentValue(new FloatRange(Convert.ToSingle(value[0].Value), Convert.ToSingle(value[1].Value)));
                    // Each bound's operator is selected by its position in arr, e.g. "<=" selects
                    // index 1.
                    _rangeOperators[0].SetValue(arr.GetIndex(value[0].ComparisonOperator));
                    _rangeOperators[1].SetValue(arr.GetIndex(value[1].ComparisonOperator));
                }
            }
            else
            {
                //captures case where min,max == e.g. (0, 0), so only a equals to can be defined!
                if (Math.Abs(min - max) < 0.1f)
                {
                    _valueText.gameObject.SetActive(true);
                    _valueText.text = min.ToString(CultureInfo.InvariantCulture);
                    return;
                }
            
                _valueDropdown.gameObject.SetActive(false);
                _valueText.gameObject.SetActive(false);
                _inputFieldSliderContainer.gameObject.SetActive(true);
                _valueRangeSliderContainer.gameObject.SetActive(false);

                // With a stored value and a slider still at minimum 0, the bounds are set and the
                // slider moved to that value.
                if (SliderSetValue != 0f)
                {
                    if (_inputFieldSlider.minValue == 0)
                    {
                        _inputFieldSlider.minValue = min;
                        _inputFieldSlider.maxValue = max;
                        _inputFieldSlider.value = SliderSetValue;
                        // Small ranges such as 0..1 allow fractional values, e.g. 0.25; elsewhere
                        // wholeNumbers keeps its earlier setting.
                        if (min <= 0 && max <= 1)
                        {
                            _inputFieldSlider.wholeNumbers = false;
                        }
                    }
                    else
                    {
                        _valueRangeSlider.SetCurrentValue(new FloatRange(SliderSetValue, max));
                    }
                }
                else
                {
                    // With nothing stored yet, only the bounds are set and the slider value is
                    // left where it is.
                    _inputFieldSlider.minValue = min;
                    _inputFieldSlider.maxValue = max;
                    
                    
                    // Here the limit is 2, e.g. bounds 0..2 allow 1.5.
                    if (min <= 0 && max <= 2)
                    {
                        _inputFieldSlider.wholeNumbers = false;
                    }
                }
                
                if (valueToSet != null)
                {
                    // valueToSet must convert to float, which holds for the stored Value and for
                    // the year floats from the DATETIME branch.
                    var val = Convert.ToSingle(valueToSet);
                
                    _inputFieldSlider.value = val;
                    if (min <= 0 && max <= 2)
                    {
                        _inputFieldSlider.wholeNumbers = false;
                    }
                }
            }
        }

        /// <summary>
        /// Long counterpart of SetDecimalAttributeValues; the same structure, but the single slider
        /// is kept on whole numbers.
        /// </summary>
        private void SetLongAttributeValues(long min, long max, string comparisionOperator, object valueToSet = null)
        {
            if (string.Equals(comparisionOperator, "range"))
            {
                var arr = new[] { "<", "<=" };
                _valueDropdown.gameObject.SetActive(false);
                _inputFieldSliderContainer.gameObject.SetActive(false);
                _valueRangeSliderContainer.gameObject.SetActive(true);

                if (SliderSetValue != 0f) // first = zero, after set it values
                {
                    if (_valueRangeSlider.MinValue == 0)  //** so it could be necessary to init the slider with set or not set parameter, clicking and selecting options, the input gets null!
                    {
                        _valueRangeSlider.Init(new FloatRange(min, max), new FloatRange(SliderSetValue, max));
                    }
                    else
                    {
                        _valueRangeSlider.SetCurrentValue(new FloatRange(SliderSetValue, max));
                    }
                }
                else
                {
                    _valueRangeSlider.Init(new FloatRange(min, max));
                }
                
                //*this was completly wrong in older version, the range dropdown values need to be here since the setValue below onValueChanged Event of the comparision operator needs them
                arr.Sort();
                _rangeOperators[0].SetOptions(arr);
                _rangeOperators[1].SetOptions(arr);
                _rangeOperators[1].SetValue(1);
                
                _valueRangeSlider.SetHandleValueHidden(true);
                if (valueToSet != null)
                {
                    var val = (dynamic)valueToSet;
                    SearchFilter.QueryParameterDto[] value = val;
                    
                    // Stored bounds are converted to long before going to the float range, so
                    // fractional stored bounds are rounded by Convert.
                    _valueRangeSlider.SetCurrentValue(new FloatRange(Convert.ToInt64(value[0].Value), Convert.ToInt64(value[1].Value)));
                    _rangeOperators[0].SetValue(arr.GetIndex(value[0].ComparisonOperator));
                    _rangeOperators[1].SetValue(arr.GetIndex(value[1].ComparisonOperator));
                }
            }
            else
            {
                //captures case where min,max == e.g. (0, 0), so only a equals to can be defined!
                if (Math.Abs(min - max) < 0.1f)
                {
                    _valueText.gameObject.SetActive(true);
                    _valueText.text = min.ToString(CultureInfo.InvariantCulture);
                    return;
                }
            
                _valueDropdown.gameObject.SetActive(false);
                _valueText.gameObject.SetActive(false);
                _inputFieldSliderContainer.gameObject.SetActive(true);
                _valueRangeSliderContainer.gameObject.SetActive(false);

                if (SliderSetValue != 0f)
                {
                    // Bounds are set and the slider moved to the stored value only when its
                    // minimum is still 0.
                    if (_inputFieldSlider.minValue == 0)
                    {
                        _inputFieldSlider.minValue = min;
                        _inputFieldSlider.maxValue = max;
                        _inputFieldSlider.value = SliderSetValue;
                        if (min <= 0 && max <= 1)
                        {
                            _inputFieldSlider.wholeNumbers = true;
                        }
                    }
                    else
                    {
                        _valueRangeSlider.SetCurrentValue(new FloatRange(SliderSetValue, max));
                    }
                }
                else
                {
                    _inputFieldSlider.minValue = min;
                    _inputFieldSlider.maxValue = max;
                    // Whole numbers are enforced so the stored value is an integer.
                    _inputFieldSlider.wholeNumbers = true;
                }
                
                if (valueToSet != null)
                {
                    // Convert.ToInt64 rounds, e.g. a stored 7.6 moves the slider to 8.
                    var val = Convert.ToInt64(valueToSet);
		
                    _inputFieldSlider.value = val;
                    // Enforced again after setting the value, since earlier steps in this method
                    // can leave it off.
                    _inputFieldSlider.wholeNumbers = true;
                }
            }
        }
    
       /// <summary>
       /// Enables or disables interaction with the row's comparison operator, range operators,
       /// the active value control and the delete button.
       /// </summary>
       /// <param name="isEnabled"> enables / disables the rows value && comparision operator by true or false </param>
        public void DisablingParameters(bool isEnabled)
        {
            _comparisionOperator.IsInteractable = isEnabled;
        
            foreach (var t in _rangeOperators)
            {
                t.IsInteractable = isEnabled;
            }
        
            if (_valueDropdown.isActiveAndEnabled)
            {
                _valueDropdown.IsInteractable = isEnabled; 
            } 
            else if (_valueRangeSlider.isActiveAndEnabled)
            {
                _valueRangeSlider.Interactible = isEnabled;
            }
            else if (_inputFieldSlider.isActiveAndEnabled)
            {
                _inputFieldSlider.interactable = isEnabled;
                _singleSliderInputField.interactable = isEnabled;
            }

            if (_deleteFilterRowButton.isActiveAndEnabled)
            {
                _deleteFilterRowButton.interactable = isEnabled;
            }
        
            // The event fires before _rowIsEnabled changes, and the new flag reaches the query
            // only with the next store, because RowParams keeps the flag it was built with.
            FilterRowUpdated?.Invoke();
        
            _rowIsEnabled = isEnabled;
        }
        
        /// <summary>
        /// Asks the owner to remove this row; this method itself leaves the row's entry in the
        /// parent's SubQuery.
        /// </summary>
        private void DeleteFilterRow()
        {
            // Removing the listeners first makes a second click on the same button raise nothing.
            _deleteFilterRowButton.onClick.RemoveAllListeners();
            // The row's own GameObject is passed so the listener knows which row to remove.
            FilterRowDelete?.Invoke(gameObject);
        
            FilterRowUpdated?.Invoke();
        }
    }
};
