using System;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.TableRenderer
{
    /// <summary>
    /// One column header: the column's label, a click to sort and an arrow for the sort direction.
    /// </summary>
    public class HeaderCellUi : MonoBehaviour
    {
        [SerializeField] private TMP_Text _text;
        [SerializeField] private Button _button;
        [SerializeField] private Image _sortIcon;

        private RectTransform _rectTr;
        private ColumnSortDirection _direction;

        /// <summary>The cell's rect.</summary>
        public RectTransform RectTr => _rectTr ??= GetComponent<RectTransform>();

        /// <summary>The column's header label.</summary>
        public ILabelPair LabelData { get; private set; }

        /// <summary>The column this header belongs to.</summary>
        public ColumnModel Column { get; private set; }

        /// <summary>Called when the header is clicked.</summary>
        public Action<ColumnModel> OnClicked;

        /// <summary>
        /// Shows the column's label.
        /// </summary>
        public HeaderCellUi Init(ColumnModel column)
        {
            Column = column;
            LabelData = column.HeaderCellData.Data;
            name = LabelData?.Label ?? "header";
            if (_text != null)
            {
                _text.text = LabelData?.Label ?? string.Empty;
            }
            if (_button != null)
            {
                _button.onClick.RemoveAllListeners();
                _button.onClick.AddListener(() => OnClicked?.Invoke(Column));
            }
            SetSortedVisuals(ColumnSortDirection.None);
            return this;
        }

        /// <summary>
        /// Shows the sort arrow for the direction (hidden for None).
        /// </summary>
        public void SetSortedVisuals(ColumnSortDirection direction)
        {
            _direction = direction;
            if (_sortIcon == null)
            {
                return;
            }
            _sortIcon.gameObject.SetActive(direction != ColumnSortDirection.None);
            var icons = Startup.LocalApplicationSettings.UiIcons;
            if (icons != null && direction != ColumnSortDirection.None)
            {
                _sortIcon.sprite = direction == ColumnSortDirection.Up ? icons.TableSortUp : icons.TableSortDown;
            }
        }

        /// <summary>Styles label and arrow.</summary>
        public void SetTheme(IUiStyle style)
        {
            if (_text != null)
            {
                _text.StyleText(TextType.Menu);
            }
            if (_sortIcon != null)
            {
                _sortIcon.color = style.IconColor;
            }
            SetSortedVisuals(_direction);
        }
    }
}
