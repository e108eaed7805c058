/*
 * Draws a table from TableData as pooled TMP_Text cells placed on pooled per-row Image
 * backgrounds, positioned by hand from the top-left instead of by a layout group. InitTable
 * creates the pools once, returns the previous cells, measures column widths with a reference
 * text, then steps rows downward and cells rightward. It pins the resulting size to the
 * RectTransform and applies the current theme. OnRectTransformDimensionsChange puts that size back
 * whenever anything else resizes the object.
 */
using System.Collections.Generic;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using JetBrains.Annotations;
using SLS.Widgets.Table;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Datum = SLS.Widgets.Table.Datum;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components {
public class TableRenderer : MonoBehaviour {
	RectTransform _rectTr;

	[Header("Prefabs")]
	[SerializeField] TMP_Text _cellPrefab;

	readonly string _upIconId = "up";
	readonly string _downIconId = "down";
	readonly Dictionary<string, Sprite> _tableIcons = new Dictionary<string, Sprite>();

	string[] _rendererdHeaders;
	string[][] _renderedRows;
	
	readonly List<float> _valueCache = new List<float>();
	readonly List<TMP_Text> _activeCells = new List<TMP_Text>();
	readonly List<Image> _activeRowBackgrounds = new List<Image>();
	Pool<TMP_Text> _cellPool;
	Pool<Image> _rowBackgroundPool;

	TMP_Text _textComponentReference;
	/// <summary>
	/// Size from the last drawn table; while it is null the RectTransform is not pinned.
	/// </summary>
	Vector2? _forceSize;
	bool _baseInited;

	public RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());

	/// <summary>
	/// Runs only once. The pools' get callbacks do nothing and their return callbacks hide the
	/// object, so callers must activate what they take.
	/// </summary>
	void InitBase() {
		if (_baseInited) {
			return;
		}

		_baseInited = true;
		// Create pool
		_cellPool = new Pool<TMP_Text>(
			() => {
				var ins = Instantiate(_cellPrefab, RectTr);
				ins.StyleText();
				return ins;
			},
			(_) => { },
			(i) => { i.gameObject.SetActive(false); });
		// One cell is taken and returned at once only to act as the measuring reference.
		_textComponentReference = _cellPool.Get();
		_cellPool.Return(_textComponentReference);
		_rowBackgroundPool = new Pool<Image>(
			() => UiSetupProvider.NewImageObject("row_bg", RectTr, default),
			(_) => { },
			(i) => { i.gameObject.SetActive(false); });
	}

	public void InitTable(TableData data) {
		InitBase();
		
		// Cleanup
		Clear();
		// Null data leaves the table empty but keeps the previous _forceSize.
		if (data == null) {
			return;
		}

		var columnWidths = TextSizeMeasurer.GetColumnWidths(_textComponentReference, data.Rows);
		// Draw cells
		float maxWidth = 0f;
		// y grows more negative downward from the top margin and drops by RowHeight per row.
		float y = -data.Margin.top;
		for (int r = 0; r < data.Rows.Length; r++) {
			var row = data.Rows[r];
			// Width restarts for each row, so the final width comes from the last row. Example:
			// margins 8, spacing 8, measured widths 50 and 300 with max 200 place cells at x=8 and
			// x=66, giving 266+8=274.
			maxWidth = data.Margin.left;
			// Row bg
			var rowBg = _rowBackgroundPool.Get();
			rowBg.gameObject.SetActive(true);
			_activeRowBackgrounds.Add(rowBg);
			rowBg.name = $"row_{r}";
			var bgRect = rowBg.rectTransform;
			// Zero width with stretched anchors fills the parent's width.
			bgRect.sizeDelta = Vector2.up * data.RowHeight;
			SetAnchorAndPivot(bgRect, true);
			bgRect.anchoredPosition = Vector2.up * y;
			// Cells
			for (var i = 0; i < row.Length; i++) {
				var cell = row[i];
				var text = _cellPool.Get();
				text.text = cell;
				_activeCells.Add(text);
				if (i > 0) {
					maxWidth += data.ColumnSpacing;
				}
				float width = Mathf.Clamp(columnWidths[i], data.MinColumnWidth, data.MaxColumnWidth);
				// Initialize manually to make sure position is updated instantly - otherwise links are at wrong position
				var rectTr = text.rectTransform;
				// Cells are parented to their row background, so x is measured from the row's left
				// edge.
				rectTr.SetParent(bgRect);
				SetAnchorAndPivot(rectTr, false);
				rectTr.sizeDelta = new Vector2(width, data.RowHeight);
				rectTr.anchoredPosition = Vector2.right * maxWidth;
				text.gameObject.SetActive(true);
				maxWidth += width;

			}
			y -= data.RowHeight;
		}

		maxWidth += data.Margin.right;
		y -= data.Margin.bottom;
		// Height is the absolute value of y, e.g. 3 rows of 20 with margins 8 give 76.
		_forceSize = new Vector2(maxWidth, Mathf.Abs(y));
		RectTr.sizeDelta = _forceSize.Value;
		
		LayoutRebuilder.ForceRebuildLayoutImmediate(RectTr);
		SetTheme(ApplicationSettings.Theme.UiStyle);

		// Moves the rect to the end of the sibling list and puts the pivot at the top-left; rows
		// get anchors from (0,1) to (1,1).
		void SetAnchorAndPivot(RectTransform rectTr, bool stretchHor) {
			rectTr.SetAsLastSibling();
			rectTr.pivot = Vector2.up;
			if (stretchHor) {
				rectTr.SetAnchors(Vector2.up, Vector2.one);
			} else {
				rectTr.SetAnchors(Vector2.up, false);
			}
		}
	}

	public void SetTheme(IUiStyle style) {
		_activeCells.StyleText();
		for (var i = 0; i < _activeRowBackgrounds.Count; i++) {
			// Even rows use UiMediumDark and odd rows use UiDark; only active cells are restyled.
			_activeRowBackgrounds[i].color = i % 2 == 0 ? style.UiMediumDark : style.UiDark;
		}
		
		// Clearing first lets repeated SetTheme calls use Add without duplicate-key exceptions.
		_tableIcons.Clear();
		_tableIcons.Add(_upIconId, style.UiIcons.TableSortUp);
		_tableIcons.Add(_downIconId, style.UiIcons.TableSortDown);
	}

	void OnCellClick(Datum datum, Column column) {
		// datum.uid is parsed as the row index and column.idx selects the cell; the length check
		// keeps Substring from throwing on short values.
		var val = _renderedRows[int.Parse(datum.uid)][column.idx];
		if (val.Length >= 4 && val.Substring(0, 4) == "http") {
			PlatformSpecificCodeSwitcher.OpenUrl(val);
		}
	}

	[UsedImplicitly]
	void OnRectTransformDimensionsChange() {
		// Overrides any outside resize with the size computed by InitTable.
		if (_forceSize.HasValue) {
			RectTr.sizeDelta = _forceSize.Value;
		}
	}

	[UsedImplicitly]
	void OnEnable() {
		ForceRefresh();
	}

	void ForceRefresh() {
		var size = RectTr.sizeDelta;
		// Grows the height by one and restores it on the next frame, producing two size changes
		// after enabling.
		RectTr.sizeDelta = size + Vector2.up;
		InputHandler.Instance.CallNextFrame(() => { RectTr.sizeDelta = size; });
	}

	public void Clear() {
		_activeCells.ReturnToPoolAndClear(_cellPool);
		_activeRowBackgrounds.ReturnToPoolAndClear(_rowBackgroundPool);
	}
}

/// <summary>
/// Input for InitTable, where Rows[r][c] is the text of column c in row r. Margin is readonly as a
/// reference, but its fields can still be edited.
/// </summary>
public class TableData {
	public string[][] Rows;
	public float ColumnSpacing = 8;
	public readonly RectOffset Margin = new RectOffset(8, 8, 8, 8);
	public float RowHeight = 20;
	public float MinColumnWidth = 20;
	public float MaxColumnWidth = 200;

	public TableData(string[][] rows) {
		Rows = rows;
	}
}
}
