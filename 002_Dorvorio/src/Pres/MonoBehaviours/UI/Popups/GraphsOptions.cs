/*
 * A popup where the user chooses which attribute each chart axis plots, reporting the choice
 * through a callback as a dictionary of axis keys to attribute names. InitOptions works in one of
 * two modes: plain data fills two sorted dropdowns whose changes go through AttributeChange, while
 * prospect data shows two buttons that each open the shared ProspectPlotSelectionInputPopup in
 * single-selection mode. The last chosen name per axis is kept in
 * _previousSeletedX/_previousSeletedY, so changing one axis resends the other unchanged.
 * ClearListeners detaches the dropdown listeners, the callback and the selection handler, and is
 * hooked to the selection popup's OnHide.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using E2C;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.ProspectPlotPanel.PlotSelectionInput;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Generic.Plotting;
using Dorvorio.Shared.Models.NOD.Prospect;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ListSelectionInput = Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;

namespace Dorvorio.Pres.MonoBehaviours.UI.Popups
{
    public class GraphsOptions : PopupPanel
    {
        [SerializeField] private TMP_Dropdown _xAttributeBarDropdown;
        [SerializeField] private TMP_Dropdown _yAttributeBarDropdown;
        [SerializeField] private Button      _xProspectAttributeButton;
        [SerializeField] private Button      _yProspectAttributeButton;
        [SerializeField] private TMP_Text[]  _HeadersTexts;

        /// <summary>
        /// Receives the axis selection. Prospect mode always sends keys "x0" and "y0"; dropdown
        /// mode numbers its keys by insertion order (see AttributeChange).
        /// </summary>
        private Action<Dictionary<string, string>>                            _changeAxisAttributeAction;
        /// <summary>
        /// Kept so it can be unsubscribed before a new handler is attached to the shared selection
        /// popup; otherwise handlers would stack and each would fire on one change.
        /// </summary>
        private Action<IEnumerable<PlottableProspectAttributeValue>>          _selectionChangedHandler;
        private ProspectPlotSelectionInputPopup _prospectPlotSelectionInputPopup;

        /// <summary>
        /// Last chosen attribute per axis; the prospect handler falls back to these when a
        /// selection comes back empty.
        /// </summary>
        private string _previousSeletedX;
        private string _previousSeletedY;

        public void InitOptions(List<IPlottableAttributeValue> possibleAttributesGraph, string selectedValueX,
            string selectedValueY, E2Chart.ChartType chartType, Action<Dictionary<string, string>> action,
            bool isProspect = false)
        {
            _changeAxisAttributeAction = action;

            _previousSeletedX = selectedValueX;
            _previousSeletedY = selectedValueY;


            if (!isProspect)
            {
                _xAttributeBarDropdown.ClearOptions();
                _yAttributeBarDropdown.ClearOptions();

                // Attribute names are listed alphabetically, and both dropdowns get the same list.
                List<string> options =
                    new(possibleAttributesGraph.Select(x => x.AttributeName).ToList());

                options = options.OrderBy(x => x).ToList();

                _xAttributeBarDropdown.AddOptions(options);
                _yAttributeBarDropdown.AddOptions(options);

                // Listeners are removed before the value is set, so the programmatic assignment
                // cannot fire AttributeChange, and repeated InitOptions calls do not add duplicate
                // listeners.
                _xAttributeBarDropdown.onValueChanged.RemoveAllListeners();
                _xAttributeBarDropdown.value =
                    _xAttributeBarDropdown.options.FindIndex(option => option.text == selectedValueX);
                _xAttributeBarDropdown.onValueChanged.AddListener((a) => { AttributeChange(); });

                _yAttributeBarDropdown.onValueChanged.RemoveAllListeners();
                _yAttributeBarDropdown.value =
                    _yAttributeBarDropdown.options.FindIndex(option => option.text == selectedValueY);
                _yAttributeBarDropdown.onValueChanged.AddListener((a) => { AttributeChange(); });

                PreferredAlignment = Dorvorio.Core.Utils.Alignment.Right;
                // Bar charts hide the X dropdown and show only Y, which changes the keys
                // AttributeChange produces.
                _xAttributeBarDropdown.transform.parent.gameObject.SetActive(chartType != E2Chart.ChartType.BarChart);
                _yAttributeBarDropdown.transform.parent.gameObject.SetActive(true);
                _xProspectAttributeButton.transform.parent.gameObject.SetActive(false);
                _yProspectAttributeButton.transform.parent.gameObject.SetActive(false);
            }
            else
            {
                _xProspectAttributeButton.GetComponentInChildren<TMP_Text>().text = selectedValueX;
                _yProspectAttributeButton.GetComponentInChildren<TMP_Text>().text = selectedValueY;

                // The selection popup comes from the main canvas's popup container and is
                // initialised on every InitOptions call.
                _prospectPlotSelectionInputPopup = UiManager.Instance.Canvases.MainCanvas.PopupsContainer
                    .GetPopup<ProspectPlotSelectionInputPopup>();

                _prospectPlotSelectionInputPopup.Init();

                // An existing EventTrigger is reused, and one is only added when the button has
                // none, so repeated initialisation does not stack components.
                _xProspectAttributeButton.gameObject.TryGetComponent(out EventTrigger xProspectAttributeEventTrigger);

                if (xProspectAttributeEventTrigger == null)
                {
                    xProspectAttributeEventTrigger = _xProspectAttributeButton.gameObject.AddComponent<EventTrigger>();
                }

                _prospectPlotSelectionInputPopup.AddTrigger(xProspectAttributeEventTrigger, () =>
                {
                    // The callback is assigned again on each press because ClearListeners, run
                    // when the selection popup hides, sets it to null. The name preselected in the
                    // list is the selectedValueX captured at initialisation.
                    _changeAxisAttributeAction = action;
                    SetupTriggersForMultipleAttributesButtons(selectedValueX, possibleAttributesGraph, "x");
                });

                _yProspectAttributeButton.gameObject.TryGetComponent(out EventTrigger yProspectAttributeEventTrigger);

                if (yProspectAttributeEventTrigger == null)
                {
                    yProspectAttributeEventTrigger =
                        _yProspectAttributeButton.gameObject.AddComponent<EventTrigger>();
                }

                _prospectPlotSelectionInputPopup.AddTrigger(yProspectAttributeEventTrigger, () =>
                {
                    _changeAxisAttributeAction = action;
                    SetupTriggersForMultipleAttributesButtons(selectedValueY, possibleAttributesGraph, "y");
                });

                _xAttributeBarDropdown.transform.parent.gameObject.SetActive(false);
                _yAttributeBarDropdown.transform.parent.gameObject.SetActive(false);
                _xProspectAttributeButton.transform.parent.gameObject.SetActive(true);
                _yProspectAttributeButton.transform.parent.gameObject.SetActive(true);
            }

            SetTheme2(ApplicationSettings.Theme.UiStyle);
        }

        private void
            SetupTriggersForMultipleAttributesButtons(string selectedValue,
                List<IPlottableAttributeValue> possibleAttributesGraph, string axis)
        {
            // Unsubscribing before subscribing leaves ClearListeners attached only once, however
            // many times the axis buttons are pressed.
            _prospectPlotSelectionInputPopup.OnHide -= ClearListeners;
            SetChildPopup(_prospectPlotSelectionInputPopup);
            _prospectPlotSelectionInputPopup.PreferredAlignment = Dorvorio.Core.Utils.Alignment.Right;

            // Single selection means each axis takes exactly one attribute; the handler below
            // reads only the first entry.
            _prospectPlotSelectionInputPopup.SelectionInput.SetSelectionType(Components.ListSelectionInput.SelectionType.Single);

            _prospectPlotSelectionInputPopup.OnHide += ClearListeners;

            // Only PlottableProspectAttributeValue entries are offered; any other attribute types
            // in the list are skipped.
            var possibleProspectAttributes = new List<PlottableProspectAttributeValue>();

            foreach (IPlottableAttributeValue t in possibleAttributesGraph)
            {
                if (t is PlottableProspectAttributeValue value)
                {
                    possibleProspectAttributes.Add(value);
                }
            }

            var possibleAttributesArray = possibleProspectAttributes.ToArray();
            // Entries whose name matches the current axis value are preselected; with no match
            // nothing is highlighted.
            var selecteds = possibleAttributesArray
                .Where(x => x.AttributeName == selectedValue).ToList();
            _prospectPlotSelectionInputPopup.SetLayout(possibleAttributesArray);

            _prospectPlotSelectionInputPopup.SelectionInput.SetSelected(selecteds, false);

            if (_selectionChangedHandler != null)
            {
                _prospectPlotSelectionInputPopup.SelectionInput.OnSelectionChanged -= _selectionChangedHandler;
            }

            // Updates only the axis this press belongs to, then refreshes both button labels and
            // sends both axes. For example, picking "Depth" for x while y holds "Age" sends {x0:
            // Depth, y0: Age}.
            _selectionChangedHandler = (IEnumerable<PlottableProspectAttributeValue> selection) =>
            {
                if (axis.Equals("x"))
                {
                    _previousSeletedX = selection.FirstOrDefault()?.AttributeName ?? _previousSeletedX;
                }
                else
                {
                    _previousSeletedY = selection.FirstOrDefault()?.AttributeName ?? _previousSeletedY;
                }

                _xProspectAttributeButton.GetComponentInChildren<TMP_Text>().text = _previousSeletedX;
                _yProspectAttributeButton.GetComponentInChildren<TMP_Text>().text = _previousSeletedY;

                _changeAxisAttributeAction?.Invoke(new Dictionary<string, string>
                    { { "x0", _previousSeletedX }, { "y0", _previousSeletedY } });

            };

            _prospectPlotSelectionInputPopup.SelectionInput.OnSelectionChanged += _selectionChangedHandler;
        }

        /// <summary>
        /// Builds keys from the axis letter plus the number of entries already added. With both
        /// dropdowns visible this gives "x0" and "y1"; on a bar chart, with X hidden, Y becomes
        /// "y0". Nothing is sent when neither dropdown is visible.
        /// </summary>
        private void AttributeChange()
        {
            Dictionary<string, string> dic = new();

            if (_xAttributeBarDropdown.transform.parent.gameObject.activeSelf)
            {
                dic.Add("x" + dic.Count, _xAttributeBarDropdown.options[_xAttributeBarDropdown.value].text);
            }

            if (_yAttributeBarDropdown.transform.parent.gameObject.activeSelf)
            {
                dic.Add("y" + dic.Count, _yAttributeBarDropdown.options[_yAttributeBarDropdown.value].text);
            }

            if (dic.Count > 0)
            {
                _changeAxisAttributeAction?.Invoke(dic);
            }
        }

        /// <summary>
        /// Both dropdowns and both buttons are styled in either mode, along with every header text.
        /// </summary>
        protected override void SetTheme2(IUiStyle style)
        {
            ComponentStyling.StyleDropdown(_xAttributeBarDropdown, style, DropdownStyle.Regular);
            ComponentStyling.StyleDropdown(_yAttributeBarDropdown, style, DropdownStyle.Regular);
            ComponentStyling.StyleButton(_xProspectAttributeButton, style, SelectableStyle.Standard, true);
            ComponentStyling.StyleButton(_yProspectAttributeButton, style, SelectableStyle.Standard, true);
            foreach (var t in _HeadersTexts)
            {
                ComponentStyling.StyleText(t, TextType.Menu);
            }
        }

        /// <summary>
        /// Unity's null check also treats destroyed dropdowns as null. The selection handler stays
        /// in its field after being unsubscribed, so a later setup only unsubscribes it again.
        /// </summary>
        public void ClearListeners()
        {
            if (_xAttributeBarDropdown != null)
                _xAttributeBarDropdown.onValueChanged.RemoveAllListeners();

            if (_yAttributeBarDropdown != null)
                _yAttributeBarDropdown.onValueChanged.RemoveAllListeners();

            _changeAxisAttributeAction = null;

            if (_selectionChangedHandler != null)
            {
                _prospectPlotSelectionInputPopup.SelectionInput.OnSelectionChanged -= _selectionChangedHandler;
            }
        }
    }
}
