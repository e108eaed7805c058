/*
 * Tracks which entries of a fixed item array are selected, under the rules of a SelectionType.
 * Changes go into a WatchableList, and its change event, plus explicit calls, schedule
 * OnSelectionChanged for the next frame under an id owned by this instance. Reads come back in
 * Items order, and anything not in Items is filtered out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.Input;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput
{
    public class SelectionHandler<TItem> : IDisposable
    {
        public Action OnSelectionChanged;
        
        public TItem[] Items { get; private set; }
        public int ItemCount => Items.Length;
        public bool HasItems => ItemCount > 0;
        public bool HasSelection => _selection.Count > 0;
        public int SelectionCount => _selection.Count;
        
        /// <summary>
        /// Lazy and re-evaluated on each enumeration, in Items order. Selected values missing from
        /// Items never appear, and the result is null when Items is null.
        /// </summary>
        public IEnumerable<TItem> Selection => Items?.Where(i => _selection.Contains(i));
        public IEnumerable<TItem> SelectionSorted => GetSelectionSorted();
        public bool IsSelected(TItem item) => _selection.Contains(item);

        private readonly WatchableList<TItem> _selection = new WatchableList<TItem>();
        private readonly List<TItem> _itemCache = new List<TItem>();
        /// <summary>
        /// One id per instance, so scheduled notifications from different handlers use different
        /// keys.
        /// </summary>
        private readonly Guid _dirtyId = Guid.NewGuid();
        
        /// <summary>
        /// Same contents as Selection, but copied into a new array, so later reuse of _itemCache
        /// does not change a result already handed out.
        /// </summary>
        private IEnumerable<TItem> GetSelectionSorted()
        {
            if (!HasSelection)
            {
                return Selection;
            }

            _itemCache.Clear();
            
            foreach (TItem item in Items)
            {
                if (Selection.Contains(item))
                {
                    _itemCache.Add(item);
                }
            }

            return _itemCache.ToArray();
        }

        // This is needed as we can't only react to _selection.OnValueChanged
        // To prevent multiple references to the event in case we call multiple 
        // add/remove on the _selections list we need to kick a frame
        // and infer that the new selection is issued on a new frame.
        private void DirtySelectionChange()
        {
            InputHandler.Instance.CallNextFrameId(_dirtyId.ToString(), () =>
            {
                OnSelectionChanged?.Invoke();
            });
        }

        public SelectionType CurrentSelectionType { get; private set; }


        public SelectionHandler(TItem[] items, SelectionType selectionType)
        {
            CurrentSelectionType = selectionType;
            Items = items;
            _selection.OnValueChanged += DirtySelectionChange;
        }

        public void SelectAll() => SetAllSelected(true);
        public void ClearSelection() => SetAllSelected(false);

        public void SetAllSelected(bool setSelected)
        {
            // Selecting all is allowed only for Multiple, but clearing is allowed for every type,
            // even Single.
            if (setSelected && CurrentSelectionType != SelectionType.Multiple)
            {
                Debug.LogWarning($"Can't select all when selection type is {CurrentSelectionType}");
                return;
            }

            _selection.Clear();

            if (setSelected)
            {
                _selection.AddRange(Items);
            }

            // Schedules a notification even if the contents did not change.
            DirtySelectionChange();
        }

        public void TrySetSelected(IEnumerable<TItem> selection)
        {
            TItem[] selectionArr = selection as TItem[] ?? selection?.ToArray();
            // Skips the rebuild, and so the change notification, when the new set equals the
            // current one.
            if (Selection.EqualsCollection(selectionArr)) return;
            
            SetSelected(selectionArr);
        }

        public void AddSelected(TItem item)
        {
            if (CurrentSelectionType == SelectionType.None)
            {
                return;
            }

            // In every mode other than Multiple, an add replaces the current selection.
            if (CurrentSelectionType != SelectionType.Multiple)
            {
                _selection.Clear();
            }

            _selection.Add(item);
        }

        public void RemoveSelected(TItem item)
        {
            _selection.Remove(item);
            
            // If this caused the selection to become empty, select the first item in the list.
            if (CurrentSelectionType == SelectionType.Single)
            {
                // This runs after any removal in Single mode. With Items [A,B,C] and B selected,
                // toggling B leaves A selected, and toggling A when A is selected leaves A
                // selected. First throws if Items is empty.
                _selection.Add(Items.First());
            }
        }

        public void ToggleSelected(TItem item)
        {
            if (IsSelected(item))
            {
                RemoveSelected(item);
            }
            else
            {
                AddSelected(item);
            }
        }
        
        public void SetSingleSelected(TItem selected)
        {
            SetSelected(new[] { selected });
        }

        public void SetSelected(IEnumerable<TItem> selection)
        {
            TItem[] selectionArr = selection as TItem[] ?? selection?.ToArray() ?? Array.Empty<TItem>();

            // A null argument leaves the selection unchanged. An empty array clears it, even in
            // Single mode.
            if (selection == null)
            {
                return;
            }
            
            if (CurrentSelectionType == SelectionType.Single)
            {
                selection = selectionArr.Take(1);
            }
            else if (CurrentSelectionType == SelectionType.SingleAndNone)
            {
                TItem[] selectionSingle = selection as TItem[] ?? selectionArr.ToArray();
                // Keeps at most the first given item, or an empty selection when none are given.
                selection = selectionSingle.HasAny() ? selectionSingle.Take(1) : Array.Empty<TItem>();
            }

            // Multiple and None both fall through with the whole given set.
            _selection.Clear();
            _selection.AddRange(selection);
        }

        /// <summary>
        /// Adjusts the current selection to fit the new type before storing it. SetSingleSelected
        /// runs under the old type, and it passes a single item, so the result is the same.
        /// </summary>
        public void SetSelectionType(SelectionType type)
        {
            switch (type)
            {
                case SelectionType.None:
                    ClearSelection();
                    break;
                case SelectionType.Single when HasSelection:
                {
                    // If old selection is multiple items, set the first item as selected.
                    if (SelectionCount > 1)
                    {
                        SetSingleSelected(Selection.First());
                    }    
                
                    break;
                }
                case SelectionType.Single:
                {
                    // With nothing selected, the first item is chosen. If Items is empty,
                    // default(TItem) is set instead.
                    SetSingleSelected(Items.FirstOrDefault());
                    break;
                }
                case SelectionType.SingleAndNone when HasSelection:
                {
                    // If old selection is multiple items, set the first item as selected.
                    if (SelectionCount > 1)
                    {
                        SetSingleSelected(Selection.First());
                    }    
                
                    break;
                }
                case SelectionType.SingleAndNone:
                case SelectionType.Multiple:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }

            // An undefined type throws above, before this line, so CurrentSelectionType stays as
            // it was.
            CurrentSelectionType = type;
        }

        public void Dispose()
        {
            // Subscribers are dropped before clearing, so any notification scheduled by the clear
            // invokes nothing.
            OnSelectionChanged = null;
            _itemCache.Clear();
            _selection.Clear();
        }
    }
}
