using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.TableRenderer
{
    /// <summary>
    /// The table's header row: one header cell per shown column, in the columns' order. It lays the
    /// columns out (each column's PosX from the widths before it), which the rows' cells follow.
    /// </summary>
    public class HeaderRowUi : MonoBehaviour
    {
        [SerializeField] private HeaderCellUi _headerCellPrefab;

        private RectTransform _rectTr;
        private RenderSettings _settings;
        private RearrangableList<ColumnModel> _columns;
        private readonly List<HeaderCellUi> _cells = new List<HeaderCellUi>();
        private readonly List<HeaderCellUi> _pooledCells = new List<HeaderCellUi>();

        /// <summary>The row's rect.</summary>
        public RectTransform RectTr => _rectTr ??= GetComponent<RectTransform>();

        /// <summary>Called with the header data of a clicked column.</summary>
        public Action<CellData> OnHeaderCellClicked;

        /// <summary>Keeps the render settings (row height, spacing, ignored columns).</summary>
        public void InitSettings(RenderSettings settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// Shows the headers of the given columns and lays the columns out; width, order and
        /// visibility changes lay them out again.
        /// </summary>
        public void Init(RearrangableList<ColumnModel> columns)
        {
            Clear();
            _columns = columns;
            if (_settings != null)
            {
                RectTr.sizeDelta = new Vector2(RectTr.sizeDelta.x, _settings.RowHeight);
            }

            foreach (var column in ShownColumns())
            {
                var cell = GetCell();
                cell.Init(column);
                cell.OnClicked = c => OnHeaderCellClicked?.Invoke(c.HeaderCellData);
                _cells.Add(cell);
                column.Width.OnValueChanged += Layout;
                column.OrderIndex.OnValueChanged += Layout;
            }
            Layout();
            SetTheme(Startup.ApplicationSettings.Theme.UiStyle);
        }

        private IEnumerable<ColumnModel> ShownColumns()
        {
            var ignore = _settings?.IgnoreColumns;
            return _columns
                .Where(c => c.IsActive.Value && (ignore == null || !ignore.Contains(c.HeaderCellData.Data.Label)))
                .OrderBy(c => c.OrderIndex.Value);
        }

        private void Layout()
        {
            if (_columns == null)
            {
                return;
            }
            float spacing = _settings?.ColumnSpacing ?? 0f;
            float x = 0f;
            foreach (var column in ShownColumns())
            {
                column.PosX.Value = x;
                var cell = _cells.FirstOrDefault(c => c.Column == column);
                if (cell != null)
                {
                    cell.RectTr.SetAsLastSibling();
                    cell.RectTr.anchoredPosition = new Vector2(x, cell.RectTr.anchoredPosition.y);
                    cell.RectTr.sizeDelta = new Vector2(column.Width.Value, cell.RectTr.sizeDelta.y);
                }
                x += column.Width.Value + spacing;
            }
            RectTr.sizeDelta = new Vector2(x, RectTr.sizeDelta.y);
        }

        private HeaderCellUi GetCell()
        {
            HeaderCellUi cell;
            if (_pooledCells.Count > 0)
            {
                cell = _pooledCells[_pooledCells.Count - 1];
                _pooledCells.RemoveAt(_pooledCells.Count - 1);
            }
            else
            {
                cell = Instantiate(_headerCellPrefab, RectTr);
            }
            cell.gameObject.SetActive(true);
            return cell;
        }

        /// <summary>Removes the headers and stops following the columns.</summary>
        public void Clear()
        {
            foreach (var cell in _cells)
            {
                if (cell.Column != null)
                {
                    cell.Column.Width.OnValueChanged -= Layout;
                    cell.Column.OrderIndex.OnValueChanged -= Layout;
                }
                cell.gameObject.SetActive(false);
                _pooledCells.Add(cell);
            }
            _cells.Clear();
            _columns = null;
        }

        /// <summary>Styles the header cells.</summary>
        public void SetTheme(IUiStyle style)
        {
            foreach (var cell in _cells)
            {
                cell.SetTheme(style);
            }
        }
    }
}
