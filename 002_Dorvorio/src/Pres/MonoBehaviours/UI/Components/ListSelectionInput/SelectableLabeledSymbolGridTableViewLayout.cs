/*
 * Shows ILabelPair items in a grid whose cells can be clicked to select them, with the selection
 * kept in a SelectionHandler. InitLayout builds the grid, disposes any earlier handler, creates a
 * new one seeded with the preselected items and subscribes to its change event. Cell setup wires
 * each click to toggle its item, and each change event repaints the selected look of every active
 * cell.
 */
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.MonoBehaviours.UI.Components.Layouts.GridTableView;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput
{
    public class SelectableLabeledSymbolGridTableViewLayout : AbstractGridTableViewLayout<ILabelPair, LabeledSymbol_GridTableView>
    {
        public SelectionHandler<ILabelPair> SelectionHandler { get; private set; }

        public IEnumerable<ILabelPair> Selection => SelectionHandler?.Selection;
        /// <summary>
        /// Returns false when no handler exists, since the null-conditional comparison yields null
        /// rather than true.
        /// </summary>
        public bool IsSelected(ILabelPair labelPair) => Selection?.Contains(labelPair) == true;

        public void InitLayout(ILabelPair[] items, SelectionType selectionType, GridSettings gridSettings = null)
        {
            // Passing null as the selection leaves nothing selected, because SetSelected returns
            // early on null.
            InitLayout(items, null, selectionType, gridSettings);
        }
        
        public void InitLayout(ILabelPair[] items, ILabelPair[] selected, SelectionType selectionType, GridSettings gridSettings = null)
        {
            InitGrid(items, gridSettings ?? GridSettings.Default);
            // Disposing the old handler first clears its event subscribers, so the old handler can
            // no longer repaint these cells.
            Clear();

            SelectionHandler = new SelectionHandler<ILabelPair>(items, selectionType);
            SelectionHandler.SetSelected(selected);

            SelectionHandler.OnSelectionChanged += SyncSelectedVisuals;
        }

        protected override bool MatchesSearch(ILabelPair item, string searchText)
        {
            // Both sides are lowercased, so the match ignores case, and an empty search text
            // matches every item.
            return item.Label.ToLower().Contains(searchText.ToLower());
        }

        protected override void InitializeSelection(ILabelPair item, LabeledSymbol_GridTableView itemUi)
        {
            // Without a handler the cell keeps whatever click action and selected look it already
            // had.
            if (SelectionHandler == null)
            {
                return;
            }
            
            // The lambda captures this cell's item, so each cell toggles only its own entry.
            itemUi.LabeledSymbol.OnClicked = () => SelectionHandler.ToggleSelected(item);
            itemUi.LabeledSymbol.SetSelectedVisuals(SelectionHandler.IsSelected(item));
        }

        private void SyncSelectedVisuals()
        {
            foreach (var pair in _activeCellUi)
            {
                pair.Value.LabeledSymbol.SetSelectedVisuals(SelectionHandler.IsSelected(pair.Key));
            }
        }
        
        public void Clear()
        {
            SelectionHandler?.Dispose();
            SelectionHandler = null;
        }
    }
}
