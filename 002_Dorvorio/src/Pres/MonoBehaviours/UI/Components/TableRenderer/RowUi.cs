/*
 * Renders one pooled table row. On Init it returns any previous cells to the shared cell pool,
 * then takes a fresh CellUi for each active, non-ignored column in OrderIndex order and parents it
 * under the row. The row follows its RowData's HighlightRow to tween its background, and exposes
 * hover through IsHovered and a remove button through OnRemoveClicked. While row removal is
 * allowed, LateUpdate keeps the remove-button overlay offset by the horizontal scroll. Clear runs
 * from both Init and OnPooled and drops every per-row binding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.TableRenderer
{
    public class RowUi : TableViewRow<RowModel>, IPointerEnterHandler, IPointerExitHandler
    {
	    [SerializeField] private Image _bg;
	    [Space]
	    [SerializeField] private FadeableElement _removeRowFader;
	    [SerializeField] private Button _removeRowButton;
	    [SerializeField] private Image[] _removeRowBgs;

	    public readonly BoolWatchable IsHovered = new BoolWatchable();

	    public Action OnRemoveClicked;
	    public RowModel Model { get; private set; }
	    private Pool<CellUi> _cellPool;
	    /// <summary>
	    /// Keyed by the row's CellData instance, so Dictionary.Add throws if the same CellData
	    /// object would be shown under two columns.
	    /// </summary>
	    private readonly Dictionary<CellData, CellUi> _activeCells = new();

	    private Color _idleColor;
	    private Color _highlightColor;

	    /// <summary>
	    /// Called once per row instance before any Init. The button listener goes through the
	    /// OnRemoveClicked field, so reassigning that field later takes effect without adding more
	    /// listeners.
	    /// </summary>
	    public RowUi BaseInit(Pool<CellUi> cellPool)
	    {
		    _cellPool = cellPool;
		    _removeRowButton.onClick.AddListener(() => OnRemoveClicked?.Invoke());
		    SetTheme(ApplicationSettings.Theme.UiStyle);
		    return this;
	    }
	
        public override void Init(RowModel model)
        {
	        // Clear nulls OnRemoveClicked and removes every IsHovered listener, so whoever wires
	        // those must do it after Init returns.
	        Clear();
	        
	        if (Model != null)
	        {
		        // The previous model's handler is detached before the new one is attached, so a
		        // reused row reacts only to the data it currently shows.
		        Model.DataRaw.HighlightRow.OnChanged -= SetIsHighlighted;
	        }

	        model.DataRaw.HighlightRow.OnChanged += SetIsHighlighted;
	        Model = model;
	        var settings = model.TableModel.RawData.RenderSettings;
	        name = $"row_{model.RowIndex}";
	        RectTr.sizeDelta = Vector2.up * settings.RowHeight;

	        var columns = model.TableModel.ColumnModels.OrderBy(m => m.OrderIndex.Value).ToArray();
	        for (var i = 0; i < columns.Length; i++)
	        {
		        var columnModel = columns[i];
		        if (!columnModel.IsActive ||
		            settings.IgnoreColumns.HasContent() && settings.IgnoreColumns.Contains(columnModel.HeaderCellData.Data.Label))
		        {
			        continue;
		        }
		        
		        // The data slot is the header cell's position in the raw header, matched by
		        // reference. The row's Cells array is read at that same index whatever order the
		        // columns are displayed in.
		        var dataIndex = model.TableModel.RawData.Header.Cells.GetIndex(c => c == columnModel.HeaderCellData);
		        
		        var data = model.DataRaw.Cells[dataIndex];
		        var cellUi = _cellPool.Get();
		        var rect = cellUi.RectTr;
		        rect.SetParent(RectTr);
		        rect.SetAsLastSibling();

		        // Top-left pivot and anchor, so cells hang from the row's top edge. Only the
		        // height is set here, while the column model goes to the cell's Init.
		        rect.pivot = Vector2.up;
		        rect.SetAnchors(Vector2.up);
		        rect.SetDeltaHeight(settings.RowHeight);

		        cellUi.Init(data.Data, columnModel);
		        cellUi.gameObject.SetActive(true);
		        _activeCells.Add(data, cellUi);
			}

	        RectTr.gameObject.SetActive(true);
	        // Moves the remove overlay back above the cells that were just added as last siblings.
	        _removeRowFader.RectTr().SetAsLastSibling();
	        SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        public override void SetTheme(IUiStyle style)
        {
	        // Odd RowIndex values (1, 3, …) get UiDark. Even ones, and a row with no model, get
	        // UiMediumDark, which gives alternating shading once the table renumbers rows after
	        // sorting.
	        var isEvenRow = Model != null && Model.RowIndex % 2 != 0;
	        _idleColor = isEvenRow ? style.UiDark : style.UiMediumDark;
	        // The highlight is the idle colour moved 20% of the way toward UiActivePrimary.
	        _highlightColor = Color.Lerp(_idleColor, style.UiActivePrimary, 0.2f);
	        
	        foreach (var removeRowBg in _removeRowBgs)
	        {
		        removeRowBg.color = _idleColor.Alpha(0.8f);
	        }
	        
	        SetIsHighlighted(Model?.DataRaw.HighlightRow ?? false);
	        
	        foreach (var cellUi in _activeCells.Values)
	        {
		        cellUi.SetTheme(style);
	        }
	        
	        _removeRowButton.StyleButton(style, SelectableStyle.Icon);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
	        IsHovered.Value = true;
	        if (Model == null)
	        {
		        return;
	        }
	        
	        if (Model.TableModel.RawData.RenderSettings.AllowRemoveRow)
	        {
		        _removeRowFader.Show();
	        }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
	        IsHovered.Value = false;
	        if (Model == null)
	        {
		        return;
	        }
	        
	        if (Model.TableModel.RawData.RenderSettings.AllowRemoveRow)
	        {
		        _removeRowFader.Hide();
	        }
        }

        [UsedImplicitly]
        private void LateUpdate()
        {
	        if (Model == null)
	        {
		        return;
	        }

	        if (!Model.TableModel.RawData.RenderSettings.AllowRemoveRow)
	        {
		        return;
	        }

	        var position = Model.TableModel.TableScrollRect.content.anchoredPosition.x;
	        var width = Model.TableModel.TableScrollRect.RectTr().Width();
	        // For example, a viewport 500 wide with content at x = -120 places the overlay at 620,
	        // so it follows the visible right edge while the content scrolls.
	        _removeRowFader.RectTr().anchoredPosition = Vector2.right * (width - position);
        }

        private void SetIsHighlighted(bool isHighlighted)
        {
	        // DOTween fades over 0.2 seconds. SetTheme calls this so that newly computed colours
	        // replace the old ones.
	        _bg.DOColor(isHighlighted ? _highlightColor : _idleColor, 0.2f);
        }

        public override void OnPooled()
        {
	        Clear();
        }

        public void Clear()
        {
	        // Cells go back to the shared pool before the dictionary is emptied, since nothing
	        // else returns them.
	        _activeCells.Values.ReturnToPool(_cellPool);
	        _activeCells.Clear();
	        IsHovered.RemoveAllListeners();
	        SetIsHighlighted(false);
	        _removeRowFader.HideImmediate();
	        OnRemoveClicked = null;
        }
    }
}
