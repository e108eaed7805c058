using System.Collections.Generic;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.Theme;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility
{
    /// <summary>
    /// A vertical list of label rows (one LabeledSymbol per row, group rows with their children),
    /// taken from a pool of the row prefab under the container.
    /// </summary>
    public class LabeledSymbolLayout : MonoBehaviour
    {
        [SerializeField] private LabeledSymbol _rowPrefab;
        [SerializeField] private RectTransform _container;

        private Pool<LabeledSymbol> _pool;
        private readonly List<LabeledSymbol> _activeRows = new List<LabeledSymbol>();
        private IUiStyle _style;

        private RectTransform Container => _container != null ? _container : (RectTransform)transform;

        /// <summary>
        /// Shows the rows in order, replacing the ones shown before.
        /// </summary>
        public void InitRows(IEnumerable<ILabelPair> rows)
        {
            _pool ??= new Pool<LabeledSymbol>(
                create: () => Instantiate(_rowPrefab, Container),
                onGet: r => r.gameObject.SetActive(true),
                onReturn: r => r.gameObject.SetActive(false));

            foreach (var row in _activeRows) _pool.Return(row);
            _activeRows.Clear();

            if (rows == null) return;
            foreach (var pair in rows)
            {
                var row = _pool.Get();
                _activeRows.Add(row);
                row.RectTr.SetAsLastSibling();
                row.BaseInit(LabeledSymbol.FitWidthSetting.FitParent, _pool, _activeRows).Init(pair);
                if (_style != null) row.SetTheme(_style);
            }
        }

        /// <summary>
        /// Styles the rows shown and the ones shown later.
        /// </summary>
        public void SetTheme(IUiStyle style)
        {
            _style = style;
            foreach (var row in _activeRows) row.SetTheme(style);
        }
    }
}
