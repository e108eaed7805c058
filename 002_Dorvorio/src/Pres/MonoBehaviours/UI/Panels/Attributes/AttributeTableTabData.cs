/*
 * Holds the state of one attribute table tab for one data type: rows keyed by map object, the
 * attribute names rendered for each content type, the joint column order built from them, and the
 * render settings. Rows come in through AddRow and AddRows, which register a new content type's
 * attribute names and rebuild the joint column list. RemoveRow drops a content type's attributes
 * once no row of that type is left. GetTableData turns this state into a TableData and
 * re-subscribes row highlighting to each map object's hover state. Settings held in
 * _pendingTabSettings are applied only while IsLoadingData is false, either when loading ends or
 * after rows are added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Data.Managers;
using Dorvorio.Pres.Content;
using Dorvorio.Pres.Content.DocumentContent;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.Tags;
using MapObjectIdentifier = Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.UI.Components.TableRenderer;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using UnityEngine;
using RenderSettings = Dorvorio.Pres.MonoBehaviours.UI.Components.TableRenderer.RenderSettings;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Attributes
{
    public partial class AttributeTableTabData : IDisposable
    {
        /// <summary>
        /// A batch of map objects whose row data has not arrived yet. The identifiers are added to
        /// a list that belongs to the batch, so removals in RemoveMapObjects change only that list.
        /// </summary>
        public class PendingNewData
        {
            public readonly List<IMapObjectIdentifier> MapObjects = new List<IMapObjectIdentifier>();

            public PendingNewData(IEnumerable<IMapObjectIdentifier> mapObjects)
            {
                MapObjects.AddRange(mapObjects);
            }
        }

        public readonly DataType DataType;
        internal readonly DataTypeTabButton TabButton;
        internal bool HasDirtiedData;
        public readonly RenderSettings RenderSettings;

        public float HorizontalScrollPosition;

        private AttributeTableSettings.TabSettings _pendingTabSettings;

        /// <summary>
        /// Union drops duplicates, so an object that is both loaded and pending is listed once.
        /// Both sources are read again on each enumeration.
        /// </summary>
        public IEnumerable<IMapObjectIdentifier> AddedMapObjects => RowsUnsorted.Keys
                                                                               .Union(_pendingNewContentTypeData.SelectMany(d => d.MapObjects));

        public string[] JointSortedAttributes { get; private set; } = Array.Empty<string>();
        public bool HasAnyRows => RowsUnsorted.Count > 0 && RowsUnsorted.HasAny(r => r.Value.HasAny());

        /// <summary>
        /// Maps each content type that has rows to the attribute names DataTypeAttributesManager
        /// lists for it. Its keys and values decide which joint columns exist.
        /// </summary>
        public readonly Dictionary<string, string[]> RenderedContentTypeToAttributes = new Dictionary<string, string[]>();
        /// <summary>
        /// Row data for each map object. Adding the same object again replaces its dictionary; the
        /// old and new values are not merged.
        /// </summary>
        public readonly Dictionary<IMapObjectIdentifier, Dictionary<string, object>> RowsUnsorted = new Dictionary<IMapObjectIdentifier, Dictionary<string, object>>();

        public readonly BoolWatchable IsLoadingData = new BoolWatchable();

        internal readonly List<PendingNewData> _pendingNewContentTypeData = new List<PendingNewData>();
        private readonly Dictionary<string, int> _attributeCountCache = new Dictionary<string, int>();
        /// <summary>
        /// Hover handlers attached by GetTableData, stored with their identifier so that
        /// ClearHoverSubscriptions can detach the exact same delegate instances.
        /// </summary>
        private readonly List<(IMapObjectIdentifier Reference, Action Action)> _hoverSubscriptions = new List<(IMapObjectIdentifier Reference, Action Action)>();

        public AttributeTableTabData(DataType dataType, DataTypeTabButton tabButton, RenderSettings renderSettings)
        {
            DataType = dataType;
            TabButton = tabButton;
            RenderSettings = renderSettings;

            // Sort by name as default
            RenderSettings.SortByColumn = "Name";
            RenderSettings.SortByColumnDirection = ColumnSortDirection.Down;

            // Settings held back during loading are applied as soon as the flag turns false.
            IsLoadingData.OnFalse += TryApplyPendingSettings;
        }

        /// <summary>
        /// Loading counts as in progress while any pending batch is left, so this has to be called
        /// after the pending batches change for the flag to stay accurate.
        /// </summary>
        internal void RefreshIsLoadingData() => IsLoadingData.Value = _pendingNewContentTypeData.Count > 0;

        /// <summary>
        /// Inserts or replaces each row and registers attribute names for each content type seen
        /// for the first time. The joint attribute list is rebuilt once, after all rows are
        /// processed, rather than once per row.
        /// </summary>
        public void AddRows(MapObjectRowData[] rows)
        {
            var update = false;
            foreach (var rowData in rows)
            {
                if (!RowsUnsorted.ContainsKey(rowData.MapObject))
                {
                    RowsUnsorted.Add(rowData.MapObject, rowData.Data);
                }
                else
                {
                    RowsUnsorted[rowData.MapObject] = rowData.Data;
                }

                // Only a row of a not-yet-registered content type looks up attributes; for
                // example, ten rows of one new type add one entry and cause a single rebuild.
                if (!RenderedContentTypeToAttributes.Keys.Contains(rowData.MapObject.ContentType))
                {
                    if (DataTypeAttributesManager.Instance.Attributes.TryGetValue(DataType, out var allAttributesInContentType))
                    {
                        var renderedAttributesInContentType = allAttributesInContentType.FirstOrDefault(a => a.ContentType == rowData.MapObject.ContentType);
                        // A content type that the manager does not list for this data type gets no
                        // entry but still sets update, so the same lookup runs again for its next
                        // row.
                        if (renderedAttributesInContentType != null)
                        {
                            RenderedContentTypeToAttributes.Add(rowData.MapObject.ContentType, renderedAttributesInContentType.Attributes.Select(a => a.Name).ToArray());
                        }
                    }
                    else
                    {
                        Debug.LogError($"Added MapObject ({rowData.MapObject.NameRef}) with content type {rowData.MapObject.ContentType}, but DataTypeAttributesManager doesn't have attributes for this content type");
                    }

                    update = true;
                }
            }

            if (update)
            {
                RefreshJointAttributesDependencies(true);
            }

            // This runs even when nothing new was registered, so held settings can apply once rows
            // exist and loading is over.
            TryApplyPendingSettings();
        }

        /// <summary>
        /// Single-row form of AddRows. Here the joint attribute rebuild happens immediately
        /// whenever the content type is new.
        /// </summary>
        public void AddRow(IMapObjectIdentifier mapObject, Dictionary<string, object> properties)
        {
            if (!RowsUnsorted.ContainsKey(mapObject))
            {
                RowsUnsorted.Add(mapObject, properties);
            }
            else
            {
                RowsUnsorted[mapObject] = properties;
            }

            if (!RenderedContentTypeToAttributes.Keys.Contains(mapObject.ContentType))
            {
                if (DataTypeAttributesManager.Instance.Attributes.TryGetValue(DataType, out var allAttributesInContentType))
                {
                    var renderedAttributesInContentType = allAttributesInContentType.FirstOrDefault(a => a.ContentType == mapObject.ContentType);
                    if (renderedAttributesInContentType != null)
                    {
                        RenderedContentTypeToAttributes.Add(mapObject.ContentType, renderedAttributesInContentType.Attributes.Select(a => a.Name).ToArray());
                    }
                }
                else
                {
                    Debug.LogError($"Added MapObject ({mapObject.NameRef}) with content type {mapObject.ContentType}, but DataTypeAttributesManager doesn't have attributes for this content type");
                }

                RefreshJointAttributesDependencies(true);
            }

            TryApplyPendingSettings();
        }

        public bool RemoveRow(IMapObjectIdentifier mapObject)
        {
            // Returns false and changes nothing if the object had no row. A content type is
            // dropped only when the number of distinct types among the remaining rows falls below
            // the registered count: with rows A, A, B, removing one A leaves {A, B}, and 2 = 2
            // keeps A; removing the B leaves {A}, and 1 < 2 drops B.
            if (RowsUnsorted.Remove(mapObject))
            {
                // Update rendered attributes
                if (RowsUnsorted.Keys.Select(m => m.ContentType).Distinct().ToArray().Length < RenderedContentTypeToAttributes.Count)
                {
                    // No more objects with this content type
                    RenderedContentTypeToAttributes.Remove(mapObject.ContentType);
                    RefreshJointAttributesDependencies(false);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Does nothing until column settings exist; otherwise every column is sized to fit its
        /// content.
        /// </summary>
        public void AutoSetColumnWidths()
        {
            if (RenderSettings.OrderedColumns == null)
            {
                return;
            }

            foreach (var columnSettings in RenderSettings.OrderedColumns)
            {
                AutoSetColumnWidths(columnSettings);
            }
        }

        /// <summary>
        /// Width is the widest of the header label and every row's cell in this column, each plus 8
        /// units of padding, clamped to the render settings' min and max. For example, a label of
        /// 40, a widest cell of 150 and a max of 120 give 120.
        /// </summary>
        public void AutoSetColumnWidths(RenderSettings.ColumnSettings columnSettings)
        {
            float GetAutoWidth()
            {
                var maxWidth = TextSizeMeasurer.MeasureWidth(TextType.Regular, columnSettings.Label) + 8;
                foreach (var row in RowsUnsorted)
                {
                    var cellData = GetCellData(row, columnSettings.Label);
                    maxWidth = Mathf.Max(maxWidth, cellData.GetMaxWidth() + 8);
                }

                return Mathf.Clamp(maxWidth, RenderSettings.MinColumnWidth, RenderSettings.MaxColumnWidth);
            }

            columnSettings.Width = GetAutoWidth();
        }

        private static readonly List<RenderSettings.ColumnSettings> _columnSettingsCache = new List<RenderSettings.ColumnSettings>();

        /// <summary>
        /// Builds default columns only when none exist, so existing column settings are kept.
        /// </summary>
        private void TryResetToDefaultColumnSettings()
        {
            if (RenderSettings.OrderedColumns == null)
            {
                ResetToDefaultColumnSettings();
            }
        }

        public TableData GetTableData()
        {
            // Handlers from the previous call are detached first, so rebuilding the table does not
            // stack hover handlers on the same map objects.
            ClearHoverSubscriptions();

            // With no joint attributes, for example before any row of a listed content type has
            // been added, no table is produced and null is returned.
            if (!JointSortedAttributes.HasContent())
            {
                return null;
            }

            // Define columns
            var columns = new CellData[JointSortedAttributes.Length + 1];
            for (var i = 0; i < JointSortedAttributes.Length; i++)
            {
                var attribute = JointSortedAttributes[i];
                columns[i] = new CellData(attribute);
            }

            // An extra trailing column holds each row's ContentId as text, after all the attribute
            // columns.
            columns[columns.Length - 1] = new CellData("ContentId");

            // Create rows
            var rows = new RowData[RowsUnsorted.Count];
            // Rows are ordered by the default comparison of their map object keys.
            var sortedObjects = RowsUnsorted
                               .OrderBy(p => p.Key)
                               .ToArray();

            for (var i = 0; i < sortedObjects.Length; i++)
            {
                var row = sortedObjects[i];
                var cells = new CellData[JointSortedAttributes.Length + 1]; // +1 to include the original map object

                for (var j = 0; j < JointSortedAttributes.Length; j++)
                {
                    var attribute = JointSortedAttributes[j];
                    cells[j] = new CellData(GetCellData(row, attribute));
                }

                cells[cells.Length - 1] = new CellData(row.Key.ContentId.ToString());

                var rowData = new RowData(cells);
                rows[i] = rowData;

                // The first cell that holds a map object label links the row to that object. Rows
                // without such a cell, or whose object has no Reference, get no highlighting.
                var mapObjectLabel = cells.FirstOrDefault(c => c.Data.Type == LabelPairType.MapObject)?.Data as MapObjectLabelPair;
                if (mapObjectLabel != null)
                {
                    if (mapObjectLabel.MapObject.Reference != null)
                    {
                        // Setup highlighting
                        void Update() => rowData.HighlightRow.Value = mapObjectLabel.MapObject.Reference.IsHovered;
                        // The local function captures this row's rowData and label, so each row
                        // gets its own handler. The handler is stored with its identifier so the
                        // same delegate can be removed later.
                        mapObjectLabel.MapObject.Reference.IsHovered.OnValueChanged += Update;
                        _hoverSubscriptions.Add((mapObjectLabel.MapObject, Update));
                    }
                }
            }

            // Column settings are made sure of and matched before the TableData is built, because
            // the table is handed this tab's RenderSettings.
            TryResetToDefaultColumnSettings();
            MatchColumnSettingsToData();

            return new TableData(new RowData(columns), rows) { RenderSettings = RenderSettings };
        }

        /// <summary>
        /// Detaches through each stored identifier's Reference, which GetTableData records only
        /// when it is non-null.
        /// </summary>
        private void ClearHoverSubscriptions()
        {
            foreach (var (id, action) in _hoverSubscriptions)
            {
                id.Reference.IsHovered.OnValueChanged -= action;
            }

            _hoverSubscriptions.Clear();
        }

        /// <summary>
        /// Applies the held settings once and only while not loading. Clearing them afterwards
        /// stops later calls from applying them again.
        /// </summary>
        private void TryApplyPendingSettings()
        {
            if (_pendingTabSettings != null
                && IsLoadingData != true)
            {
                ApplySettings(_pendingTabSettings);
                _pendingTabSettings = null;
            }
        }

        /// <summary>
        /// Builds a snapshot for saving: loaded and pending map objects as concrete identifiers,
        /// together with the current render settings.
        /// </summary>
        public AttributeTableSettings.TabSettings GetTabSettings()
        {
            // Existing identifiers are reused and live map objects are wrapped. Any other
            // implementation is rebuilt from its name, content id, content type and data type.
            MapObjectIdentifier.MapObjectIdentifier GetMapObjectIdentifier(IMapObjectIdentifier id)
            {
                if (id is MapObjectIdentifier.MapObjectIdentifier identifier)
                {
                    return identifier;
                }

                if (id is MapObject mapObject)
                {
                    return new MapObjectIdentifier.MapObjectIdentifier(mapObject);
                }

                return new MapObjectIdentifier.MapObjectIdentifier(id.NameRef, id.ContentId, id.ContentType, id.DataType);
            }

            // Default columns are created first, so saved settings contain column settings even if
            // the table was never rendered.
            TryResetToDefaultColumnSettings();

            var mapObjects = AddedMapObjects
                            .Select(GetMapObjectIdentifier)
                            .ToArray();

            return new AttributeTableSettings.TabSettings(DataType, mapObjects, RenderSettings);
        }

        public void Dispose()
        {
            RowsUnsorted.Clear();
        }

        /// <summary>
        /// Orders the joint column names: Name first if any content type has it, then the remaining
        /// names by how many rendered content types include them, most first. The body runs lazily
        /// on enumeration and adds to _attributeCountCache, which by then must not already hold
        /// these names, because Add throws on a duplicate key.
        /// </summary>
        private IEnumerable<string> GetAllJointAttributesSorted()
        {
            var allContentTypes = RenderedContentTypeToAttributes.Keys.SortAlphabetically();

            var everyUniqueAttribute = RenderedContentTypeToAttributes.Values
                                                                      .SelectMany(v => v)
                                                                      .Distinct()
                                                                      .ToArray();

            foreach (var attribute in everyUniqueAttribute)
            {
                _attributeCountCache.Add(attribute, 0);
            }

            foreach (var contentType in allContentTypes)
            {
                var attributesInType = RenderedContentTypeToAttributes[contentType];

                foreach (var attribute in attributesInType)
                {
                    // For example, type A with {Name, Id, Depth} and type B with {Name, Id} give
                    // counts Name 2, Id 2, Depth 1, so the order is Name, Id, Depth;
                    // OrderByDescending is stable, so ties keep the cache's enumeration order.
                    _attributeCountCache[attribute]++;
                }
            }

            // Arrange Name first
            if (_attributeCountCache.ContainsKey("Name"))
            {
                yield return "Name";
            }

            // Sort the rest beginning with the attributes present in the most content types
            foreach (var kvp in _attributeCountCache.OrderByDescending(p => p.Value))
            {
                // Name has already been yielded at the front, so it is skipped here.
                if (kvp.Key == "Name")
                {
                    continue;
                }

                yield return kvp.Key;
            }
        }

        /// <summary>
        /// Produces one visible column of width 100 for each joint attribute, in joint order.
        /// </summary>
        private IEnumerable<RenderSettings.ColumnSettings> GenerateColumnSettings()
        {
            foreach (var attribute in JointSortedAttributes)
            {
                yield return new RenderSettings.ColumnSettings(attribute, true, 100f);
            }
        }
    }
}
