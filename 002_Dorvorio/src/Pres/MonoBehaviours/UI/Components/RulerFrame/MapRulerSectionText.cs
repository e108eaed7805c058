/*
 * Shows one pooled ruler label, rotating and offsetting its text for the strip side it sits on and
 * showing the border line that matches that side's axis.
 */
using System;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.RulerFrame
{
    public class MapRulerSectionText : MonoBehaviour
    {
        private RectTransform _rectTr;
        public RectTransform RectTr => _rectTr ?? (_rectTr = gameObject.GetComponent<RectTransform>());

        [SerializeField] private TMP_Text _text;
        [SerializeField] private Image _latBorder;
        [SerializeField] private Image _longBorder;

        public MapRulerSectionText Init(string text, Alignment side)
        {
            _text.text = text;
            var axis = side.GetAxis();
            // Horizontal sides show the latitude border and vertical sides the longitude border.
            _latBorder.gameObject.SetActive(axis == AlignmentAxis.Horizontal);
            _longBorder.gameObject.SetActive(axis == AlignmentAxis.Vertical);
            var rT = _text.rectTransform;
            rT.sizeDelta = new Vector2(100, MapRulerFrame.RulerSize);
            switch (side)
            {
                case Alignment.Top:
                case Alignment.Bottom:
                    rT.localEulerAngles = Vector3.zero;
                    rT.anchoredPosition = Vector2.zero;
                    break;
                case Alignment.Left:
                    // Side strips rotate the text a quarter turn, in opposite directions on each
                    // side. The right side is also shifted by the strip thickness so the turned
                    // text stays inside the strip.
                    rT.localEulerAngles = Vector3.forward * 90;
                    rT.anchoredPosition = Vector2.zero;
                    break;
                case Alignment.Right:
                    rT.localEulerAngles = Vector3.forward * -90;
                    rT.anchoredPosition = Vector2.right * MapRulerFrame.RulerSize;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(side), side, null);
            }

            return this;
        }
        
        public void SetTheme(IUiStyle style)
        {
            _text.StyleText();
            foreach (var line in new []{_latBorder, _longBorder})
            {
                // Both borders use a colour 20% of the way from the icon colour to the dark UI
                // colour.
                line.color = Color.Lerp(style.IconColor, style.UiDark, 0.2f);
            }
        }
    }
}
