/*
 * Defines the table's data types and the Table view that renders them. TableData pairs a header
 * RowData with body rows, checking that every row has as many cells as the header, and carries
 * optional RenderSettings. InitTable wraps the data and the ScrollRect in a TableModel.
 * RefreshTable then rebuilds the rearrangeable header, renumbers the sorted RowModels, lays them
 * out through the base vertical layout and sizes the scroll content. Column toggles and sort
 * clicks go through DirtyTable, which defers RefreshTable to the next frame, and
 * CurrentTableStatus decides whether the row container is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using NPOI.Util;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.TableRenderer
{
    /// <summary>
    /// Cells are positional: index i holds the value for header cell i, and TableData enforces the
    /// matching length. HighlightRow is watched by whichever RowUi currently shows this row.
    /// </summary>
    public class RowData
    {
	    public CellData[] Cells;

	    public readonly BoolWatchable HighlightRow = new BoolWatchable();

	    public RowData(CellData[] cells)
	    {
		    Cells = cells;
	    }
    }
    
    public class CellData
    {
	    public ILabelPair Data;
	    
	    public CellData(string data) : this(new SingleLabel(data))
	    {
	    }
	    
	    public CellData(ILabelPair data)
	    {
		    Data = data;
	    }

    }
    
    public class TableData
    {
	    public RowData Header;
	    public RowData[] Rows;

	    public RenderSettings RenderSettings;

	    /// <summary>
	    /// Wraps each header string and each cell string in a CellData holding a SingleLabel, then
	    /// runs the length check in the main constructor.
	    /// </summary>
	    public TableData(string[] headerRow, string[][] rows) : this(
		    new RowData(headerRow.Select(h => new CellData(h)).ToArray()),
		    rows.Select(row => new RowData(row.Select(cell => new CellData(cell)).ToArray())).ToArray())
	    {
	    }

	    public TableData(RowData header, RowData[] rows)
	    {
		    Header = header;
		    Rows = rows;
		    foreach (var row in rows)
		    {
			    // For example, a 3-cell header with any row of 2 or 4 cells throws, while an empty
			    // rows array passes.
			    if (row.Cells.Length != header.Cells.Length)
			    {
				    throw new IndexOutOfRangeException($"Table data doesn't add up to an even grid. Expecting Headers.Length to be equal to each rows length ({header.Cells.Length} columns)");
			    }
		    }
	    }
    }

    public class RenderSettings : ICloneable
    {
	    public class ColumnSettings
	    {
		    public readonly string Label;
		    public bool IsVisible { get; set; }
		    public float Width { get; set; }

		    public ColumnSettings(string label, bool isVisible, float width)
		    {
			    Label = label;
			    IsVisible = isVisible;
			    Width = width;
		    }
	    }
	    
	    public string[] IgnoreColumns { get; set; }
	    public float ColumnSpacing { get; set; } = 4f;
	    public float RowHeight { get; set; } = 20f;
	    public float MinColumnWidth { get; set; } = 20f;
	    public float MaxColumnWidth { get; set; } = 200f;

	    public bool UseStickyHeaders { get; set; }
	    public bool UseStickyFirstColumn { get; set; }

		public bool AllowRemoveRow { get; set; }

	    public ColumnSettings[] OrderedColumns { get; private set; }

	    public void SetColumns(string debugNote, ColumnSettings[] columnSettings)
	    {
		    // Stores the array reference as given. The debugNote argument is not used.
		    OrderedColumns = columnSettings;
	    }

	    public bool HasColumnSettings => OrderedColumns.HasContent();
	    
	    

	    public string SortByColumn { get; set; }
	    public ColumnSortDirection SortByColumnDirection { get; set; } = ColumnSortDirection.Down;
	    public string SecondarySortByColumn { get; set; }
	    
	    public object Clone()
	    {
		    // MemberwiseClone is shallow, so the clone shares the IgnoreColumns and OrderedColumns
		    // arrays, and their ColumnSettings objects, with the original.
		    return MemberwiseClone();
	    }
    }

    public class RowModel
    {
	    /// <summary>
	    /// RefreshTable reassigns this to the row's position in the current sorted order. RowUi
	    /// uses it for the object name and for alternating shading.
	    /// </summary>
	    public int RowIndex { get; set; }
	    public RowData DataRaw;
	    public TableModel TableModel;


	    public RowModel(int rowIndex, RowData dataRaw, TableModel tableModel)
	    {
		    RowIndex = rowIndex;
		    DataRaw = dataRaw;
		    TableModel = tableModel;
	    }
    }
    
	public class ColumnModel
	{
		public readonly CellData HeaderCellData;
		public readonly BoolWatchable IsActive = new BoolWatchable(true);
		public readonly IntWatchable OrderIndex = new IntWatchable();
		public readonly FloatWatchable Width = new FloatWatchable();
		public readonly FloatWatchable PosX = new FloatWatchable();

		/// <summary>
		/// Set by SaveColumnOrder to RowHeight for the last column in display order when column
		/// settings exist, and to 0 otherwise.
		/// </summary>
		public float AddColumnControlButtonSpace;

		public const float DefaultColumnWidth = 100f; 

		public Action OnAnyChanges;

		public ColumnModel(CellData headerCellData, RenderSettings.ColumnSettings settings, int index)
		{
			HeaderCellData = headerCellData;
			// With no settings a column starts visible and 100 wide. The index is its initial
			// display order.
			IsActive.Value = settings?.IsVisible ?? true;
			Width.Value = settings?.Width ?? DefaultColumnWidth;
			OrderIndex.Value = index;

			// A change to any of the four watchables is forwarded to OnAnyChanges, which Table
			// turns into OnSettingsChanged.
			foreach (var watchable in new[] { IsActive as IWatchable, OrderIndex, Width, PosX })
			{
				watchable.OnValueChanged += () => OnAnyChanges?.Invoke();
			}
		}
	}

	public class Table : AbstractVerticalTableViewLayout<RowModel, RowUi>
	{
		[Space]
		[SerializeField] private RectTransform _tableViewContainer;
		[SerializeField] private Scrollbar _horizontalScrollbar;
		[SerializeField] private HeaderRowUi _headerRowUi;
		[SerializeField] private Button _columnControlButton;
		
		[Header("Prefabs")]
		[SerializeField] private CellUi _cellPrefab;
		private Pool<CellUi> _cellPool;

		private RenderSettings RenderSettings => _tableModel?.RawData.RenderSettings;
		private TableModel _tableModel;
		/// <summary>
		/// Cached in InitTable. GetRowHeight returns it for every row.
		/// </summary>
		private float _rowHeight;
		private RearrangableList<ColumnModel> _rearrangeableColumns;

		public Watchable<RowData> HoveredRow = new Watchable<RowData>();
		

		public Action<RowData, TableData> OnRemoveRow;
		public Action OnSettingsChanged;

		public SWatchable<TableStatus> CurrentTableStatus = new SWatchable<TableStatus>();
		
		private bool _baseInited;
		
		private void InitBase()
		{
			// Runs once per instance, because the listeners and the popup trigger it adds would
			// otherwise be duplicated. InitTable calls it first.
			if(_baseInited) { return; }
			_baseInited = true;
			// Pooled cells are instantiated under the table and reset through OnPooled when they
			// are returned.
			_cellPool = new Pool<CellUi>(() => Instantiate(_cellPrefab, RectTr).BaseInit(), _ => {}, i => i.OnPooled());
			_headerRowUi.OnHeaderCellClicked = SortByColumn;
			_headerRowUi.gameObject.SetActive(false);
			_columnControlButton.RectTr().SetAsLastSibling();
			_columnControlButton.gameObject.SetActive(false);
			// Keeps the header row moving with horizontal scrolling of the rows.
			ScrollRect.onValueChanged.AddListener(SyncHeaderRowAlignment);
			CurrentTableStatus.OnChanged += TableStatusChanged;
			AppManagers.UiManager.Instance.Canvases.MainCanvas.PopupsContainer
				.AddPopupTrigger<OptionsPopup>(_columnControlButton.GetComponent<EventTrigger>(), SetColumnOptionsPopup);
			SetTheme(ApplicationSettings.Theme.UiStyle);
		}

		private IEnumerable<IMenuRow> GetColumnsMenuRows()
		{
			// Yields lazily, one toggle per column model, including columns listed in
			// IgnoreColumns. A toggle writes IsActive and schedules a refresh.
			foreach (var columnModel in _tableModel.ColumnModels)
			{
				yield return new LabeledToggleAction(new SingleLabel(columnModel.HeaderCellData.Data.Label), active =>
				{
					columnModel.IsActive.Value = active;
					DirtyTable();
				}, () => columnModel.IsActive.Value);
			}
		}

        public void InitTable(TableData tableData)
        {
	        InitBase();
	        // Clears the header and drops any previous model first, so a null argument leaves an
	        // empty table with status NoData.
	        ClearAndReset();
	        
	        _tableModel = tableData == null ? null : new TableModel(tableData, ScrollRect);
	        
	        if (tableData == null)
	        {
		        _columnControlButton.gameObject.SetActive(false);
		        CurrentTableStatus.Value = TableStatus.NoData;
		        return;
	        }
	        tableData.RenderSettings ??= new RenderSettings();
	        _rowHeight = RenderSettings.RowHeight;
	        // Lowers the row container's top by the rounded row height, which leaves room for the
	        // header row.
	        _tableViewContainer.SetOffsetMaxY(-Mathf.RoundToInt(tableData.RenderSettings.RowHeight));
            var hasColumnSettings = RenderSettings.OrderedColumns.HasContent();
            // The column options button appears only when the settings provide ordered columns.
            _columnControlButton.gameObject.SetActive(hasColumnSettings);
	        _columnControlButton.RectTr().sizeDelta = Vector2.one * tableData.RenderSettings.RowHeight;
	        foreach (var columnModel in _tableModel.ColumnModels)
	        {
		        // Subscriptions are added to each new TableModel's columns, so any change to
		        // visibility, order, width or position raises OnSettingsChanged.
		        columnModel.OnAnyChanges += () =>
		        {
			        OnSettingsChanged?.Invoke();
		        };
	        }
	        _headerRowUi.InitSettings(RenderSettings);
	        RefreshTable();
        }

		public void SetTheme(IUiStyle style)
		{
			StyleTableView(style);
			_horizontalScrollbar.StyleScrollbar(style, AlignmentAxis.Horizontal);
			_headerRowUi?.SetTheme(style);
			_columnControlButton.StyleButton(style, SelectableStyle.Dark);
		}

		private void SaveColumnOrder()
		{
			for (var i = 0; i < _rearrangeableColumns.Count; i++)
			{
				var columnModel = _rearrangeableColumns[i];
				columnModel.OrderIndex.Value = i;
				// For example, with four columns, column settings present and RowHeight 20, the
				// column at index 3 gets 20 and the other three get 0.
				columnModel.AddColumnControlButtonSpace = RenderSettings.HasColumnSettings && i == _rearrangeableColumns.Count - 1
					? RenderSettings.RowHeight
					: 0f;
			}
		}
		
		private void DirtyTable()
		{
			// Defers RefreshTable to the next frame under a key built from this object's instance
			// id, so each table schedules under its own key.
			InputHandler.Instance.CallNextFrameId($"{gameObject.GetInstanceID()}_RefreshTable", RefreshTable);
		}
		
		private void RefreshTable()
		{
			if (_tableModel == null || !_baseInited)
			{
				ClearTable();
				return;
			}

			var hasIgnoreColumns = RenderSettings.IgnoreColumns.HasContent();
			// This is also true when there are no columns at all. The status then becomes
			// NoVisibleColumns, the header and rows are still built, and Rendering is not set at
			// the end.
			var noRenderableColumns = _tableModel.ColumnModels.All(c =>
				hasIgnoreColumns && RenderSettings.IgnoreColumns.Contains(c.HeaderCellData.Data.Label)
				|| !c.IsActive.Value
			);
			if (noRenderableColumns)
			{
				CurrentTableStatus.Value = TableStatus.NoVisibleColumns;
			}
			
			var rowModels = _tableModel.GetRowsSorted();
			
			// Returns before the header is rebuilt, so an empty table reports NoRows even when its
			// columns are also hidden.
			if (!rowModels.HasContent())
			{
				CurrentTableStatus.Value = TableStatus.NoRows;
				return;
			}
			// The old list's listeners are removed so only the new list calls SaveColumnOrder. The
			// direct call numbers OrderIndex 0..n-1 in list order.
			_rearrangeableColumns?.RemoveAllListeners();
			_rearrangeableColumns = new RearrangableList<ColumnModel>(_tableModel.ColumnModels);
			_rearrangeableColumns.OnOrderChanged += SaveColumnOrder;
			SaveColumnOrder();
			_headerRowUi.Init(_rearrangeableColumns);
			_headerRowUi.gameObject.SetActive(true);
			
			for (var i = 0; i < rowModels.Length; i++)
			{
				var index = i;
				// Renumbers rows in sorted order, which drives row names and shading.
				rowModels[i].RowIndex = index;
			}
			
			SetLayout(rowModels);
			
			SyncHeaderRowAlignment(Vector2.zero);
			
			FitTableContainer();

			RefreshSortByColumnVisuals();

			if (!noRenderableColumns)
			{
				CurrentTableStatus.Value = TableStatus.Rendering;
			}
			SetTheme(ApplicationSettings.Theme.UiStyle);
			
			InputHandler.Instance.CallNextFrame(RefreshSortByColumnVisuals);
		}

		private void RemoveRow(RowModel row)
		{
			OnRemoveRow?.Invoke(row.DataRaw, row.TableModel.RawData);
		}

		public void ForceRefreshRenderedTable()
		{
			DirtyTable();
		}

		private void SortByColumn(CellData column)
		{
			SortByColumn(column.Data.Label);
		}


		private void SortByColumn(string columnLabel, ColumnSortDirection? direction = null)
		{
			// An explicit direction wins. Clicking the current sort column again turns Down into
			// Up, and Up or None into Down. Any other column starts at Down.
			ColumnSortDirection GetSortDirection()
			{
				if (direction.HasValue)
				{
					return direction.Value;
				}

				if (columnLabel == RenderSettings.SortByColumn)
				{
					return RenderSettings.SortByColumnDirection switch
					{
						ColumnSortDirection.None => ColumnSortDirection.Down,
						ColumnSortDirection.Up => ColumnSortDirection.Down,
						ColumnSortDirection.Down => ColumnSortDirection.Up,
						_ => throw new ArgumentOutOfRangeException()
					};
				}
				return ColumnSortDirection.Down;
			}
			
			// Direction is set before the label because GetSortDirection compares columnLabel with
			// the SortByColumn that is still stored.
			RenderSettings.SortByColumnDirection = GetSortDirection();
			RenderSettings.SortByColumn = columnLabel;

			DirtyTable();
			// The arrows update at once, while the row order changes on the deferred refresh.
			RefreshSortByColumnVisuals();
		}

		private void RefreshSortByColumnVisuals()
		{
			var headerCells = _headerRowUi.GetComponentsInChildren<HeaderCellUi>();
			foreach (var headerCell in headerCells)
			{
				// Only the header cell whose label matches SortByColumn shows a direction. All
				// others show None.
				var direction = RenderSettings.SortByColumnDirection != ColumnSortDirection.None
					&& RenderSettings.SortByColumn == headerCell.LabelData.Label
					? RenderSettings.SortByColumnDirection
					: ColumnSortDirection.None;

				headerCell.SetSortedVisuals(direction);
			}
		}

		private void SyncHeaderRowAlignment(Vector2 a)
		{
			if (_headerRowUi)
			{
				// Copies only the content's x, so the header follows horizontal scrolling but
				// keeps its own y. The event value is not read.
				_headerRowUi.RectTr.anchoredPosition = new Vector2(ScrollRect.content.anchoredPosition.x, _headerRowUi.RectTr.anchoredPosition.y);
			}
		}

		/// <summary>
		/// Unity calls this on resize, so the content width is refitted to the new table width.
		/// </summary>
		private void OnRectTransformDimensionsChange()
		{
			if (_tableModel == null)
			{
				return;
			}
			
			FitTableContainer();
		}

		private void FitTableContainer()
		{
			var table = ScrollRect.content;
			// Stays null until a RefreshTable that found rows, so nothing is sized before then.
			if (_rearrangeableColumns == null)
			{
				return;
			}
			
			// Calculate minimum width
			var columnWidths = _rearrangeableColumns.Where(c => c.IsActive).Select(c => c.Width.Value).ToArray();
			var newWidth = RectTransformExtensions.CalculateLayoutSize(0, RenderSettings.ColumnSpacing, columnWidths);

			if (RenderSettings.HasColumnSettings)
			{
				// Reserves room for the square options button. For example, a layout of 308
				// becomes 332 with RowHeight 20 and ColumnSpacing 4.
				newWidth += RenderSettings.RowHeight + RenderSettings.ColumnSpacing;
			}
			
			
			// The content is never narrower than the table. A 332 layout in a 500-wide table gives
			// 500.
			var tableWidth = Mathf.Max(RectTr.Width(), newWidth);
			
			table.SetDeltaWidth(tableWidth);
		}

		public float GetHorizontalScrollPosition()
		{
			// ScrollRect's normalized horizontal position, from 0 at the left to 1 at the right.
			return ScrollRect.horizontalNormalizedPosition;
		}

		public void SetHorizontalScrollPosition(float value)
		{
			ScrollRect.horizontalNormalizedPosition = value;
		}

		private void SetColumnOptionsPopup(OptionsPopup popup)
		{
			popup.Init(GetColumnsMenuRows(), Alignment.Right);
		}
		
		private void TableStatusChanged(TableStatus status)
		{
			_tableViewContainer.gameObject.SetActive(status == TableStatus.Rendering);
		}

		public RenderSettings GetCurrentSettings(RenderSettings overwriteExisting = null, bool skipColumnsIfNull = false)
		{
			// Starts from overwriteExisting if given, else a copy of the live settings, else
			// defaults.
			var renderSettings = overwriteExisting ??  RenderSettings?.Copy() ?? new RenderSettings();
			var hasColumns = RenderSettings?.OrderedColumns != null;
			// When skipColumnsIfNull is set and the live settings have no columns, the result's
			// columns are left as they were.
			if (!skipColumnsIfNull || hasColumns)
			{
				// Assigns the live OrderedColumns array itself, so the IsVisible writes below also
				// change the ColumnSettings objects held by the live settings.
				renderSettings.SetColumns("Table.GetCurrentSettings)", RenderSettings?.OrderedColumns);
				if (renderSettings.OrderedColumns != null)
				{
					foreach (var columnSettings in renderSettings.OrderedColumns)
					{
						// Columns are matched by label. Settings with no matching column model
						// keep their IsVisible value.
						var c = _tableModel.ColumnModels.FirstOrDefault(c => c.HeaderCellData.Data.Label == columnSettings.Label);
						if (c != null)
						{
							columnSettings.IsVisible = c.IsActive.Value;	
						}
					}
				}
			}
			return renderSettings;
		}

		private void ClearTable()
		{
			_headerRowUi?.Clear();
		}

		private void ClearAndReset()
		{
			ClearTable();
			// Dropping the model makes RefreshTable and OnRectTransformDimensionsChange do nothing
			// until InitTable builds a new one.
			_tableModel = null;
			_headerRowUi?.gameObject.SetActive(false);
		}
		
		protected override void OnItemUiInstantiated(RowUi newItemUi)
		{
			// Every row shares the table's single cell pool.
			newItemUi.BaseInit(_cellPool);

		}

		protected override void OnItemUiInitialized(RowUi itemUi, RowModel item)
		{
			itemUi.OnRemoveClicked = () => RemoveRow(item);
			// Assignment replaces any handler from the row's previous item. Entering sets
			// HoveredRow to the row's data, and leaving sets it to null.
			itemUi.IsHovered.OnChanged = isHovered =>
			{
				if (!isHovered)
				{
					HoveredRow.Value = null;
				}
				else
				{
					HoveredRow.Value = item.DataRaw;
				}
			};
			
		}

		protected override float GetRowHeight(int index)
		{
			// Every row has the same height, whatever its index.
			return _rowHeight;
		}
	}

}
