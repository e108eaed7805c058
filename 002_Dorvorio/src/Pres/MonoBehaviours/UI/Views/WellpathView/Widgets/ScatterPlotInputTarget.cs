/*
 * Lets a user pick a data source for one scatter-plot axis and then one item from that source, and
 * signals every change through OnDataChanged. InitBase stores the axis and the popups and widgets
 * shared by every instance, then wires the selection button, so it must run before Init. Init
 * binds a well, narrows its sources for the chosen data source to scatter types, and registers the
 * source button's trigger with one of two popups. A picked source flows through SetLogSource,
 * which may hand this target to the selection widgets. SetSelection accepts an item only when its
 * type matches the current source, and it refreshes the label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using Dorvorio.Core.Watchables;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using ListSelectionInput = Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Widgets
{
    public class ScatterPlotInputTarget : MonoBehaviour, ISelectionTarget
    {
        [SerializeField]
        private Button _logSourceButton;
        private EventTrigger _sourceTrigger;
        [SerializeField]
        private PlotSourceIndicatorUi _plotSourceIndicatorUi;

        [Space]
        [SerializeField]
        private Button _selectionInputButton;
        [SerializeField]
        private TMP_Text _selectionLabel;

        public Image TopBgShape => _logSourceButton.GetComponent<Image>();
        public Image BottomBgShape => _selectionInputButton.GetComponent<Image>();

        private WellpathViewer _well;
        private string _dataSource;
        private PlotSource[] _metadataPlotSources;
        public Action OnDataChanged;
        /// <summary>
        /// These three fields are static, so every InitBase call replaces the popups and widgets
        /// for all instances.
        /// </summary>
        private static CuttingsPlotSourcePopup _cuttingsPlotSourcePopup;
        private static GenericPlotSourcePopup _plotSourcePopup;
        private static SelectionWidgets _selectionWidgets;

        private bool _isUser;

        //Properties
        public readonly SWatchable<PlotSource> LogSource = new SWatchable<PlotSource>();
        /// <summary>
        /// Asks the well for metadata again on each access, using the current source.
        /// </summary>
        public IPlottableMetaData Data => _well.GetPlotMetaData(LogSource.Value, false);
        public IPlotItem Selected { get; private set; }
        /// <summary>
        /// Yields null rather than an empty sequence when nothing is selected.
        /// </summary>
        public IEnumerable<IPlotItem> Selection => Selected == null ? null : new[] { Selected };
        public object SelectionParameters { get; private set; }
        public Components.ListSelectionInput.SelectionType SelectionType => Components.ListSelectionInput.SelectionType.Single;
        public PlotSource Source => LogSource.Value;
        public Axis Axis { get; private set; }
        //Setup
        public void InitBase(Axis axis, CuttingsPlotSourcePopup cuttingsPlotSourcePopup, GenericPlotSourcePopup plotSourcePopup, SelectionWidgets selectionWidgets)
        {
            Axis = axis;
            _cuttingsPlotSourcePopup = cuttingsPlotSourcePopup;
            _plotSourcePopup = plotSourcePopup;
            _selectionWidgets = selectionWidgets;

            _sourceTrigger = _logSourceButton.EnsureComponent<EventTrigger>();

            _selectionInputButton.onClick.AddListener(TryAssignInputWidget);
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }
        public void Init(WellpathViewer well, string plotDataSource)
        {
            _well = well;

            // A null or whitespace data source falls back to "Cuttings".
            _dataSource = plotDataSource.IsNullOrWhitespace() ? "Cuttings" : plotDataSource;

            PlotSource[] sourcesCopy;
            // When the well has sources under this key, only those whose ItemType is a scatter
            // type are kept, and the result may be an empty array. A missing key leaves null,
            // which routes to the cuttings popup everywhere else.
            _metadataPlotSources = _well.SourcedPlotSources.TryGetValue(_dataSource, out sourcesCopy)
                ? sourcesCopy.Where(s => PlotUtility.ScatterPlotTypes.Contains(s.ItemType)).ToArray()
                : null;

            // The button stays clickable when the sources are null or number two or more. With
            // exactly one or zero filtered sources it is disabled.
            _logSourceButton.interactable = _metadataPlotSources == null || _metadataPlotSources.Length > 1;

            // The trigger is detached from both popups first, so a repeated Init leaves it
            // registered on only the popup matching the current branch.
            _plotSourcePopup.RemoveTrigger(_sourceTrigger, true);
            _cuttingsPlotSourcePopup.RemoveTrigger(_sourceTrigger, true);

            if (_metadataPlotSources != null)
            {
                _plotSourcePopup.AddTrigger(_sourceTrigger, SetMetadataPlotSourcePopup);
            }
            else
            {
                _cuttingsPlotSourcePopup.AddTrigger(_sourceTrigger, SetLanmedexPlotSourcePopup);
            }
        }

        public void SetTheme(IUiStyle style)
        {
            _logSourceButton.StyleSelectable(style, DropdownStyle.Regular);
            _plotSourceIndicatorUi.SetTheme(style);
            _selectionInputButton.StyleSelectable(style, DropdownStyle.Regular);

            // Re-applies the user indicator after the regular styling above, so a user-assigned
            // target keeps its active colors.
            SetIsUserIndicator(_isUser);
        }

        /// <summary>
        /// Fills whichever popup matches the Init branch, shows it, and hides all popups on a click
        /// outside its rect.
        /// </summary>
        private void SetLogSourcePopup()
        {
            PopupPanel popup = null;
            if (_metadataPlotSources != null)
            {
                _plotSourcePopup.Init(_metadataPlotSources, PlotType.Scatter, false);
                _plotSourcePopup.OnSourceSelected = (type, source) =>
                {
                    SetLogSource(source);
                };
                popup = _plotSourcePopup;
            }
            else
            {
                _cuttingsPlotSourcePopup.SetSourcesWithoutPlotType(_well, PlotType.Scatter, LogSource);
                _cuttingsPlotSourcePopup.OnSourceSelected = (type, source) =>
                {
                    SetLogSource(source);
                };
                popup = _cuttingsPlotSourcePopup;
            }
            popup.Show();
            InputHandler.Instance.SetClickOutside(HideAllPopups, popup.RectTr);
        }
        /// <summary>
        /// Callback that Init registers for the metadata popup. It refills the popup with the
        /// filtered sources and routes a pick to SetLogSource, which also targets input.
        /// </summary>
        private void SetMetadataPlotSourcePopup()
        {
            _plotSourcePopup.Init(_metadataPlotSources, PlotType.Scatter, false);
            _plotSourcePopup.OnSourceSelected = (type, source) =>
            {
                SetLogSource(source);
            };
        }
        /// <summary>
        /// Callback that Init registers for the cuttings popup. It lists the well's scatter sources
        /// and routes a pick to SetLogSource.
        /// </summary>
        private void SetLanmedexPlotSourcePopup()
        {
            _cuttingsPlotSourcePopup.SetSourcesWithoutPlotType(_well, PlotType.Scatter, LogSource);
            _cuttingsPlotSourcePopup.OnSourceSelected = (type, source) =>
            {
                SetLogSource(source);
            };
        }

        /// <summary>
        /// Both popups are hidden because the instance does not track which one is open.
        /// </summary>
        private void HideAllPopups()
        {
            _plotSourcePopup.Hide();
            _cuttingsPlotSourcePopup.Hide();
        }

        public void SetLogSource(PlotSource plotSource)
        {
            SetLogSource(plotSource, true);
        }

        /// <summary>
        /// Order matters here: the popups close, the source is stored and shown, selection is
        /// optionally re-targeted, and listeners are notified last. When targetInput is true,
        /// TryAssignInputWidget also reaches SetSelection, so OnDataChanged fires more than once.
        /// </summary>
        public void SetLogSource(PlotSource plotSource, bool targetInput)
        {
            HideAllPopups();

            LogSource.Value = plotSource;
            _plotSourceIndicatorUi.SetSource(plotSource);
            if (targetInput)
            {
                TryAssignInputWidget();
            }
            OnDataChanged?.Invoke();
        }
        private void TryAssignInputWidget()
        {
            // assign _selectionWidgets here to keep if they pick the same type, the currently selected 
            if ( _selectionWidgets.InputPlotTypes.Contains(LogSource.Value.ItemType) ) 
            {
                // The selection widgets take this target only when they handle the source's item
                // type.
                _selectionWidgets.AssignTarget(this, LogSource.Value.ItemType);
            }

            // Assign the most common directly when the type doesn't actually allow more parameters
            switch (LogSource.Value.ItemType)
            {
                // For Organic and Gamma a fixed item with null parameters is selected directly.
                case PlotItemType.Organic:
                    SetSelected(OrganicContent.Nuts, null);
                    break;
                case PlotItemType.Gamma:
                    SetSelected(CuttingsQemscanRawLog.Gamma.Standard, null);
                    break;
            }

            // Runs the current selection through SetSelection's type check. For example, an
            // Organic item kept after switching to a source of another type becomes null, and the
            // label reads "Nothing selected".
            SetSelected(Selected, SelectionParameters);
        }
        
        public void SetIsUserIndicator(bool isUser)
        {
            _isUser = isUser;

            // True applies the active colors. False restores regular styling but puts back the
            // image's previous sprite, so only colors change and the shape stays.
            if (isUser)
            {
                _selectionInputButton.SetSelectableColors(SelectableStyle.Active);
            }
            else
            {
                var image = _selectionInputButton.GetComponent<Image>();
                var buttonSprite = image.sprite;
                _selectionInputButton.StyleSelectable(ApplicationSettings.Theme.UiStyle, DropdownStyle.Regular);
                image.sprite = buttonSprite;
            }
        }

        public void ClearSelection()
        {
            SetSelection(null, null);
        }

        /// <summary>
        /// A null item becomes a one-element array holding null, which SetSelection treats as a
        /// clear.
        /// </summary>
        public void SetSelected(IPlotItem selected, object parameters)
        {
            SetSelection(new[] { selected }, parameters);
        }

        public void SetSelection(IEnumerable<IPlotItem> selection, object parameters)
        {
            // This throws for any axis other than X or Y, but it is called only when a selection
            // succeeded.
            string GetAxisName()
            {
                switch (Axis)
                {
                    case Axis.X:
                        return "X";
                    case Axis.Y:
                        return "Y";
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            
            var item = selection?.FirstOrDefault();
            // An item is kept only if its ItemType equals the current source's, so a null
            // selection, an empty selection or a mismatched item leaves Selected null.
            // LogSource.Value must already be set.
            Selected = LogSource.Value.ItemType == item?.ItemType ? item : null;
            // The parameters are stored even when the item was rejected.
            SelectionParameters = parameters;

            var selectionSuccess = Selected != null;
            // For example, on the Y axis the label reads "Y: " followed by the well's display name
            // for the source and item.
            _selectionLabel.text = selectionSuccess ? $"{GetAxisName()}: {_well.GetDisplayName(Source, Selected)}" : "Nothing selected";
            OnDataChanged?.Invoke();
        }
        public Dictionary<IPlotItem, float> GetValueRatios()
        {
            // Passes the watchable itself together with the last stored parameters.
            return _well.GetValueRatios(LogSource, SelectionParameters);
        }
        
        public Dictionary<string, IEnumerable<IPlotItem>> GetAvailableData()
        {
            // Returns the AvailableMinerals of the well's mineral log for the current source,
            // keyed by string.
            return _well.GetMineralLog(LogSource).AvailableMinerals;
        }
    }
}
