using Dorvorio.Core.Utils;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.TableRenderer
{
    /// <summary>
    /// One table cell: shows its label pair and follows its column's position and width.
    /// </summary>
    public class CellUi : MonoBehaviour
    {
        [SerializeField] private LabeledSymbol _content;
        [SerializeField] private TMP_Text _text;

        private RectTransform _rectTr;
        private ColumnModel _column;

        /// <summary>The cell's rect.</summary>
        public RectTransform RectTr => _rectTr ??= GetComponent<RectTransform>();

        /// <summary>The label pair shown.</summary>
        public ILabelPair Data { get; private set; }

        /// <summary>One-time setup after the cell is made.</summary>
        public CellUi BaseInit()
        {
            if (_content != null)
            {
                _content.BaseInit(LabeledSymbol.FitWidthSetting.FitParent, null, null);
            }
            gameObject.SetActive(false);
            return this;
        }

        /// <summary>
        /// Shows the data and binds position and width to the column.
        /// </summary>
        public void Init(ILabelPair data, ColumnModel column)
        {
            Unbind();
            Data = data;
            _column = column;
            name = data?.Label ?? "cell";

            if (_content != null)
            {
                _content.Init(data);
            }
            else if (_text != null)
            {
                _text.text = data?.Label ?? string.Empty;
            }

            if (_column != null)
            {
                _column.PosX.OnValueChanged += RefreshLayout;
                _column.Width.OnValueChanged += RefreshLayout;
            }
            RefreshLayout();
        }

        private void RefreshLayout()
        {
            if (_column == null)
            {
                return;
            }
            RectTr.anchoredPosition = new Vector2(_column.PosX.Value, RectTr.anchoredPosition.y);
            RectTr.sizeDelta = new Vector2(_column.Width.Value, RectTr.sizeDelta.y);
        }

        private void Unbind()
        {
            if (_column != null)
            {
                _column.PosX.OnValueChanged -= RefreshLayout;
                _column.Width.OnValueChanged -= RefreshLayout;
            }
            _column = null;
        }

        /// <summary>Releases the column when the cell goes back to the pool.</summary>
        public void OnPooled()
        {
            Unbind();
            Data = null;
            gameObject.SetActive(false);
        }

        /// <summary>Styles the content.</summary>
        public void SetTheme(IUiStyle style)
        {
            if (_content != null)
            {
                _content.SetTheme(style);
            }
            if (_text != null)
            {
                _text.StyleText(TextType.Regular);
            }
        }
    }
}
