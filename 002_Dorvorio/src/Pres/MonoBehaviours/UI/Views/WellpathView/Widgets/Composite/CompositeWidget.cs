/*
 * Shows a single-selection list of composite log items for an assigned target. It offers only
 * those items whose parts are all present in the target's available data. AssignTarget resets the
 * list, builds the offered items through CheckForCombos into a shared cache, and lays them out. It
 * then restores the target's current composite selection and forwards later selection changes back
 * to the target.
 */
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using UnityEngine;
using UnityEngine.UI;
using ListSelectionInput = Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Widgets.Composite
{
    public class CompositeWidget : UiWidget, ISelectionWidget
    {
        /// <summary>
        /// Static, so every widget instance shares this cache; AssignTarget clears and refills it
        /// on each call and copies it into the layout before returning.
        /// </summary>
        private static readonly List<CompositeItem> _itemCache = new List<CompositeItem>();
        private readonly List<CompositeItem> _resCache = new List<CompositeItem>();


        [SerializeField] private Image _bg;
        [SerializeField] private CompositeSelectionInput _selectionInput;

        public PlotItemType ItemType => PlotItemType.Composite;
        public UiWidget Widget => this;

        protected override UiWidget InitWidget()
        {
            _selectionInput.SetSelectionType(Components.ListSelectionInput.SelectionType.Single);
            _selectionInput.RectTr.Stretch();
            _selectionInput.RectTr.SetOffset(10f);
            // Fixed width of 160; the zero height is left to the layout.
            RectTr.sizeDelta = new Vector2(160, 0f);

            SetTheme2(ApplicationSettings.Theme.UiStyle);
            return this;
        }

        protected override void SetTheme2(IUiStyle style)
        {
            _bg.color = style.WidgetBackgroundColor;
            _selectionInput.SetTheme(style);
        }

        public void AssignTarget(ISelectionTarget target)
        {
            _itemCache.Clear();

            _selectionInput.ClearEvents();
            _selectionInput.ClearSelection();
            // With a null target the selection is cleared and events are dropped, but the previous
            // layout is left in place.
            if (target != null)
            {
                // Only the value of the first entry from GetAvailableData is used; a missing entry
                // or a null value gives an empty array, which leaves the layout empty.
                var available = target.GetAvailableData()
                    .FirstOrDefault().Value
                    ?.Cast<CompositeItem>()
                    .ToArray() ?? new CompositeItem[0];

                CheckForCombos(available);
                _selectionInput.SetLayout(_itemCache.ToArray());
                _selectionInput.SetSelected(target.Selection
                    ?.Where(i => i.ItemType == ItemType)
                    .Cast<CompositeItem>(), false);

                // The handler is attached only after the initial selection is set, so restoring
                // the target's selection is not sent back to it.
                _selectionInput.ClearEvents();
                _selectionInput.OnSelectionChanged += data => target.SetSelection(data);
            }
        }

        /// <summary>
        /// The order of additions sets the layout order: LockedCaliper, LockedGammaRay,
        /// LockedDenNau, the resistivity item, then LockedSonic.
        /// </summary>
        private void CheckForCombos(CompositeItem[] available)
        {
            // A combo is offered only if every item in its Combo is available; one missing item
            // skips it.
            void TryAdd(ComboCompositeItem comboItem)
            {
                foreach (var item in comboItem.Combo)
                {
                    if (!available.Contains(item)) return;
                }

                _itemCache.Add(comboItem);
            }

            _resCache.Clear();
            TryAdd(CompositeLibrary.LockedCaliper);
            TryAdd(CompositeLibrary.LockedGammaRay);
            TryAdd(CompositeLibrary.LockedDenNau);

            // Resistivities are taken one by one: if two of the locked resistivities are
            // available, a resistivity base built from just those two is offered; if none are, no
            // resistivity item is added.
            foreach (var res in CompositeLibrary.LockedResistivities.Combo)
            {
                if (available.Contains(res)) _resCache.Add(res);
            }

            if (_resCache.HasContent()) _itemCache.Add(CompositeLibrary.ResistivityBase(_resCache.ToArray()));
            TryAdd(CompositeLibrary.LockedSonic);
        }
    }
}
