/*
 * Popup listing ILabelPair rows as LabeledSymbol items taken from a pool, plus an optional audit
 * line. InitBase runs once and creates the pool. InitInfo then clears the rows of the previous
 * call, takes one pooled row per content entry in order, writes the audit text, rebuilds the
 * layout and reapplies the current theme. SetTheme2 styles only the rows that are active at that
 * moment.
 */
using System.Collections.Generic;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Generic.AuditInfo;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Popups
{
    /// <summary>
    /// A popup listing information rows about an item (name, separator, name: value rows) with who
    /// created and last changed it.
    /// </summary>
    public class InfoPopup : PopupPanel
    {
        [SerializeField] private RectTransform _rowsContainer;
        [SerializeField] private LabeledSymbol _rowPrefab;
        [SerializeField] private TMP_Text _auditText;

        /// <summary>
        /// Also serves as the one-time init flag: InitBase returns early once it exists.
        /// </summary>
        private Pool<LabeledSymbol> _rowPool;
        private readonly List<LabeledSymbol> _activeRows = new List<LabeledSymbol>();

        private void InitBase()
        {
            if (_rowPool != null)
            {
                return;
            }
            BaseInit();
            // Rows are parented to the serialized container, or to the popup's own RectTr when
            // none is set.
            var container = _rowsContainer != null ? _rowsContainer : RectTr;
            // The create lambda reads _rowPool when it runs, not when it is written. Get is only
            // called after this assignment, so each new row receives the finished pool and the
            // active-row list in its BaseInit.
            _rowPool = new Pool<LabeledSymbol>(
                create: () => Instantiate(_rowPrefab, container).BaseInit(LabeledSymbol.FitWidthSetting.FitParent, _rowPool, _activeRows),
                onGet: r => r.gameObject.SetActive(true),
                onReturn: r => r.gameObject.SetActive(false));
        }

        /// <summary>
        /// Shows the rows and, when given, the audit information (created/updated by and when).
        /// </summary>
        public void InitInfo(ILabelPair[] content, AuditInfo auditInfo = null)
        {
            InitBase();
            // Clears the rows of the previous call first, so calling InitInfo again replaces the
            // list instead of appending to it.
            _activeRows.ReturnToPoolAndClear(_rowPool);
            // With null content or no prefab, the popup shows no rows but still updates the audit
            // text.
            if (content != null && _rowPrefab != null)
            {
                foreach (var row in content)
                {
                    var item = _rowPool.Get();
                    // Reused rows keep their old sibling position, so each is moved to the end to
                    // match content order.
                    item.RectTr.SetAsLastSibling();
                    _activeRows.Add(item.Init(row));
                }
            }

            if (_auditText != null)
            {
                _auditText.gameObject.SetActive(auditInfo != null);
                // The "g" format gives the short date and time in the current culture. A null
                // auditInfo hides the text and empties it.
                _auditText.text = auditInfo == null
                    ? string.Empty
                    : $"Created by {auditInfo.CreatedBy}, {auditInfo.DateCreated:g}\nUpdated by {auditInfo.LastUpdatedBy}, {auditInfo.DateUpdated:g}";
            }

            if (_rowsContainer != null)
            {
                // Forces the layout to recompute now, so the container's size matches the new rows
                // in the same frame.
                LayoutRebuilder.ForceRebuildLayoutImmediate(_rowsContainer);
            }
            // Restyles with the current theme after the rows exist, so new and reused rows look
            // the same.
            SetTheme(Startup.ApplicationSettings.Theme.UiStyle);
        }

        /// <inheritdoc />
        protected override void SetTheme2(IUiStyle style)
        {
            foreach (var row in _activeRows)
            {
                row.SetTheme(style);
            }
            if (_auditText != null)
            {
                _auditText.StyleText(TextType.SmallLabel, style.UiSecondaryFontColor);
            }
        }
    }
}
