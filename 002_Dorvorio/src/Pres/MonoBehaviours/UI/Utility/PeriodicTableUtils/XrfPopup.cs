/*
 * Combines a periodic table input and a molecules input, both in single-selection mode, into one
 * XRF plot-item picker that holds at most one choice. Picking in either input clears the other,
 * and the resulting item is exposed through Selection and OnValueChanged. While _pauseEventTrigger
 * is set, the change handler ignores events, so clearing one input never raises a null selection
 * of its own.
 */
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Elements;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Widgets;
using Dorvorio.Pres.Theme;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility.PeriodicTableUtils
{
    public class XrfPopup : PopupPanel
    {
        public IPlotItem Selection { get; private set; }
        public Action<IPlotItem> OnValueChanged;
        
        [UnityEngine.SerializeField] private PeriodicTableSelectionInput _periodicTableSelectionInput;
        [UnityEngine.SerializeField] private MoleculesSelectionInput _moleculesInput;

        /// <summary>
        /// Set while this class clears or changes the inputs itself, so that the change events it
        /// causes are ignored.
        /// </summary>
        private bool _pauseEventTrigger;

        public override void Init()
        {
            // Single selection lets the first item of each change event stand for the whole
            // selection.
            _periodicTableSelectionInput.SetSelectionType(SelectionType.Single);
            _moleculesInput.SetSelectionType(SelectionType.Single);

            _periodicTableSelectionInput.SetInactiveFromXrf();
            _moleculesInput.SetLayout(CuttingsXrfLog.AvailableMolecules);

            // Handlers are attached last; PeriodicTableSelectionInput.ClearEvents drops every
            // subscriber, so calling it later detaches this popup.
            _periodicTableSelectionInput.OnSelectionChanged += OnSelectionChanged;
            _moleculesInput.OnSelectionChanged += OnSelectionChanged;
        }
        protected override void SetTheme2(IUiStyle style)
        {
            _periodicTableSelectionInput.SetTheme(style);
            _moleculesInput.SetTheme(style);
        }

        public void SetSelected(IPlotItem item)
        {
            // Both inputs are cleared while paused, so neither clear reaches OnValueChanged.
            _pauseEventTrigger = true;

            _moleculesInput.ClearSelection();
            _periodicTableSelectionInput.ClearSelection();

            _pauseEventTrigger = false;

            if (item == null) return;

            // The item goes into the input that matches its type, and any other type throws
            // NotSupportedException.
            switch (item.ItemType)
            {
                case PlotItemType.TraceElement:
                    _periodicTableSelectionInput.SetSelected(new[] { item as TraceElement }, false);
                    break;
                case PlotItemType.MajorElement:
                    _moleculesInput.SetSelected(new[] { item as MajorElement }, false);
                    break;
                default:
                    throw new NotSupportedException(item.ItemType.ToString());
            }
        }
        
        /// <summary>
        /// An empty selection becomes null through FirstOrDefault.
        /// </summary>
        private void OnSelectionChanged(IEnumerable<IPlotItem> selection) => OnSelectionChanged(selection.FirstOrDefault());
        private void OnSelectionChanged(IPlotItem item)
        {
            if (_pauseEventTrigger) return;

            Selection = item;

            if (item != null)
            {
                // Paused so that clearing the other input does not come back here and overwrite
                // Selection with null.
                _pauseEventTrigger = true;
                switch (item.ItemType)
                {
                    case PlotItemType.TraceElement:
                        _moleculesInput.ClearSelection();
                        break;
                    case PlotItemType.MajorElement:
                        _periodicTableSelectionInput.ClearSelection();
                        break;
                    default:
                        // An item type that neither input handles throws.
                        throw new ArgumentOutOfRangeException();
                }
                _pauseEventTrigger = false;
            }
            // A null item is passed on too, so listeners also learn when the selection becomes
            // empty.
            OnValueChanged?.Invoke(item);
        }

    }
}
