/*
 * Holds the observable state of a grid that lists objects by data type. At grid level this is a
 * shared left-pane width and an attributes-view toggle; each DataType gets one Group with its
 * columns, counters and scroll position. Views read and write the watchables directly. A Group
 * marks itself dirty when its scroll position or a watched column flag changes. On each late
 * update from the input handler it raises OnColumnRedraw once if anything changed, so several
 * changes in one frame cost a single redraw. The nested State structs are plain value copies of
 * the same settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Input;
using Dorvorio.Shared.Models.Internal.DataManagement;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.MapObjectList
{
    public class GridModel
    {
        public readonly BoolWatchable AttributesViewActive = new BoolWatchable();
        public readonly bool AttributesViewEnabled;
        public readonly FloatWatchable LeftViewSize = new FloatWatchable();
        public readonly bool IsInspectorView;
        /// <summary>
        /// Keyed by DataType, so each data type has at most one Group; adding a second Group for
        /// the same key makes Dictionary.Add throw.
        /// </summary>
        public readonly Dictionary<DataType, Group> DataTypeSettings = new Dictionary<DataType, Group>();
        
        public readonly MapObjectList.Type Type;

        public GridModel(bool attributesViewEnabled, MapObjectList.Type type,  bool isInspectorView)
        {
            AttributesViewEnabled = attributesViewEnabled;
            // The left pane starts 160 units wide; the other watchables keep their own defaults.
            LeftViewSize.Value = 160;
            IsInspectorView = isInspectorView;
            Type = type;
        }

        public class Group
        {
            public readonly DataType DataType;
            public readonly BoolWatchable IsOpen;
            public bool HasAttributes => Columns.Any();
            public string[] AttributeNames => Columns.Keys.ToArray();
            /// <summary>
            /// Builds a fresh array on every read, ordered by each column's OrderIndex, because the
            /// dictionary itself keeps no order.
            /// </summary>
            public Column[] ColumnsSorted => Columns.Values.OrderBy(c => c.OrderIndex).ToArray();
            public ValueTuple<string, bool> SortedByAttribute { get; set; }
            
            public readonly IntWatchable TotalCount = new IntWatchable();
            public readonly IntWatchable FilteredCount = new IntWatchable();

            /// <summary>
            /// Inactive objects are counted separately per reason; the group never adds these
            /// counters up itself.
            /// </summary>
            public readonly IntWatchable IsDeActiveByLayerCount = new IntWatchable();
            public readonly IntWatchable IsDeActiveByFiltersCount = new IntWatchable();
            public readonly IntWatchable IsDeActiveBySecondaryOverride = new IntWatchable();
            public readonly IntWatchable IsDeActiveByCustomOverrideCount = new IntWatchable();
            
            public readonly FloatWatchable AttributesPosition = new FloatWatchable();
            public readonly Dictionary<string, Column> Columns = new Dictionary<string, Column>();
            
            public Action OnColumnRedraw;
            
            public Group(DataType dataType, bool startOpen)
            {
                DataType = dataType;
                IsOpen = new BoolWatchable(startOpen);
                SetColumnValue();

                // Moving the attributes view, including each tween step, only marks the columns
                // dirty; the actual redraw waits for CheckDirty.
                AttributesPosition.OnValueChanged += SetColumnsDirty;
                
                // Each late update from the input handler calls CheckDirty, which is what turns
                // the dirty flag into at most one redraw per frame.
                InputHandler.OnLateUpdate += CheckDirty;
            }
            public void TweenAttributesPosition(float newPosition)
            {
                // Animates from the current value to newPosition over 0.2 seconds. Each step
                // writes AttributesPosition, which marks the columns dirty, so the grid redraws at
                // most once per frame while the tween runs.
                DOTween.To(() => AttributesPosition.Value, x => AttributesPosition.Value = x, newPosition, 0.2f);
            }

            /// <summary>
            /// Set by any watched change and cleared on every late update, whether or not a redraw
            /// was raised.
            /// </summary>
            private bool _columnsDirty;
            public void SetColumnsDirty()
            {
                _columnsDirty = true;
            }
            public void SetColumnValue()
            {
                var columns = new[] { string.Empty };
                if (columns[0] != string.Empty)
                {
                    for (var i = 0; i < columns.Length; i++)
                    {
                        var attribute = columns[i];
                        var column = new Column(attribute) { OrderIndex = i };
                        
                        column.IsVisible.OnValueChanged += SetColumnsDirty;
                        
                        Columns.Add(attribute, column);
                    }
                }

                // Every column already in the dictionary gets a handler on IsHidden that marks the
                // group dirty, so hiding or showing a column leads to a redraw on the next late
                // update.
                foreach (var column in Columns.Values)
                {
                    foreach (var watchable in new IWatchable[] { column.IsHidden })
                    {
                        watchable.OnValueChanged += () => _columnsDirty = true;
                    }
                }
            }

            private void CheckDirty()
            {
                // Raises OnColumnRedraw only when something changed since the last late update.
                // The flag is cleared afterwards even with no subscriber, so a change made before
                // OnColumnRedraw is assigned is not replayed later.
                if (_columnsDirty)
                {
                    OnColumnRedraw?.Invoke();
                }
                _columnsDirty = false;
            }
            /// <summary>
            /// Value copy of one group's open state, scroll position, sort choice and column
            /// settings.
            /// </summary>
            public struct State
            {
                public DataType DataType;
                public bool IsOpen;
                public float AttributesPosition;
                public ValueTuple<string, bool> SortedByAttribute;
                public Column.State[] Columns;
            }
            
            public class Column
            {
                /// <summary>
                /// Static and shared by every column; it is also the starting Size of each new
                /// column.
                /// </summary>
                public static readonly float MinColumnSize = 100;
                public readonly string Attribute;
                public int OrderIndex { get; set; }
                public readonly BoolWatchable IsHidden = new BoolWatchable();
                public readonly BoolWatchable IsVisible = new BoolWatchable();
                public readonly FloatWatchable Size = new FloatWatchable(MinColumnSize);

                public Column(string attribute)
                {
                    Attribute = attribute;
                }

                /// <summary>
                /// Value copy of one column's settings.
                /// </summary>
                public struct State
                {
                    public string Attribute;
                    public bool IsHidden;
                    public float Size;
                    public int OrderIndex;
                }
            }
        }
        /// <summary>
        /// Value copy of the grid's left-pane width plus one State per group.
        /// </summary>
        public struct State
        {
            public float LeftViewSize;
            public Group.State[] Sections;
        }
    }
}
