/*
 * Fills one tooltip row with a colour swatch, a name and a value text. The IPlotItem overload
 * formats the value, shows "--" when it is missing and can add a unit, then passes the strings to
 * the string overload. That overload sets the texts, indents the name when the colour is visible,
 * hides an empty value, and moves the row to the end and activates it.
 */
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView
{
    public class BarPlotInfoRow : MonoBehaviour
    {
        [SerializeField] Image _colorPreview;
        [SerializeField] TMP_Text _elementText;
        [SerializeField] TMP_Text _valueText;

        public void SetTheme(IUiStyle style)
        {
            _elementText.StyleTextKeepSize();
            _valueText.StyleTextKeepSize();
        }
        
        public void SetContent(IPlotItem item, string displayName, UnitType unit, float? value, bool addUnit)
        {
            // The string overload never changes the swatch's active state, so this overload turns
            // it on explicitly.
            _colorPreview.gameObject.SetActive(true);
            _colorPreview.color = item.Color;

            _elementText.text = displayName;

            // When addUnit is true, a space and the unit symbol are appended after the formatted
            // number.
            var unitString = addUnit ? " " + unit.Symbol() : string.Empty;
            // A missing value is passed to the item type's IsNull check as NaN. A null result
            // shows "--"; otherwise the value is shown with AutoFormatValue and the unit string.
            SetContent(displayName, item.ItemType.IsNull(value.HasValue ? value.Value : double.NaN) ? ("--") : value.Value.AutoFormatValue() + unitString, 
                item.Color);
        }

        public void SetContent(WellpathViewer.TooltipData data)
        {
            SetContent(data.Name, data.Value, data.Color);
        }
        
        public void SetContent(string key, string value, Color color)
        {
            _elementText.text = key;

            _valueText.text = value;

            _colorPreview.color = color;
            
            // An alpha of 0.01 or less counts as no colour, and the name then loses its 16 px left
            // margin (TMP margin order is left, top, right, bottom).
            var isNonNull = Mathf.Abs(color.a) > 0.01f;
            _elementText.margin = new Vector4(isNonNull ? 16 : 0, 2f, 2f, 0f);

            // An empty or whitespace value hides the value text and lets the name wrap. When a
            // value is present, wrapping is switched off.
            var valueNonNull = !value.IsNullOrWhitespace();
            _valueText.gameObject.SetActive(valueNonNull);
            _elementText.enableWordWrapping = !valueNonNull;
            
            // Moving to the last sibling makes the layout list rows in the order SetContent was
            // called.
            transform.SetAsLastSibling();
            gameObject.SetActive(true);
        }
    }
}
