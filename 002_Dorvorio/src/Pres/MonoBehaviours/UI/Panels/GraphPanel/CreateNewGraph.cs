/*
 * Builds a graph by letting the user pick a chart type and attributes, then passes the result to a
 * callback supplied by the caller. Init decides from the first supplied attribute whether to work
 * in prospect mode or in plain mode. In prospect mode, attributes are picked through a shared
 * selection popup, whose handler writes into per-axis name lists. In plain mode, attributes are
 * picked through dropdowns. The chart type decides which axis containers are visible. CreateGraph
 * then reads whichever control is visible for each axis, so visibility and selection state must
 * stay in step.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using E2C;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Utils;
using Dorvorio.Pres;
using Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.ProspectPlotPanel.PlotSelectionInput;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Generic.Plotting;
using Dorvorio.Shared.Models.NOD.Prospect;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.GraphPanel
{
    public class CreateNewGraph : MonoBehaviour
    {
        [SerializeField] private TMP_Dropdown _chartTypeDropdown = null!;
        [SerializeField] private TMP_Dropdown _xAttributeBarDropdown = null!;
        [SerializeField] private TMP_Dropdown _yAttributeBarDropdown = null!;
        [SerializeField] private Button _xMultipleAttributesButton = null!;
        [SerializeField] private Button _yMultipleAttributesButton = null!;
        [SerializeField] private Button _addButton = null!;
        [SerializeField] private Button _confirmButton = null!;
        [SerializeField] private Button _cancelButton = null!;
        [SerializeField] private GameObject _graphOptions = null!;
        [SerializeField] private Image _background = null!;

        /// <summary>
        /// Receives the X attribute name, the Y attribute names and the chart type when the user
        /// confirms.
        /// </summary>
        private Action<string, string[], E2Chart.ChartType> _addGraphAction = null!;
        private ProspectPlotSelectionInputPopup _prospectPlotSelectionInputPopup = null!;
        private readonly List<string> _selectedXAttributes = new List<string>();
        private readonly List<string> _selectedYAttributes = new List<string>();

        /// <summary>
        /// Kept so the previous handler can be unsubscribed before the popup is reopened for the
        /// other axis.
        /// </summary>
        private Action<IEnumerable<PlottableProspectAttributeValue>>? _selectionChangedHandler;
        /// <summary>
        /// True for a scatter plot, where the popup allows only one pick per axis; false for a bar
        /// chart, which allows several.
        /// </summary>
        private bool _singleSelection;

        /// <summary>
        /// Chosen once in Init and used to switch between popup buttons and dropdowns throughout.
        /// </summary>
        private bool _isProspectAttribute;
        private const string _defaultButtonText = "Select an attribute...";

        public void Init(List<IPlottableAttributeValue> possibleAttributesGraph, Action<string, string[], E2Chart.ChartType> addGraphAction)
        {
            _addGraphAction = addGraphAction;

            // An empty list gives null from FirstOrDefault, so it falls into plain mode.
            _isProspectAttribute = possibleAttributesGraph.FirstOrDefault() is PlottableProspectAttributeValue;
            // Listeners must exist before ChartTypeSelected runs below, and the popup must be
            // fetched before its triggers are registered.
            SetupEventListeners();
            InitializeSelectionPopup(possibleAttributesGraph);

            if (_isProspectAttribute)
            {
                InitializeAttributeSelections(possibleAttributesGraph);
            }

            InitializeDropdowns(possibleAttributesGraph);

            _graphOptions.SetActive(false);
            _addButton.gameObject.SetActive(true);
            
            // Index 0 is "Bar Chart", so the visibility and selection state start in bar-chart
            // form.
            ChartTypeSelected(0);
            
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        private void SetupEventListeners()
        {
            // Clearing first keeps a repeated Init from stacking handlers on these buttons.
            _addButton.onClick.RemoveAllListeners();
            _confirmButton.onClick.RemoveAllListeners();
            _cancelButton.onClick.RemoveAllListeners();
            _yMultipleAttributesButton.onClick.RemoveAllListeners();

            _addButton.onClick.AddListener(ShowGraphOptions);
            _confirmButton.onClick.AddListener(CreateGraph);
            _cancelButton.onClick.AddListener(ResetGraphUI);
            _chartTypeDropdown.onValueChanged.AddListener(ChartTypeSelected);
        }

        private void InitializeSelectionPopup(List<IPlottableAttributeValue> possibleAttributesGraph)
        {
            // The popup is one shared instance, and both axis buttons drive it.
            _prospectPlotSelectionInputPopup = AppManagers.UiManager.Instance.Canvases.MainCanvas.PopupsContainer.GetPopup<ProspectPlotSelectionInputPopup>();
            _prospectPlotSelectionInputPopup.Init();

            SetupPopupTrigger(_xMultipleAttributesButton, () => MultipleAttributesPopup(possibleAttributesGraph, "x"));
            SetupPopupTrigger(_yMultipleAttributesButton, () => MultipleAttributesPopup(possibleAttributesGraph, "y"));
        }

        private void SetupPopupTrigger(Button button, Action action)
        {
            // Reuses an existing EventTrigger on the button, so the same GameObject never gets a
            // second one.
            if (!button.gameObject.TryGetComponent<EventTrigger>(out var trigger))
            {
                trigger = button.gameObject.AddComponent<EventTrigger>();
            }

            _prospectPlotSelectionInputPopup.AddTrigger(trigger, action);
        }

        private void InitializeAttributeSelections(List<IPlottableAttributeValue> possibleAttributesGraph)
        {
            _selectedXAttributes.Clear();
            _selectedYAttributes.Clear();

            SetButtonToDefaultState(_xMultipleAttributesButton, _selectedXAttributes);
            SetButtonToDefaultState(_yMultipleAttributesButton, _selectedYAttributes);
            
            // Confirm stays off until HandleSelectionChanged sees a usable selection.
            _confirmButton.interactable = false;
        }

        private void SetButtonToDefaultState(Button button, List<string> selectedAttributes)
        {
            // Clears the list as well as the label, so the text and the stored selection always
            // reset together.
            selectedAttributes.Clear();
            button.GetComponentInChildren<TextMeshProUGUI>().text = _defaultButtonText;
        }

        private void InitializeDropdowns(List<IPlottableAttributeValue> possibleAttributesGraph)
        {
            _chartTypeDropdown.ClearOptions();
            _xAttributeBarDropdown.ClearOptions();
            _yAttributeBarDropdown.ClearOptions();

            // Both axis dropdowns get the same name list, sorted by the default string comparer.
            var listAttributes = possibleAttributesGraph
                .Select(x => x.AttributeName)
                .OrderBy(x => x)
                .ToList();

            // The order matters: ChartTypeSelected and CreateGraph compare the option text with
            // "Bar Chart", and index 0 is treated as the default.
            _chartTypeDropdown.AddOptions(new List<string> { "Bar Chart", "Scatter Plot" });
            _xAttributeBarDropdown.AddOptions(listAttributes);
            _yAttributeBarDropdown.AddOptions(listAttributes);
        }

        private void ShowGraphOptions()
        {
            _graphOptions.SetActive(true);
            _addButton.gameObject.SetActive(false);
            
            // Every opening starts prospect selections from scratch, because ResetGraphUI leaves
            // the name lists untouched.
            if (_isProspectAttribute)
            {
                SetButtonToDefaultState(_xMultipleAttributesButton, _selectedXAttributes);
                SetButtonToDefaultState(_yMultipleAttributesButton, _selectedYAttributes);
                _confirmButton.interactable = false;
            }
        }

        private void CreateGraph()
        {
            // Any text other than "Bar Chart" maps to Scatter.
            var chartType = _chartTypeDropdown.options[_chartTypeDropdown.value].text == "Bar Chart" ? E2Chart.ChartType.Bar : E2Chart.ChartType.Scatter;

            // The visible container decides the source of X. In bar-chart mode both X containers
            // are hidden, so X is an empty string. In prospect scatter mode with nothing picked it
            // would be null, but confirm is disabled then.
            var xAttribute = _xMultipleAttributesButton.transform.parent.gameObject.activeSelf
                ? _selectedXAttributes.FirstOrDefault()
                : _xAttributeBarDropdown.transform.parent.gameObject.activeSelf
                    ? _xAttributeBarDropdown.options[_xAttributeBarDropdown.value].text
                    : string.Empty;

            // For example, a prospect bar chart with Y picks ["A","B"] calls the callback with
            // ("", ["A","B"], Bar). A plain scatter plot sends the single Y dropdown text.
            var yAttributes = _yMultipleAttributesButton.transform.parent.gameObject.activeSelf
                ? new List<string>(_selectedYAttributes)
                : _yAttributeBarDropdown.transform.parent.gameObject.activeSelf
                    ? new List<string> { _yAttributeBarDropdown.options[_yAttributeBarDropdown.value].text }
                    : new List<string> { string.Empty };

            _addGraphAction?.Invoke(xAttribute!, yAttributes.ToArray(), chartType);
            ResetGraphUI();
        }

        /// <summary>
        /// Runs from Init and from the dropdown's onValueChanged, so every chart-type change clears
        /// prospect picks. A pick made for one mode could break the single-selection rule of the
        /// other.
        /// </summary>
        private void ChartTypeSelected(int index)
        {
            var isBarChart = _chartTypeDropdown.options[index].text == "Bar Chart";
            _singleSelection = !isBarChart;

            UpdateUIVisibility(isBarChart);
            
            if(_isProspectAttribute)
            {
                SetButtonToDefaultState(_xMultipleAttributesButton, _selectedXAttributes);
                SetButtonToDefaultState(_yMultipleAttributesButton, _selectedYAttributes);
                _confirmButton.interactable = false;
            }
        }

        private void UpdateUIVisibility(bool isBarChart)
        {
            // Bar chart: no X control, and Y uses the popup button in prospect mode or the
            // dropdown in plain mode. Scatter: X also appears, shown as a popup button or a
            // dropdown by the same rule. CreateGraph and HandleSelectionChanged read these
            // activeSelf flags.
            bool prospectsBar = _isProspectAttribute && !isBarChart;
            bool iterationBar = !_isProspectAttribute && !isBarChart;
            bool prospects = _isProspectAttribute;
            bool iteration = !_isProspectAttribute;
            
            _xMultipleAttributesButton.transform.parent.gameObject.SetActive(prospectsBar);
            _xAttributeBarDropdown.transform.parent.gameObject.SetActive(iterationBar);
            _yMultipleAttributesButton.transform.parent.gameObject.SetActive(prospects);
            _yAttributeBarDropdown.transform.parent.gameObject.SetActive(iteration);
        }

        /// <summary>
        /// Only indices and panel visibility are reset here; prospect name lists are cleared on the
        /// next ShowGraphOptions.
        /// </summary>
        private void ResetGraphUI()
        {
            _chartTypeDropdown.value = 0;
            _xAttributeBarDropdown.value = 0;
            _yAttributeBarDropdown.value = 0;

            _graphOptions.SetActive(false);
            _addButton.gameObject.SetActive(true);
        }

        private void MultipleAttributesPopup(List<IPlottableAttributeValue> possibleAttributesGraph, string axis)
        {
            // Removing the old handler keeps a selection from being written into both axis lists
            // when the popup is switched between X and Y.
            if(_selectionChangedHandler != null )
                _prospectPlotSelectionInputPopup.SelectionInput.OnSelectionChanged -= _selectionChangedHandler;
            
            _prospectPlotSelectionInputPopup.SelectionInput.SetSelectionType(_singleSelection ? SelectionType.Single : SelectionType.Multiple);
            _prospectPlotSelectionInputPopup.PreferredAlignment = Alignment.Right;
            _prospectPlotSelectionInputPopup.Show();

            // Only prospect attributes are offered, and plain-mode entries are dropped.
            var properties = possibleAttributesGraph.OfType<PlottableProspectAttributeValue>().ToArray();
            // Preselects the names already stored for this axis, so reopening the popup shows the
            // current picks.
            var selectedValues = GetSelectedValues(axis, properties);

            _prospectPlotSelectionInputPopup.SetLayout(properties);
            _prospectPlotSelectionInputPopup.SelectionInput.SetSelected(selectedValues, false);

            // The lambda captures the axis, so later selection events update only the axis that
            // opened the popup.
            _selectionChangedHandler = selection => 
                HandleSelectionChanged(selection, possibleAttributesGraph, axis);
            
            _prospectPlotSelectionInputPopup.SelectionInput.OnSelectionChanged += _selectionChangedHandler;
        }

        private List<PlottableProspectAttributeValue> GetSelectedValues(string axis, PlottableProspectAttributeValue[] properties)
        {
            var selectedAttributes = axis == "x" ? _selectedXAttributes : _selectedYAttributes;
            // Matching is by AttributeName, so properties sharing a stored name are all
            // preselected.
            return properties.Where(x => selectedAttributes.Contains(x.AttributeName)).ToList();
        }

        private void HandleSelectionChanged(IEnumerable<PlottableProspectAttributeValue> selection, 
            List<IPlottableAttributeValue> possibleAttributesGraph, string axis)
        {
            var selectedAttributes = axis == "x" ? _selectedXAttributes : _selectedYAttributes;
            var attributesButton = axis == "x" ? _xMultipleAttributesButton : _yMultipleAttributesButton;

            selectedAttributes.Clear();
            // The popup's full current selection replaces the list rather than adding to it.
            selectedAttributes.AddRange(selection.Select(x => x.AttributeName));

            // An empty pick restores the placeholder and blocks confirm, whichever axis changed.
            if (selectedAttributes.Count == 0)
            {
                SetButtonToDefaultState(attributesButton, selectedAttributes);
                _confirmButton.interactable = false;
                return;
            }

            GenerateMultipleAttributesButtonText(selectedAttributes, attributesButton);

            // Y is always needed. X is needed only when its popup button is visible, which means
            // prospect scatter mode. For example, Y=["A"] with X empty keeps confirm off until
            // X=["B"] is picked.
            if (_selectedYAttributes.Count > 0)
            {
                if (_xMultipleAttributesButton.transform.parent.gameObject.activeSelf)
                    _confirmButton.interactable = _selectedXAttributes.Count > 0;
                else
                    _confirmButton.interactable = true;
            }
            else
            {
                _confirmButton.interactable = false;
            }
        }

        private void GenerateMultipleAttributesButtonText(List<string> selectedAttributes, Button attributesButton)
        {
            // For example, ["A","B"] is shown as "A, B".
            var buttonText = string.Join(", ", selectedAttributes);
            attributesButton.GetComponentInChildren<TextMeshProUGUI>().text = buttonText;
        }

        public void SetTheme(IUiStyle style)
        {
            ComponentStyling.StyleButton(_addButton, style, SelectableStyle.Standard, true);
            ComponentStyling.StyleButton(_confirmButton, style, SelectableStyle.Standard, true);
            ComponentStyling.StyleButton(_cancelButton, style, SelectableStyle.Standard, true);

            ComponentStyling.StyleDropdown(_chartTypeDropdown, style, DropdownStyle.Regular);
            ComponentStyling.StyleDropdown(_xAttributeBarDropdown, style, DropdownStyle.Regular);
            ComponentStyling.StyleDropdown(_yAttributeBarDropdown, style, DropdownStyle.Regular);

            ComponentStyling.StyleButton(_xMultipleAttributesButton, style, SelectableStyle.Standard, true);
            ComponentStyling.StyleButton(_yMultipleAttributesButton, style, SelectableStyle.Standard, true);

            // The background colour comes from the style's light UI colour and is not restyled by
            // ComponentStyling.
            _background.color = style.UiLight;
        }
    }
}
