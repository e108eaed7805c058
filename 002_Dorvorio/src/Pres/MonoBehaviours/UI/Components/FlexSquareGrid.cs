/*
 * Sizes the cells of a GridLayoutGroup as squares that share the available width across a fixed
 * number of columns, and sets its own height to fit every row. Init stores the column count,
 * padding and spacing and configures the grid. FitCells recomputes the cell size on Init and
 * whenever this RectTransform's dimensions change. Until Init has run, _padding is null and
 * FitCells does nothing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Dorvorio.Pres.Utils;
using JetBrains.Annotations;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components
{
    /// <summary>
    /// Uses a <see cref="RectTransform"/> to calculate the cell size based on its width
    /// </summary>
    [RequireComponent(typeof(GridLayoutGroup))]
    public class FlexSquareGrid : MonoBehaviour
    {
        private RectTransform _rectTr;

        public RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());
        private GridLayoutGroup _layout;
        private int _constraintCount;
        private RectOffset _padding;
        private Vector2 _spacing;

        private GridLayoutGroup Layout => _layout
                                          ?? (_layout = gameObject.EnsureComponent<GridLayoutGroup>());

        /// <summary>
        /// When set, the width comes from this function instead of this RectTransform.
        /// </summary>
        public Func<float> GetWidth;
        private float Width => GetWidth?.Invoke() ?? RectTr.Width();

        public FlexSquareGrid Init(int columns) =>
            Init(columns, new RectOffset(0, 0, 0, 0), Vector2.zero);

        public FlexSquareGrid Init(int columns, RectOffset padding, Vector2 spacing)
        {
            // Clamped to at least 1, so the per-cell division in FitCells never divides by zero.
            _constraintCount = Mathf.Max(1, columns);
            _padding = padding;
            _spacing = spacing;

            Layout.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            Layout.constraintCount = columns;

            Layout.padding = padding;
            Layout.spacing = spacing;

            FitCells();
            return this;
        }

        [UsedImplicitly]
        private void OnRectTransformDimensionsChange()
        {
            FitCells();
        }

        private void FitCells()
        {
            if (_padding == null)
                return;

            var spacingCount = _constraintCount - 1;
            var paddingX = _padding.left + _padding.right + spacingCount * _spacing.x;
            var paddingY = _padding.top + _padding.bottom;

            // Example: width 300, 3 columns, padding 10 left and 10 right, spacing.x 5 gives
            // paddingX 10+10+2*5=30, so cells are 90 by 90.
            var cellWidth = (Width - paddingX) / _constraintCount;
            Layout.cellSize = Vector2.one * cellWidth;
            // Size to content
            var rows = Mathf.CeilToInt(transform.childCount / (float) _constraintCount);
            RectTr.SetDeltaHeight(rows * cellWidth + Mathf.Max(0, rows - 1) * _spacing.y + paddingY);
        }
    }
}
