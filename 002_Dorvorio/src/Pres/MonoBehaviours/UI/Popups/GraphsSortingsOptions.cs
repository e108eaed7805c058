/*
 * A popup with one dropdown of sort orders: "Name" and each series name, each offered as ascending
 * and descending. InitOptions fills the list, selects the current order without notifying, and
 * attaches a listener that turns the chosen text back into a (criteria, ascending) pair for the
 * callback set through SetSortingCallback. That callback is cleared whenever the popup hides, so
 * it must be set again before the popup is used after a hide.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Popups
{
    public class GraphsSortingsOptions : PopupPanel
    {
        [SerializeField] private TMP_Dropdown _sortingDropdown;
        [SerializeField] private TMP_Text[]   _HeadersTexts;

        /// <summary>
        /// Receives the parsed sort choice; it is null after a hide or ClearListeners, and then
        /// changes are dropped.
        /// </summary>
        private Action<(string sortCriteria, bool ascending)> _currentCallback;

        public void InitOptions(List<string> seriesNames, string currentSortCriteria = "Name", bool currentSortAscending = true)
        {
            // Clearing first stops listeners from stacking when InitOptions runs again on the same
            // popup.
            _sortingDropdown.onValueChanged.RemoveAllListeners();
            
            PopulateSortDropdown(seriesNames);

            SetSelectedSorting(currentSortCriteria, currentSortAscending);

            _sortingDropdown.onValueChanged.AddListener(index =>
            {
                // The text is parsed rather than the index. For example, "Depth (Descending)"
                // gives criteria "Depth" and ascending false.
                string selectedText = _sortingDropdown.options[index].text;

                string sortCriteria = selectedText.Replace(" (Ascending)", "")
                                                  .Replace(" (Descending)", "")
                                                  .Trim();
                
                bool ascending = selectedText.Contains("(Ascending)");

                _currentCallback?.Invoke((sortCriteria, ascending));
            });
            
            // Each InitOptions call adds another handler that clears the callback; ClearListeners
            // sets OnHide to null, which drops these and any other OnHide subscribers.
            OnHide += () =>
            {
                _currentCallback = null;
            };
            
            SetTheme2(ApplicationSettings.Theme.UiStyle);
        }
        
        /// <summary>
        /// Builds the expected option text and compares it case-insensitively, so ("depth", false)
        /// matches "Depth (Descending)". When nothing matches, the selection stays as it was.
        /// SetValueWithoutNotify keeps the callback from firing.
        /// </summary>
        public void SetSelectedSorting(string sortCriteria, bool ascending)
        {
            string orderSuffix = ascending ? " (Ascending)" : " (Descending)";
            string expectedText;

            if (sortCriteria.Equals("Name", StringComparison.OrdinalIgnoreCase))
            {
                expectedText = "Name" + orderSuffix;
            }
            else
            {
                expectedText = sortCriteria + orderSuffix;
            }

            for (int i = 0; i < _sortingDropdown.options.Count; i++)
            {
                if (_sortingDropdown.options[i].text.Equals(expectedText, StringComparison.OrdinalIgnoreCase))
                {
                    _sortingDropdown.SetValueWithoutNotify(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Options are ordered Name ascending, Name descending, then each series in both orders, so
        /// n series give 2n + 2 entries.
        /// </summary>
        public void PopulateSortDropdown(List<string> seriesNames)
        {
            _sortingDropdown.ClearOptions();

            List<string> options = new List<string>
            {
                "Name (Ascending)",
                "Name (Descending)",
            };

            foreach (var series in seriesNames)
            {
                options.Add(series + " (Ascending)");
                options.Add(series + " (Descending)");
            }

            _sortingDropdown.AddOptions(options);

            CalculateWidth(options);
        }

        public void SetSortingCallback(Action<(string sortCriteria, bool ascending)> callback)
        {
            _currentCallback = callback;
        }

        /// <summary>
        /// Writes each option into the dropdown's label to read its preferred width, then resets
        /// the label to the first option. The popup is set to the widest width plus 50 units; if
        /// the dropdown has no TMP_Text child, the width is left unchanged.
        /// </summary>
        private void CalculateWidth(List<string> options)
        {
            var rectTransform = GetComponent<RectTransform>();

            var dropdownLabel = _sortingDropdown.GetComponentInChildren<TMP_Text>();
            
            if (dropdownLabel == null)
            {
                return;
            }

            float maxWidth = 0f;

            foreach (string option in options)
            {
                dropdownLabel.text = option;
                float preferredWidth = dropdownLabel.preferredWidth;

                if (preferredWidth > maxWidth)
                {
                    maxWidth = preferredWidth;
                }
            }

            dropdownLabel.text = options.FirstOrDefault();

            float buffer = 50f;

            float finalWidth = maxWidth + buffer;

            rectTransform.sizeDelta = new Vector2(finalWidth, rectTransform.sizeDelta.y);
        }
        
        protected override void SetTheme2(IUiStyle style)
        {
            ComponentStyling.StyleDropdown(_sortingDropdown, style, DropdownStyle.Regular);
            foreach (var t in _HeadersTexts)
            {
                ComponentStyling.StyleText(t, TextType.Menu);
            }
        }
        
        public void ClearListeners()
        {
            _sortingDropdown.onValueChanged.RemoveAllListeners();
            OnHide = null;
            _currentCallback = null;
        }
    }
}
