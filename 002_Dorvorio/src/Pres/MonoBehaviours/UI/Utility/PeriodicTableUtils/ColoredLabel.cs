/*
 * Shows a short symbol on a coloured chip, with a remove button that fades in while the pointer
 * hovers, if removal was enabled. Init can be called again to reuse the same chip. Each call
 * resets OnRemove, the colour, the text and the button state. InitBase runs only once per instance
 * and wires the button to whatever OnRemove holds at click time.
 */
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Mineralogy;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility.PeriodicTableUtils
{
    public class ColoredLabel : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private TMPro.TMP_Text _label;
        [SerializeField] private Image _background;
        [SerializeField] private Button _removeButton;

        [SerializeField] private FadeableElement _removeFader;

        private RectTransform _rectTr;
        /// <summary>
        /// Looks up the RectTransform on first access and caches it for later calls.
        /// </summary>
        private RectTransform RectTr => _rectTr ?? (_rectTr = gameObject.GetComponent<RectTransform>());

        private Color _color;

        private bool _useRemove;

        public Action OnRemove;

        public float Height
        {
            // Writes the whole sizeDelta, so the width delta is zeroed as well. For example,
            // Height = 20 gives sizeDelta (0, 20).
            set => RectTr.sizeDelta = (Vector2.up * value);
        }

        private bool _baseInited;
        private void InitBase()
        {
            // This guard keeps repeated Init calls from adding another click listener each time,
            // which would fire OnRemove several times per click.
            if(_baseInited) return;
            _removeButton.onClick.AddListener(() =>
            {
                // OnRemove is read at click time, so a handler assigned after Init still runs.
                OnRemove?.Invoke();
            });
            _removeFader.HideImmediate();
            SetTheme(ApplicationSettings.Theme.UiStyle);
            _baseInited = true;

        }
        public ColoredLabel Init(IPlotItem item, bool useRemove)
        {
            // A Mineral is labelled by GetShortName(5), and any other item by its Symbol. Both use
            // the item's own colour.
            return Init(item is Mineral m ? m.GetShortName(5) : item.Symbol, item.Color, useRemove);
        }
        public ColoredLabel Init(string symbol, Color color, bool useRemove)
        {
            InitBase();
            // Clearing OnRemove stops handlers from an earlier use of this chip from firing.
            OnRemove = null;
           _useRemove = useRemove;
            _color = color;
            _background.color = color;
            _label.text = symbol;
            // Each re-init starts with the remove button hidden, whatever hover state it was left
            // in.
            _removeFader.HideImmediate();
            SetTheme(ApplicationSettings.Theme.UiStyle);
            return this;
        }

        public void SetTheme(IUiStyle style)
        {
            _label.StyleTextKeepSize();
            _background.color = _color;
            // The text colour is derived from the background colour, so it changes whenever Init
            // sets a new colour.
            _label.color = _color.GetTintedContrastColor();
            _removeButton.StyleSelectable(style, DropdownStyle.Regular);
            // The remove button takes the background's sprite so it has the same shape as the
            // chip.
            _removeButton.GetComponent<Image>().sprite = _background.sprite;
        }


        public void OnPointerEnter(PointerEventData eventData)
        {
            if (_useRemove) _removeFader.Show();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (_useRemove) _removeFader.Hide();
        }

        /// <summary>
        /// Requires at least one colon in the name. The part before the first colon has each digit
        /// wrapped in TextMeshPro sub tags, and only the segment after the first colon is appended.
        /// For example, "H2O:water" becomes "H&lt;sub&gt;2&lt;/sub&gt;O:water".
        /// </summary>
        public string ElementNameCorrection(string name)
        {
            string correctedString = "";
            string symbol = name.Split(':')[0];
            for(int i = 0; i < symbol.Length; i++)
            {
                char c = symbol[i];
                if (char.IsDigit(c))
                    correctedString += $"<sub>{c.ToString()}</sub>";
                else
                    correctedString += c.ToString();
            }

            return correctedString + ":" + name.Split(':')[1];
        }
    }
}
