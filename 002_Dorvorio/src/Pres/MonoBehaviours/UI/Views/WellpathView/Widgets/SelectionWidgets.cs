/*
 * Tracks which selection target currently uses each of the seven selection widgets, with at most
 * one target per widget. AssignTarget releases the target from any widget it held, makes it the
 * user of the widget for the requested item type, moves the user indicator and opens the widget.
 * UnassignUser reverses this, and closing a widget unassigns its user. Widgets are found by their
 * ItemType, and targets by a scan of the map's values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Widgets.Composite;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Widgets.Mineralogy;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Widgets.PorPerm;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Widgets
{
    public class SelectionWidgets
    {
        public readonly PeriodicTableWidget PeriodicTable;
        public readonly ElementRatioWidget ElementRatios;
        public readonly MoleculesWidget Molecules;

        public readonly MineralogyWidget Mineralogy;
        public readonly LithotypesWidget Lithotypes;
        public readonly PorPermWidget PorPerm;
        public readonly CompositeWidget Composite;
        

        public IEnumerable<PlotItemType> InputPlotTypes => _widgetTargets.Keys.Select(w => w.ItemType);

        /// <summary>
        /// Maps each widget to its current target, or to null when unused; the constructor replaces
        /// this initial instance.
        /// </summary>
        private readonly Dictionary<ISelectionWidget, ISelectionTarget> _widgetTargets = new Dictionary<ISelectionWidget, ISelectionTarget>();

        public SelectionWidgets(
            PeriodicTableWidget periodicTable,
            ElementRatioWidget elementRatios,
            MoleculesWidget molecules,
            MineralogyWidget mineralogy,
            LithotypesWidget lithotypes,
            PorPermWidget porPerm,
            CompositeWidget composite)
        {
            PeriodicTable = periodicTable;
            ElementRatios = elementRatios;
            Molecules = molecules;
            Mineralogy = mineralogy;
            Lithotypes = lithotypes;
            PorPerm = porPerm;
            Composite = composite;

            // The dictionary initialiser throws if two widget arguments are the same object.
            _widgetTargets = new Dictionary<ISelectionWidget, ISelectionTarget>
            {
                { periodicTable, null },
                { molecules, null },
                { elementRatios, null },
                { mineralogy, null },
                { lithotypes, null },
                { porPerm, null },
                { composite, null }
            };

            foreach (KeyValuePair<ISelectionWidget, ISelectionTarget> pair in _widgetTargets)
            {
                ((Dockables.UiWidget)pair.Key).OnClose += () =>
                {
                    // The target is looked up when the widget closes, so whichever target holds it
                    // at that moment is released.
                    UnassignUser(_widgetTargets[pair.Key]);
                };
            }
        }

        public void AssignTarget(ISelectionTarget target, PlotItemType itemType)
        {
            // Releases any widget this target already uses, so one target never holds two widgets.
            UnassignUser(target);

            if (!TryGetWidget(itemType, out ISelectionWidget widget))
            {
                throw new NotSupportedException($"{nameof(AssignTarget)} {itemType} is not supported");
            }

            if (_widgetTargets[widget] == target)
            {
                //We don't need to open the widget or change user. Already assigned
                return;
            }

            // The previous user loses its indicator before the new one gains it.
            _widgetTargets[widget]?.SetIsUserIndicator(false);
            _widgetTargets[widget] = target;
            target.SetIsUserIndicator(true);
            // The widget loads the target's selection first and is opened afterwards.
            widget.AssignTarget(target);
            widget.Widget.Open();
        }

        public ISelectionTarget GetUser(PlotItemType itemType)
        {
            // Unlike AssignTarget, an unsupported type returns null instead of throwing.
            if (!TryGetWidget(itemType, out ISelectionWidget widget))
                return null;

            return _widgetTargets[widget];
        }
        
        public void UnassignUser(ISelectionTarget target)
        {
            target?.SetIsUserIndicator(false);
            // FirstOrDefault returns a default pair with a null Key when no widget matches; with a
            // null target, the first widget without a user matches and is cleared again.
            ISelectionWidget widget = _widgetTargets.FirstOrDefault(p => p.Value == target).Key;
            if (widget != null)
            {
                widget.AssignTarget(null);
                _widgetTargets[widget] = null;
            }
        }

        public bool IsUser(ISelectionTarget target)
        {
            // A null target never counts as a user, even though unused widgets map to null.
            return target != null && _widgetTargets.Values.Contains(target);
        }

        public bool TryGetWidget(PlotItemType itemType, out ISelectionWidget widget)
        {
            // Returns the first widget whose ItemType matches; an unknown type gives null and
            // false.
            widget = _widgetTargets.Keys.FirstOrDefault(w => w.ItemType == itemType);
            return widget != null;
        }
    }
}
