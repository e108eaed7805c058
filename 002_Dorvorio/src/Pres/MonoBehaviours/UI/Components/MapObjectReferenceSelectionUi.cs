/*
 * Lets the user pick one ContentIdentifier from a list of options, showing either a "select"
 * button or the chosen reference with a remove button. Init runs the one-time BaseInit and then
 * stores the options and the current pick without raising OnReferenceChanged. BaseInit hooks the
 * selection button to the popup and the remove button to ClearSelected. When the popup is used,
 * InitPopupSelection reconfigures the shared list popup for this instance and routes the user's
 * pick back into SetSelected. SetSelected and ClearSelected both update the stored pick and the
 * visuals, then raise OnReferenceChanged.
 */
using System;
using System.Linq;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;
using ContentIdentifier = Dorvorio.Shared.Models.Internal.DataManagement.ContentIdentifier;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components
{
    public class MapObjectReferenceSelectionUi : MonoBehaviour
    {
        [SerializeField] private Button _selectionButton;
        [SerializeField] private MapObjectIdentifierButton _referenceUi;
        [SerializeField] private Button _removeReferenceButton;

        /// <summary>
        /// Choices offered in the popup; null until Init, and while null the identifier overload of
        /// SetSelected does nothing.
        /// </summary>
        private ContentIdentifier[] _options;
        private ContentIdentifier _selectedOption;
        /// <summary>
        /// Identifier shown by _referenceUi; either passed in by the caller or built from the four
        /// fields of _selectedOption.
        /// </summary>
        private MapObjectIdentifier _selectedIdentifier;
        
        private static ListSelectionPopup _listSelectionPopup;
        /// <summary>
        /// Resolves the popup from the main canvas's popups container; all instances use the same
        /// popup, so each use must fully reconfigure it.
        /// </summary>
        private static ListSelectionPopup ListSelectionPopup => _listSelectionPopup ?? AppManagers.UiManager.Instance.Canvases.MainCanvas.PopupsContainer.GetPopup<ListSelectionPopup>();
        
        public Action OnReferenceChanged;
        
        /// <summary>
        /// Keeps BaseInit to one run, so repeated Init calls don't add the popup trigger or
        /// remove-button listener twice.
        /// </summary>
        private bool _baseInited;
        public ContentIdentifier ContentIdentifier => _selectedOption;
        public MapObjectIdentifier MapObjectIdentifier => _selectedIdentifier;

        private void BaseInit()
        {
            if (_baseInited)
            {
                return;
            }
            _baseInited = true;
            
            // Hands the selection button's EventTrigger to the popup together with
            // InitPopupSelection, which sets the popup up for this instance.
            ListSelectionPopup.AddTrigger(_selectionButton.EnsureComponent<EventTrigger>(), InitPopupSelection);
            _removeReferenceButton.onClick.AddListener(ClearSelected);
            
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        public void Init(ContentIdentifier[] options, ContentIdentifier selected)
        {
            BaseInit();
            
            _options = options;
            _selectedOption = selected;
            _selectedIdentifier = selected != null
                ? new MapObjectIdentifier(selected.Name, selected.ContentId, selected.ContentType, selected.DataType)
                : null;
            // _referenceUi is only filled when there is a pick; with none it is hidden by
            // SetHasReferenceVisuals, so its old contents don't show.
            if (selected != null)
            {
                _referenceUi.Init(_selectedIdentifier);
            }
            
            // Only the visuals follow here; OnReferenceChanged is not raised.
            SetHasReferenceVisuals(selected != null);
        }

        public void SetTheme(IUiStyle style)
        {
            _selectionButton.StyleButton(style, SelectableStyle.Standard, true);
            _referenceUi.SetTheme(style);
            _removeReferenceButton.StyleButton(style, SelectableStyle.Icon, true);
        }
        
        /// <summary>
        /// Finds the option whose Name, ContentId, ContentType and DataType all equal the
        /// identifier's; selected must be non-null when _options has entries, since the lambda
        /// reads its members. With no match the selection is cleared and OnReferenceChanged still
        /// fires.
        /// </summary>
        public void SetSelected(MapObjectIdentifier selected)
        {
            if (_options == null)
            {
                return;
            }

            ContentIdentifier match = _options.FirstOrDefault(o => o.Name == selected.NameRef && o.ContentId == selected.ContentId && o.ContentType == selected.ContentType && o.DataType == selected.DataType);
            SetSelected(match, match != null ? selected : null);
        }
        
        /// <summary>
        /// An identifier passed by the caller is kept as is; only when it is null is one built from
        /// the option, and a null option gives a null identifier.
        /// </summary>
        public void SetSelected(ContentIdentifier selected, MapObjectIdentifier identifier = null)
        {
            _selectedOption = selected;
            _selectedIdentifier = identifier ?? (selected != null
                ? new MapObjectIdentifier(selected.Name, selected.ContentId, selected.ContentType, selected.DataType)
                : null);
            
            bool validSelection = selected != null;
            if (validSelection)
            {
                _referenceUi.Init(_selectedIdentifier);
            }
            
            SetHasReferenceVisuals(validSelection);
            OnReferenceChanged?.Invoke();
        }
        
        /// <summary>
        /// Wired to the remove button in BaseInit; unlike Init, it notifies listeners.
        /// </summary>
        public void ClearSelected()
        {
            _selectedOption = null;
            _selectedIdentifier = null;
            SetHasReferenceVisuals(false);
            
            OnReferenceChanged?.Invoke();
        }

        /// <summary>
        /// The select button is visible exactly when there is no reference; the reference display
        /// and remove button take the opposite state.
        /// </summary>
        private void SetHasReferenceVisuals(bool hasReference)
        {
            _selectionButton.gameObject.SetActive(!hasReference);
            _referenceUi.gameObject.SetActive(hasReference);
            _removeReferenceButton.gameObject.SetActive(hasReference);
        }

        /// <summary>
        /// Labels are option names with duplicates dropped, so options sharing a name show once and
        /// a pick resolves to the first option with that name; a null _options gives a null label
        /// array.
        /// </summary>
        private void InitPopupSelection()
        {
            string[] options = _options?.Select(o => o.Name).Distinct().ToArray();
            
            Vector2 rowPreferredSize = new Vector2(120, 16);
            int preferredRowCount = 3;
            
            // The popup width is sized for three cells of 120 wide in a row, 2 apart, plus 8 margin.
            ListSelectionPopup.RectTr.SetDeltaWidth(RectTransformExtensions.CalculateLayoutSize(margin: 8, spacing: 2, preferredRowCount, rowPreferredSize.x));
            ListSelectionPopup.SetDetailsAndControls(string.Empty, true, "Clear selected");
            ListSelectionPopup.PreferredAlignment = Alignment.Right;
            
            // Because the popup is shared, earlier events are cleared and OnSelectionChanged is
            // replaced with a handler bound to this instance.
            ListSelectionPopup.SelectionInput.ClearEvents();
            // SingleAndNone lets the user deselect everything, which reaches SetSelected(null)
            // through the handler below and clears the reference.
            ListSelectionPopup.SelectionInput.SetSelectionType(SelectionType.SingleAndNone);
            ListSelectionPopup.SelectionInput.SetLayout(options, LayoutSettings.Grid(spacing: Vector2.one * 2, cellSize: rowPreferredSize, constraint: GridLayoutGroup.Constraint.FixedColumnCount, constraintCount: preferredRowCount));
            ListSelectionPopup.SelectionInput.OnSelectionChanged = selection =>
            {
                // An empty selection gives a null label, so option is null; a label such as "Road"
                // maps to the first option named "Road".
                string selected = selection.FirstOrDefault()?.Label;
                ContentIdentifier option = !selected.IsNullOrEmpty() ? _options.FirstOrDefault(o => o.Name == selected) : null;
                SetSelected(option);
            };

            // Pre-marks the current pick in the popup; if its name is not among the labels,
            // nothing is pre-selected.
            if (_selectedOption != null)
            {
                string selectedName = options?.FirstOrDefault(o => o == _selectedOption.Name);
                if (selectedName.IsNullOrEmpty())
                {
                    return;
                }
                
                IconLabelPair preSelected = new IconLabelPair(selectedName);
                ListSelectionPopup.SelectionInput.TrySetSelected(preSelected);
            }
        }
    }
}
